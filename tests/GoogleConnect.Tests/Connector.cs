using System.Xml.Linq;
using Xunit;

// The stand-in account is one per process, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GoogleConnect.Tests
{
    /// <summary>
    /// A connector signed in as a caller signs in, and the XML part of its replies.
    /// </summary>
    internal static class Connector
    {
        public const string Credentials = "ClientId=id;ClientSecret=secret;Scopes=https://www.googleapis.com/auth/calendar;RefreshToken=r1";

        public static GoogleConnector SignedIn()
        {
            var connector = new GoogleConnector();
            Assert.Equal("OK", connector.InvokeGoogle("Authenticate", Credentials));
            return connector;
        }

        /// <summary>
        /// Invokes name and parses the reply without the tokens appended after the XML.
        /// </summary>
        public static XElement Call(this GoogleConnector connector, string name, string request)
        {
            string reply = connector.InvokeGoogle(name, request);
            return XElement.Parse(reply.Substring(0, reply.LastIndexOf("RefreshToken=")));
        }
    }
}
