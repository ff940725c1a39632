/*
 * Tests the connector's string entry point InvokeGoogle at its edges: sign-in, a call made before
 * sign-in, and names that match no call. It also tests the credential parser and the XML reader
 * helper on their own. Each test builds its own connector, so one test's sign-in state does not
 * carry into another.
 */
using System.Text.RegularExpressions;
using System.Xml.Linq;
using GoogleConnect.Calendar.Data;
using GoogleConnect.Helper;
using Xunit;

namespace GoogleConnect.Tests
{
    public class ConnectorTests
    {
        [Fact]
        public void Authenticate_with_a_refresh_token_answers_OK_and_later_replies_carry_the_tokens()
        {
            var connector = new GoogleConnector();

            Assert.Equal("OK", connector.InvokeGoogle("Authenticate", Connector.Credentials));
            string reply = connector.InvokeGoogle("Calendar.GetCalendars", "");

            // A reply after sign-in is the XML followed at once by "RefreshToken=r1;TokenInfo=",
            // then a JSON object holding the refresh token, then a closing semicolon.
            Assert.Matches(new Regex("</calendars>RefreshToken=r1;TokenInfo=\\{.*\"refresh_token\":\"r1\".*\\};$"), reply);
        }

        [Fact]
        public void Authenticate_without_a_client_secret_answers_an_error_and_a_failed_sign_in_FAIL()
        {
            // Without ClientSecret, the sign-in answers an error element naming the method.
            var error = XElement.Parse(new GoogleConnector().InvokeGoogle("Authenticate", "ClientId=id;RefreshToken=r1"));
            // A TokenInfo whose expires_in is not a number makes the sign-in itself fail. That
            // answers the bare string FAIL rather than XML.
            string failed = new GoogleConnector().InvokeGoogle("Authenticate", "ClientId=id;ClientSecret=secret;TokenInfo={\"refresh_token\":\"r1\",\"expires_in\":\"soon\"}");

            Assert.Equal("Authenticate", (string)error.Attribute("method"));
            Assert.Equal("Missing required fields.", (string)error.Element("message"));
            Assert.Equal("FAIL", failed);
        }

        [Fact]
        public void A_call_before_Authenticate_answers_not_initialized()
        {
            // A call made before Authenticate answers an error element instead of being carried
            // out.
            var error = XElement.Parse(new GoogleConnector().InvokeGoogle("Tasks.GetTaskLists", ""));

            Assert.Equal("error", error.Name.LocalName);
            Assert.Equal("Google delegator not properly initialized!", (string)error.Element("message"));
        }

        [Theory]
        [InlineData("Calendar.NoSuch")]
        [InlineData("NoDot")]
        public void An_unknown_name_answers_an_error_holding_the_request(string name)
        {
            // Both cases answer an error that echoes the request under received: a known prefix
            // with an unknown call, and a name with no dot.
            var error = XElement.Parse(Connector.SignedIn().InvokeGoogle(name, "<request><calendarid>primary</calendarid></request>"));

            Assert.Equal(name, (string)error.Attribute("method"));
            Assert.Equal("primary", (string)error.Element("received").Element("request").Element("calendarid"));
        }

        [Fact]
        public void Credentials_match_keys_ignoring_case_and_a_TokenInfo_wins_over_a_RefreshToken()
        {
            // Keys match whatever their case. The refresh token inside TokenInfo, r2, is taken
            // over r1 from the RefreshToken key.
            var store = CredentialStore.Parse("clientid=a;CLIENTSECRET=b;refreshtoken=r1;TokenInfo={\"refresh_token\":\"r2\"}");

            Assert.Equal("a", store.ClientSecrets.ClientId);
            Assert.Equal("b", store.ClientSecrets.ClientSecret);
            Assert.Equal("r2", store.RefreshToken);
            Assert.Equal("r1", CredentialStore.Parse("ClientId=a;ClientSecret=b;RefreshToken=r1").RefreshToken);
        }

        [Fact]
        public void XmlDeserialize_turns_a_control_character_into_a_question_mark()
        {
            // U+0001 is not allowed in XML 1.0, and the reader replaces it with a question mark
            // instead of failing.
            Assert.Equal("a?b", XmlUtil.XmlDeserialize<CalendarRequest>("<request><calendarid>a\u0001b</calendarid></request>").CalendarId);
        }
    }
}
