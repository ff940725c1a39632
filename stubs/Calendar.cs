// Stand-in for Google.Apis.Calendar.v3 together with Google's calendar service (see README.md): no
// registry serves the library and the service can't be reached here. Only what src/ calls; the
// requests work on one account held in memory for the process, shared by every CalendarService.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Xml;
using Google.Apis.Calendar.v3.Data;
using Google.Apis.Services;
using GoogleStubs;

namespace Google.Apis.Calendar.v3
{
    public class CalendarService
    {
        /// <summary>
        /// The initializer is ignored in this stub, so no credentials or application name reach any
        /// request. The library's service authenticates and sends each request over HTTP with them.
        /// </summary>
        public CalendarService(BaseClientService.Initializer initializer)
        {
            CalendarList = new CalendarListResource();
            Events = new EventsResource();
        }

        public CalendarListResource CalendarList { get; private set; }

        public EventsResource Events { get; private set; }
    }

    /// <summary>
    /// The account: its calendars and their events, in the order they were made.
    /// </summary>
    internal static class CalendarAccount
    {
        internal class Calendar
        {
            public CalendarListEntry Entry;
            public List<Event> Events = new List<Event>();
        }

        /// <summary>
        /// The account always starts with these two calendars, and the primary one is found only by
        /// the literal id "primary". The service instead lists the primary calendar under the
        /// account's email address and accepts "primary" only as an alias for it.
        /// </summary>
        internal static readonly List<Calendar> Calendars = new List<Calendar>
        {
            new Calendar { Entry = new CalendarListEntry { Id = "primary", Summary = "primary", TimeZone = "UTC", AccessRole = "owner",
                DefaultReminders = new List<EventReminder> { new EventReminder { Method = "popup", Minutes = 10 } } } },
            new Calendar { Entry = new CalendarListEntry { Id = "holidays", Summary = "Holidays", AccessRole = "reader", Hidden = true } }
        };

        internal static Exception Fail(HttpStatusCode status, string message)
        {
            return Stub.Fail("calendar", status, message);
        }

        internal static Calendar Find(string calendarId)
        {
            return Calendars.FirstOrDefault(c => c.Entry.Id == calendarId) ?? throw Fail(HttpStatusCode.NotFound, "Calendar not found: " + calendarId);
        }

        /// <summary>
        /// A stored event, else the instance of a stored recurring event that has this id.
        /// </summary>
        internal static Event FindEvent(Calendar cal, string eventId)
        {
            var evt = cal.Events.FirstOrDefault(e => e.Id == eventId);
            int cut = eventId == null ? -1 : eventId.LastIndexOf('_');
            if (evt == null && cut > 0)
            {
                var series = cal.Events.FirstOrDefault(e => e.Id == eventId.Substring(0, cut));
                if (series != null && Rule(series) != null)
                {
                    evt = Expand(cal, series).FirstOrDefault(e => e.Id == eventId);
                }
            }
            return evt ?? throw Fail(HttpStatusCode.NotFound, "Event not found: " + eventId);
        }

