/*
 * Converts Calendar API responses into XmlSerializer classes whose element names define the XML
 * the delegators return. Each Map builds a new object and copies fields across. Lists are tagged
 * with XmlElement, so their items appear as repeated elements directly under the root with no
 * wrapper. EventsMapping can also grow after mapping through addEvents, which the event paging
 * loop uses to merge later pages into the first.
 */
using GoogleConnect.Helper;
using System;
using System.Xml.Serialization;
using System.Collections.Generic;

namespace GoogleConnect.Calendar.Data
{
    [XmlRoot("calendars")]
    public class CalendarListMapping
    {
        [XmlElement("nextpagetoken")]
        public string NextPageToken { get; set; }
        [XmlElement("calendar")]
        public List<CalendarMapping> Cals { get; set; }

        /// <summary>
        /// Relies on the constructor having created Cals, and adds one entry per calendar in the
        /// order the API returned them.
        /// </summary>
        public static CalendarListMapping Map(Google.Apis.Calendar.v3.Data.CalendarList calendarlist)
        {
            var retVal = new CalendarListMapping();
            retVal.NextPageToken = calendarlist.NextPageToken;
            foreach (var entry in calendarlist.Items)
            {
                retVal.Cals.Add(CalendarMapping.Map(entry));
            }
            return retVal;
        }
        /// <summary>
        /// Cals starts empty so Map can add to it, and a response with no calendars serializes with
        /// no calendar elements.
        /// </summary>
        public CalendarListMapping()
        {
            Cals = new List<CalendarMapping>();
        }
    }

    [XmlRoot("calendar")]
    public class CalendarMapping
    {
        [XmlElement("id")]
        public string Id { get; set; }
        [XmlElement("summary")]
        public string Summary { get; set; }
        [XmlElement("timezone")]
        public string Timezone { get; set; }
        [XmlElement("accessrole")]
        public string AccessRole { get; set; }
        [XmlElement("hidden")]
        public bool Hidden { get; set; }

        public static CalendarMapping Map(Google.Apis.Calendar.v3.Data.CalendarListEntry entry)
        {
            var retVal = new CalendarMapping();
            retVal.Id = entry.Id;
            retVal.Summary = entry.Summary;
            retVal.Timezone = entry.TimeZone;
            retVal.AccessRole = entry.AccessRole;
            // Hidden stays false when the API omits the flag.
            if (entry.Hidden.HasValue)
            {
                retVal.Hidden = entry.Hidden.Value;
            }
            return retVal;
        }

    }


    [XmlRoot("events")]
    public class EventsMapping
    {
        [XmlElement("summary")]
        public string Summary { get; set; }
        [XmlElement("description")]
        public string Description { get; set; }
        [XmlElement("updated")]
        public DateTime? Updated { get; set; }
        [XmlElement("timezone")]
        public string Timezone { get; set; }
        [XmlElement("accessrole")]
        public string AccessRole { get; set; }
        [XmlElement("defaultreminders")]
        public RemindersMapping DefaultReminders { get; set; }
        [XmlElement("nextpagetoken")]
        public string NextPageToken { get; set; }
        [XmlElement("event")]
        public List<EventMapping> Evts { get; set; }
        
        public static EventsMapping Map(Google.Apis.Calendar.v3.Data.Events events)
        {
            var retVal = new EventsMapping();

            retVal.Summary = events.Summary;
            retVal.Description = events.Description;
            retVal.Updated = events.Updated;
            retVal.Timezone = events.TimeZone;
            retVal.AccessRole = events.AccessRole;

            // DefaultReminders stays null when the response has none, so the element is left out
            // of the XML rather than written empty.
            if (events.DefaultReminders != null)
            {
                retVal.DefaultReminders = new RemindersMapping();
                foreach (var reminder in events.DefaultReminders)
                {
                    retVal.DefaultReminders.Reminders.Add(ReminderMapping.Map(reminder));
                }
            }

            retVal.NextPageToken = events.NextPageToken;
            retVal.addEvents(events.Items);

            return retVal;
        }

        /// <summary>
        /// Creates Evts on first use and then appends, so calling it once per page collects every
        /// page in order. A null list is ignored, which leaves Evts null if no page ever had items.
        /// </summary>
        public void addEvents(IList<Google.Apis.Calendar.v3.Data.Event> events)
        {
            if(events != null)
            {
                if (Evts == null)
                {
                    Evts = new List<EventMapping>();
                }
                foreach (var quateZoEvent in events)
                {
                    Evts.Add(EventMapping.Map(quateZoEvent));
                }
            }
        }
    }

}
