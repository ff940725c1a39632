/*
 * Drives the calendar calls of a GoogleConnector end to end: each request is an XML string sent by
 * name, and the asserts read the XML reply. The account behind the connector is one per process
 * and keeps what earlier tests created, so every test tags its events with its own summary and
 * Events filters the reply by that summary. Deletion checks use InvokeGoogle rather than Call,
 * since a delete answers only the token suffix and Call would have no XML to parse. The last test
 * runs the mapping classes' Fill directly on library objects, without the connector.
 */
using System.Linq;
using System.Xml.Linq;
using Google.Apis.Calendar.v3;
using Google.Apis.Calendar.v3.Data;
using Google.Apis.Services;
using GoogleConnect.Calendar.Data;
using Xunit;

namespace GoogleConnect.Tests
{
    public class CalendarTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test signs in on a connector of its
        /// own. The events a test creates still land in the shared account.
        /// </summary>
        private readonly GoogleConnector _connector = Connector.SignedIn();

        /// <summary>
        /// Creates the event in the primary calendar and returns the parsed reply, whose id element
        /// the tests use to address the event later.
        /// </summary>
        private XElement Create(string eventXml)
        {
            return _connector.Call("Calendar.CreateEvent", "<request><calendarid>primary</calendarid><event>" + eventXml + "</event></request>");
        }

        /// <summary>
        /// Lists the primary calendar's events and keeps those whose summary equals summary
        /// exactly. options goes inside the request, for example showdeleted to include cancelled
        /// events.
        /// </summary>
        private XElement[] Events(string summary, string options = "")
        {
            var events = _connector.Call("Calendar.GetEvents", "<request><calendarid>primary</calendarid>" + options + "</request>");
            return events.Elements("event").Where(e => (string)e.Element("summary") == summary).ToArray();
        }

        [Fact]
        public void GetCalendars_filters_hidden_calendars_and_access_roles()
        {
            // Joins the ids of the calendars in reply order, for example "primary,holidays".
            string Ids(string request) => string.Join(",", _connector.Call("Calendar.GetCalendars", request).Elements("calendar").Select(c => (string)c.Element("id")));

            // The holidays calendar appears only with showhidden, and a minimum role of owner
            // drops it again. So it is a hidden calendar that the account does not own.
            Assert.Equal("primary", Ids(""));
            Assert.Equal("primary,holidays", Ids("<request><showhidden>true</showhidden></request>"));
            Assert.Equal("primary", Ids("<request><showhidden>true</showhidden><minaccessrole>owner</minaccessrole></request>"));
        }

        [Fact]
        public void CreateEvent_then_GetEvents_returns_every_page_with_the_values()
        {
            var timed = Create("<summary>cal-create</summary><start>2027-02-01T09:00:00Z</start><end>2027-02-01T10:00:00Z</end><futureid>F-1</futureid>"
                + "<attendees><attendee><email>ann@example.com</email><displayname>Ann</displayname></attendee></attendees>"
                + "<reminders><reminder><method>email</method><minutes>30</minutes></reminder></reminders>");
            Create("<summary>cal-create</summary><start>2027-02-02</start><end>2027-02-03</end>");

            // Only one event per page is asked for, yet both events come back with no next page
            // token. GetEvents therefore follows the page tokens itself and answers with every
            // page merged.
            var events = _connector.Call("Calendar.GetEvents", "<request><calendarid>primary</calendarid><maxresults>1</maxresults></request>");
            var mine = events.Elements("event").Where(e => (string)e.Element("summary") == "cal-create").ToArray();

            Assert.Null(events.Element("nextpagetoken"));
            Assert.Equal(2, mine.Length);
            // The timed event, created first, is listed first, and its attendee, reminder and
            // futureid values survive the round trip.
            Assert.Equal((string)timed.Element("id"), (string)mine[0].Element("id"));
            Assert.Equal("2027-02-01T09:00:00Z", (string)mine[0].Element("start"));
            Assert.Equal("F-1", (string)mine[0].Element("futureid"));
            Assert.Equal("Ann", (string)mine[0].Element("attendees").Element("attendee").Element("displayname"));
            Assert.Equal("30", (string)mine[0].Element("reminders").Element("reminder").Element("minutes"));
            // The all-day event keeps plain dates for its start and end rather than times.
            Assert.Equal("2027-02-02", (string)mine[1].Element("start"));
            Assert.Equal("2027-02-03", (string)mine[1].Element("end"));
        }