        /// <summary>
        /// A date-only value counts from midnight UTC.
        /// </summary>
        internal static DateTime Parse(string value)
        {
            if (value.Contains("T"))
            {
                return XmlConvert.ToDateTime(value, XmlDateTimeSerializationMode.RoundtripKind).ToUniversalTime();
            }
            return DateTime.ParseExact(value, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
        }

        internal static DateTime Time(EventDateTime time)
        {
            return time.DateTime.HasValue ? time.DateTime.Value.ToUniversalTime() : Parse(time.Date);
        }

        internal static bool HasTime(EventDateTime time)
        {
            return time != null && (time.DateTime.HasValue || !string.IsNullOrEmpty(time.Date));
        }

        internal static string Rule(Event evt)
        {
            return evt.Recurrence?.FirstOrDefault(r => r.StartsWith("RRULE:", StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The instances of a recurring event, a stored exception standing in place of its instance.
        /// </summary>
        internal static IEnumerable<Event> Expand(Calendar cal, Event series)
        {
            bool allDay = !series.Start.DateTime.HasValue;
            DateTime first = allDay ? Time(series.Start) : series.Start.DateTime.Value;
            TimeSpan length = Time(series.End) - Time(series.Start);
            foreach (var start in Occurrences(Rule(series), first))
            {
                string id = series.Id + "_" + (allDay ? start.ToString("yyyyMMdd", CultureInfo.InvariantCulture)
                    : start.ToUniversalTime().ToString("yyyyMMdd'T'HHmmss'Z'", CultureInfo.InvariantCulture));
                var instance = cal.Events.FirstOrDefault(e => e.Id == id);
                if (instance == null)
                {
                    instance = Stub.Copy(series);
                    instance.Id = id;
                    instance.RecurringEventId = series.Id;
                    instance.Recurrence = null;
                    instance.OriginalStartTime = At(series.Start, start, allDay);
                    instance.Start = At(series.Start, start, allDay);
                    instance.End = At(series.End, start + length, allDay);
                }
                yield return instance;
            }
        }

        private static EventDateTime At(EventDateTime template, DateTime when, bool allDay)
        {
            return new EventDateTime
            {
                Date = allDay ? when.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) : null,
                DateTime = allDay ? null : (DateTime?)when,
                TimeZone = template.TimeZone
            };
        }

        /// <summary>
        /// FREQ DAILY, WEEKLY, MONTHLY or YEARLY with INTERVAL, COUNT and UNTIL; with neither COUNT
        /// nor UNTIL, one year from the start. A month without the start's day has no instance.
        /// </summary>
        private static IEnumerable<DateTime> Occurrences(string rule, DateTime first)
        {
            // Parts of the rule other than FREQ, INTERVAL, COUNT and UNTIL, such as BYDAY or
            // BYMONTHDAY, are parsed but never read, and EXDATE or RDATE lines are never looked
            // at. The service applies all of them when it expands a series.
            var parts = rule.Substring("RRULE:".Length).Split(';').Select(p => p.Split('='))
                .Where(p => p.Length == 2).ToDictionary(p => p[0].ToUpperInvariant(), p => p[1]);
            string freq, value;
            parts.TryGetValue("FREQ", out freq);
            int interval = parts.TryGetValue("INTERVAL", out value) ? int.Parse(value) : 1;
            int? count = parts.TryGetValue("COUNT", out value) ? int.Parse(value) : (int?)null;
            DateTime? until = parts.TryGetValue("UNTIL", out value)
                ? DateTime.ParseExact(value, new[] { "yyyyMMdd'T'HHmmss'Z'", "yyyyMMdd" }, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal)
                : (DateTime?)null;
            DateTime end = count == null && until == null ? first.AddYears(1) : DateTime.MaxValue;
            for (int n = 0, made = 0; count == null || made < count; n++)
            {
                DateTime when;
                switch (freq)
                {
                    case "DAILY": when = first.AddDays(n * interval); break;
                    case "WEEKLY": when = first.AddDays(7 * n * interval); break;
                    case "MONTHLY": when = first.AddMonths(n * interval); break;
                    case "YEARLY": when = first.AddYears(n * interval); break;
                    default: throw Fail(HttpStatusCode.BadRequest, "Unsupported recurrence: " + rule);
                }
                if (when >= end || when.ToUniversalTime() > until)
                {
                    yield break;
                }
                if (when.Day == first.Day || freq == "DAILY" || freq == "WEEKLY")
                {
                    made++;
                    yield return when;
                }
            }
        }

        internal static Events Reply(Calendar cal, List<Event> items, string timeZone, string pageToken, int? maxResults)
        {
            string next;
            var page = Stub.Page("calendar", items, pageToken, maxResults, 250, out next);
            return new Events
            {
                Summary = cal.Entry.Summary,
                AccessRole = cal.Entry.AccessRole,
                DefaultReminders = Stub.Copy(cal.Entry.DefaultReminders),
                TimeZone = timeZone ?? cal.Entry.TimeZone,
                Updated = cal.Events.Max(e => e.Updated),
                Items = page,
                NextPageToken = next
            };
        }
    }

    public class CalendarListResource
    {
        private static readonly string[] Roles = { "freeBusyReader", "reader", "writer", "owner" };

        public ListRequest List()
        {
            return new ListRequest();
        }

        private static int Rank(string role)
        {
            return Array.FindIndex(Roles, r => string.Equals(r, role, StringComparison.OrdinalIgnoreCase));
        }

        public class ListRequest
        {
            public enum MinAccessRoleEnum { FreeBusyReader, Owner, Reader, Writer }

            public int? MaxResults { get; set; }
            public string PageToken { get; set; }
            public MinAccessRoleEnum? MinAccessRole { get; set; }
            public bool? ShowHidden { get; set; }

            public CalendarList Execute()
            {
                var entries = CalendarAccount.Calendars.Select(c => c.Entry)
                    .Where(e => ShowHidden == true || e.Hidden != true)
                    .Where(e => MinAccessRole == null || Rank(e.AccessRole) >= Rank(MinAccessRole.ToString()))
                    .ToList();
                string next;
                var page = Stub.Page("calendar", entries, PageToken, MaxResults, 100, out next);
                return new CalendarList { Items = page, NextPageToken = next };
            }
        }
    }

    public class EventsResource
    {
        public ListRequest List(string calendarId) { return new ListRequest { calendarId = calendarId }; }

        public InsertRequest Insert(Event body, string calendarId) { return new InsertRequest { body = body, calendarId = calendarId }; }

        public GetRequest Get(string calendarId, string eventId) { return new GetRequest { calendarId = calendarId, eventId = eventId }; }

        public UpdateRequest Update(Event body, string calendarId, string eventId) { return new UpdateRequest { body = body, calendarId = calendarId, eventId = eventId }; }

        public DeleteRequest Delete(string calendarId, string eventId) { return new DeleteRequest { calendarId = calendarId, eventId = eventId }; }

        public InstancesRequest Instances(string calendarId, string eventId) { return new InstancesRequest { calendarId = calendarId, eventId = eventId }; }

        public class ListRequest
        {
            internal string calendarId;

            public int? MaxResults { get; set; }
            public string PageToken { get; set; }
            public DateTime? TimeMax { get; set; }
            public DateTime? TimeMin { get; set; }
            public string TimeZone { get; set; }
            public DateTime? UpdatedMin { get; set; }
            public bool? ShowDeleted { get; set; }

            public Events Execute()
            {
                var cal = CalendarAccount.Find(calendarId);
                var items = cal.Events
                    .Where(e => ShowDeleted == true || e.Status != "cancelled")
                    .Where(e => TimeMin == null || CalendarAccount.Time(e.End) > TimeMin.Value.ToUniversalTime())
                    .Where(e => TimeMax == null || CalendarAccount.Time(e.Start) < TimeMax.Value.ToUniversalTime())
                    .Where(e => UpdatedMin == null || e.Updated >= UpdatedMin.Value.ToUniversalTime())
                    .ToList();
                return CalendarAccount.Reply(cal, items, TimeZone, PageToken, MaxResults);
            }
        }

        public class InsertRequest
        {
            internal Event body;
            internal string calendarId;

            /// <summary>
            /// SendNotifications is never read here, so no attendee is told of anything, whereas
            /// the service emails attendees when it is true.
            /// </summary>
            public bool? SendNotifications { get; set; }

            public Event Execute()
            {
                var cal = CalendarAccount.Find(calendarId);
                if (!CalendarAccount.HasTime(body.Start) || !CalendarAccount.HasTime(body.End))
                {
                    throw CalendarAccount.Fail(HttpStatusCode.BadRequest, "Missing start or end time.");
                }
                var evt = Stub.Copy(body);
                // Any id set on the body is replaced with a new one. The service keeps an id the
                // client supplies when it is valid and unused.
                evt.Id = Guid.NewGuid().ToString("N");
                if (string.IsNullOrEmpty(evt.Status))
                {
                    evt.Status = "confirmed";
                }
                evt.Created = evt.Updated = DateTime.UtcNow;
                cal.Events.Add(evt);
                return Stub.Copy(evt);
            }
        }

        public class GetRequest
        {
            internal string calendarId;
            internal string eventId;

            public Event Execute()
            {
                return Stub.Copy(CalendarAccount.FindEvent(CalendarAccount.Find(calendarId), eventId));
            }
        }

        public class UpdateRequest
        {
            internal Event body;
            internal string calendarId;
            internal string eventId;

            public bool? SendNotifications { get; set; }
            public bool? AlwaysIncludeEmail { get; set; }

            /// <summary>
            /// An instance that is not stored yet becomes a stored exception of its series.
            /// </summary>
            public Event Execute()
            {
                var cal = CalendarAccount.Find(calendarId);
                var stored = CalendarAccount.FindEvent(cal, eventId);
                // Unlike insert, the body's start and end are not checked here, while the service
                // rejects an update that lacks them.
                var evt = Stub.Copy(body);
                evt.Id = stored.Id;
                evt.Created = stored.Created;
                evt.Updated = DateTime.UtcNow;
                int index = cal.Events.IndexOf(stored);
                if (index < 0)
                {
                    evt.RecurringEventId = stored.RecurringEventId;
                    evt.OriginalStartTime = stored.OriginalStartTime;
                    cal.Events.Add(evt);
                }
                else
                {
                    cal.Events[index] = evt;
                }
                return Stub.Copy(evt);
            }
        }

        public class DeleteRequest
        {
            internal string calendarId;
            internal string eventId;

            public bool? SendNotifications { get; set; }

            public string Execute()
            {
                var cal = CalendarAccount.Find(calendarId);
                var stored = CalendarAccount.FindEvent(cal, eventId);
                if (stored.Status == "cancelled")
                {
                    throw CalendarAccount.Fail(HttpStatusCode.Gone, "Resource has been deleted: " + eventId);
                }
                if (!cal.Events.Contains(stored))
                {
                    cal.Events.Add(stored);
                }
                stored.Status = "cancelled";
                stored.Updated = DateTime.UtcNow;
                return "";
            }
        }

        public class InstancesRequest
        {
            internal string calendarId;
            internal string eventId;

            public int? MaxResults { get; set; }
            public string PageToken { get; set; }
            public string TimeZone { get; set; }
            public bool? ShowDeleted { get; set; }
            public string OriginalStart { get; set; }

            public Events Execute()
            {
                var cal = CalendarAccount.Find(calendarId);
                var series = cal.Events.FirstOrDefault(e => e.Id == eventId) ?? throw CalendarAccount.Fail(HttpStatusCode.NotFound, "Event not found: " + eventId);
                if (CalendarAccount.Rule(series) == null)
                {
                    throw CalendarAccount.Fail(HttpStatusCode.BadRequest, "Event is not recurring: " + eventId);
                }
                var items = CalendarAccount.Expand(cal, series)
                    .Where(e => ShowDeleted == true || e.Status != "cancelled")
                    .Where(e => OriginalStart == null || CalendarAccount.Time(e.OriginalStartTime) == CalendarAccount.Parse(OriginalStart))
                    .ToList();
                return CalendarAccount.Reply(cal, items, TimeZone, PageToken, MaxResults);
            }
        }
    }
}

namespace Google.Apis.Calendar.v3.Data
{
    public class CalendarList
    {
        public IList<CalendarListEntry> Items { get; set; }
        public string NextPageToken { get; set; }
    }

    public class CalendarListEntry
    {
        public string Id { get; set; }
        public string Summary { get; set; }
        public string TimeZone { get; set; }
        public string AccessRole { get; set; }
        public bool? Hidden { get; set; }
        public IList<EventReminder> DefaultReminders { get; set; }
    }

    public class Events
    {
        public string Summary { get; set; }
        public string Description { get; set; }
        public DateTime? Updated { get; set; }
        public string TimeZone { get; set; }
        public string AccessRole { get; set; }
        public IList<EventReminder> DefaultReminders { get; set; }
        public string NextPageToken { get; set; }
        public IList<Event> Items { get; set; }
    }

    public class Event
    {
        public string Id { get; set; }
        public string Status { get; set; }
        public EventDateTime Start { get; set; }
        public EventDateTime End { get; set; }
        public string Summary { get; set; }
        public string Description { get; set; }
        public string Location { get; set; }
        public ExtendedPropertiesData ExtendedProperties { get; set; }
        public DateTime? Updated { get; set; }
        public DateTime? Created { get; set; }
        public IList<EventAttendee> Attendees { get; set; }
        public RemindersData Reminders { get; set; }
        public IList<string> Recurrence { get; set; }
        public string RecurringEventId { get; set; }
        public EventDateTime OriginalStartTime { get; set; }

        public class ExtendedPropertiesData
        {
            public IDictionary<string, string> Private__ { get; set; }
        }

        public class RemindersData
        {
            public bool? UseDefault { get; set; }
            public IList<EventReminder> Overrides { get; set; }
        }
    }

    public class EventDateTime
    {
        public string Date { get; set; }
        public System.DateTime? DateTime { get; set; }
        public string TimeZone { get; set; }
    }

    public class EventAttendee
    {
        public string Email { get; set; }
        public string DisplayName { get; set; }
        public bool? Organizer { get; set; }
        public bool? Optional { get; set; }
        public string ResponseStatus { get; set; }
    }

    public class EventReminder
    {
        public string Method { get; set; }
        public int? Minutes { get; set; }
    }
}
