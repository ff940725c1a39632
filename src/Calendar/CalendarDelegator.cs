/*
 * Exposes Google Calendar operations as methods that take and return XML strings. Each method
 * deserializes a CalendarRequest, builds the matching Calendar API request, lets the request
 * object copy its options onto that query through Fill, runs it, and serializes the mapped result
 * back to XML. The CalendarService they all share is created in Init. Every public method needs
 * Init to have run first, which happens once the connector has authenticated and initializes its
 * delegators.
 */
using System.Collections.Generic;
using GoogleConnect.Authentication;
using GoogleConnect.Helper;
using GoogleConnect.Calendar.Data;
using Google.Apis.Calendar.v3;
using Google.Apis.Calendar.v3.Data;
using Google.Apis.Services;
using System.Reflection;
using System.Xml.Serialization;
using Google.Apis.Requests;

namespace GoogleConnect.Calendar
{
    public class CalendarDelegator : GoogleDelegatorBase
    {
        /// <summary>
        /// Null until Init assigns it; every public method reads it.
        /// </summary>
        private CalendarService _service;

        /// <summary>
        /// A blank request lists calendars with the API defaults; otherwise its options are applied
        /// first. Only one page is fetched, and its next page token is passed back in the XML.
        /// </summary>
        public string GetCalendars(string request)
        {
            CalendarListResource.ListRequest quateZoQuery = _service.CalendarList.List();
            if(!string.IsNullOrWhiteSpace(request))
            {
                XmlUtil.XmlDeserialize<CalendarRequest>(request).Fill(ref quateZoQuery);
            }
            return XmlUtil.XmlSerialize(CalendarListMapping.Map(quateZoQuery.Execute()));
        }

        /// <summary>
        /// Unlike the other list methods, this one keeps running the same query with the same
        /// filters and adds each page's items until no next page token remains. The returned XML
        /// therefore holds every event and an empty token. Calendar-level fields such as summary
        /// and default reminders come from the first page only.
        /// </summary>
        public string GetEvents(string request)
        {
            CalendarRequest quateZoRequest = XmlUtil.XmlDeserialize<CalendarRequest>(request);
            EventsResource.ListRequest quateZoQuery = _service.Events.List(quateZoRequest.CalendarId);
            quateZoRequest.Fill(ref quateZoQuery);
            var events = EventsMapping.Map(quateZoQuery.Execute());

            while(!string.IsNullOrWhiteSpace(events.NextPageToken))
            {
                quateZoQuery.PageToken = events.NextPageToken;
                var response = quateZoQuery.Execute();
                events.NextPageToken = response.NextPageToken;
                events.addEvents(response.Items);
            }
            return XmlUtil.XmlSerialize(events);    
        }
        public string CreateEvent(string request)
        {
            CalendarRequest quateZoRequest = XmlUtil.XmlDeserialize<CalendarRequest>(request);
            var quateZoEvent = new Event();
            quateZoRequest.Event.Fill(ref quateZoEvent);
            var quateZoQuery = _service.Events.Insert(quateZoEvent, quateZoRequest.CalendarId);
            quateZoRequest.Fill(ref quateZoQuery);
            return XmlUtil.XmlSerialize(EventMapping.Map(quateZoQuery.Execute()));
        }

        public string UpdateEvent(string request)
        {
            CalendarRequest quateZoRequest = XmlUtil.XmlDeserialize<CalendarRequest>(request);
            // Starts from the event as stored on the server rather than an empty Event, so the
            // full update keeps every field that the request's Fill step leaves untouched.
            var quateZoEvent = _service.Events.Get(quateZoRequest.CalendarId, quateZoRequest.Event.Id).Execute();
            quateZoRequest.Event.Fill(ref quateZoEvent);
            var quateZoQuery = _service.Events.Update(quateZoEvent, quateZoRequest.CalendarId, quateZoRequest.Event.Id);
            quateZoRequest.Fill(ref quateZoQuery);
            return XmlUtil.XmlSerialize(EventMapping.Map(quateZoQuery.Execute()));
        }

        public string DeleteEvent(string request)
        {
            CalendarRequest quateZoRequest = XmlUtil.XmlDeserialize<CalendarRequest>(request);
            var quateZoQuery = _service.Events.Delete(quateZoRequest.CalendarId, quateZoRequest.Event.Id);
            quateZoRequest.Fill(ref quateZoQuery);
            // Returns the raw string the delete request yields, not XML.
            return quateZoQuery.Execute();
        }
        
        public string RetrieveRecurrentEvents(string request)
        {
            CalendarRequest quateZoRequest = XmlUtil.XmlDeserialize<CalendarRequest>(request);
            // Lists the instances of one recurring event; only the first page is returned, with
            // its next page token.
            var quateZoQuery = _service.Events.Instances(quateZoRequest.CalendarId, quateZoRequest.Event.Id);
            quateZoRequest.Fill(ref quateZoQuery);
            return XmlUtil.XmlSerialize(EventsMapping.Map(quateZoQuery.Execute()));
        }
  

        protected override bool Init(AuthenticationManager authMgr)
        {
            _service = new CalendarService(new BaseClientService.Initializer()
            {
                HttpClientInitializer = authMgr.GetUserCredentials(),
                ApplicationName = typeof(GoogleConnector).Assembly.GetName().Name
            });
            if(_service == null)
            {
                return false;
            }
            
            return true;
        }
    }
}