        [Fact]
        public void UpdateEvent_changes_only_the_given_fields_and_merges_attendees()
        {
            string id = (string)Create("<summary>cal-update</summary><start>2027-03-01T09:00:00Z</start><end>2027-03-01T10:00:00Z</end>"
                + "<attendees><attendee><email>bob@example.com</email></attendee></attendees>").Element("id");

            // The update names only the id, a location and the attendees; the summary and times
            // are left out of the request.
            var updated = _connector.Call("Calendar.UpdateEvent", "<request><calendarid>primary</calendarid><event><id>" + id + "</id><location>Room 7</location>"
                + "<attendees><attendee><email>bob@example.com</email><responsestatus>accepted</responsestatus></attendee><attendee><email>cy@example.com</email></attendee></attendees></event></request>");

            var stored = Events("cal-update").Single();
            Assert.Equal("Room 7", (string)updated.Element("location"));
            Assert.Equal("Room 7", (string)stored.Element("location"));
            // Start was not in the update, so it keeps its created value.
            Assert.Equal("2027-03-01T09:00:00Z", (string)stored.Element("start"));
            var attendees = stored.Element("attendees").Elements("attendee").ToArray();
            // Attendees merge by email: the existing attendee keeps its place and gains the
            // response status, and the new attendee is appended after it.
            Assert.Equal(new[] { "bob@example.com", "cy@example.com" }, attendees.Select(a => (string)a.Element("email")));
            Assert.Equal("accepted", (string)attendees[0].Element("responsestatus"));
        }

        [Fact]
        public void DeleteEvent_cancels_the_event_and_a_second_delete_fails()
        {
            string id = (string)Create("<summary>cal-delete</summary><start>2027-04-01T09:00:00Z</start><end>2027-04-01T10:00:00Z</end>").Element("id");
            string request = "<request><calendarid>primary</calendarid><event><id>" + id + "</id></event></request>";

            // A delete answers with no XML, only the token suffix, so InvokeGoogle is used here
            // instead of Call.
            string reply = _connector.InvokeGoogle("Calendar.DeleteEvent", request);

            Assert.StartsWith("RefreshToken=r1;TokenInfo=", reply);
            Assert.Empty(Events("cal-delete"));
            // The deleted event is hidden by default; with showdeleted it is listed with status
            // cancelled.
            Assert.Equal("cancelled", (string)Events("cal-delete", "<showdeleted>true</showdeleted>").Single().Element("status"));
            // Deleting the already cancelled event a second time answers an error element.
            Assert.Equal("error", XElement.Parse(_connector.InvokeGoogle("Calendar.DeleteEvent", request)).Name.LocalName);
        }

        [Fact]
        public void RetrieveRecurrentEvents_expands_the_rule_and_keeps_an_updated_instance()
        {
            string id = (string)Create("<summary>cal-series</summary><start>2027-05-03T08:00:00Z</start><end>2027-05-03T08:30:00Z</end>"
                + "<recurrence>RRULE:FREQ=DAILY;COUNT=3</recurrence>").Element("id");
            string request = "<request><calendarid>primary</calendarid><event><id>" + id + "</id></event></request>";

            // A daily rule with COUNT=3 gives three instances, one per day from the start, each
            // linked back to the series by recurringEventId.
            var instances = _connector.Call("Calendar.RetrieveRecurrentEvents", request).Elements("event").ToArray();
            Assert.Equal(new[] { "2027-05-03T08:00:00Z", "2027-05-04T08:00:00Z", "2027-05-05T08:00:00Z" }, instances.Select(e => (string)e.Element("originalStartTime")));
            Assert.All(instances, e => Assert.Equal(id, (string)e.Element("recurringEventId")));
            // Each instance keeps the series' 30-minute length: the second starts at
            // 2027-05-04T08:00:00Z and so ends at 08:30.
            Assert.Equal("2027-05-04T08:30:00Z", (string)instances[1].Element("end"));

            // Updating one instance by its own id changes only that instance. The next expansion
            // returns it in its place among the unchanged instances.
            _connector.Call("Calendar.UpdateEvent", "<request><calendarid>primary</calendarid><event><id>" + (string)instances[1].Element("id") + "</id><summary>cal-moved</summary></event></request>");

            var summaries = _connector.Call("Calendar.RetrieveRecurrentEvents", request).Elements("event").Select(e => (string)e.Element("summary"));
            Assert.Equal(new[] { "cal-series", "cal-moved", "cal-series" }, summaries);
        }

        [Fact]
        public void Fill_tells_dates_from_times_and_drops_an_unknown_access_role()
        {
            var evt = new Event();
            // A start with a time part fills Start.DateTime and leaves Start.Date null.
            new EventMapping { Start = "2027-06-01T09:00:00Z" }.Fill(ref evt);
            Assert.Null(evt.Start.Date);
            Assert.Equal(9, evt.Start.DateTime.Value.Hour);

            // The same event is filled again by ref, now with a date-only start. This sets
            // Start.Date and clears the DateTime set just before.
            new EventMapping { Start = "2027-06-02" }.Fill(ref evt);
            Assert.Equal("2027-06-02", evt.Start.Date);
            Assert.Null(evt.Start.DateTime);

            var list = new CalendarService(new BaseClientService.Initializer()).CalendarList.List();
            // An access role that names no enum value leaves MinAccessRole null rather than
            // failing.
            new CalendarRequest { MinAccessRole = "root" }.Fill(ref list);
            Assert.Null(list.MinAccessRole);
            // The role matches the enum ignoring case, so WRITER becomes Writer.
            new CalendarRequest { MinAccessRole = "WRITER" }.Fill(ref list);
            Assert.Equal(CalendarListResource.ListRequest.MinAccessRoleEnum.Writer, list.MinAccessRole);
        }
    }
}
