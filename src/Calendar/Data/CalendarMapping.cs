using Google.Apis.Calendar.v3;
using Google.Apis.Calendar.v3.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace GoogleConnect.Calendar.Data {
  /// <summary>
  /// Mapping class for go-converting Event data
  /// </summary>
  [XmlRoot("event")]
  public class EventMapping {
    /// <summary>
    /// Opaque identifier of the event.
    /// </summary>
    [XmlElement("id")]
    public string Id { get; set; }

    /// <summary>
    /// Status of the event. Optional.
    /// </summary>
    [XmlElement("status")]
    public string Status { get; set; }

    /// <summary>
    /// The (inclusive) start time of the event.
    /// </summary>
    [XmlElement("start")]
    public string Start { get; set; }

    /// <summary>
    /// The time zone in which the time is specified. (Formatted as an IANA Time Zone Database name, 
    /// e.g. "Europe/Zurich".) For recurring events this field is required and specifies the time zone 
    /// in which the recurrence is expanded. For single events this field is optional and indicates a 
    /// custom time zone for the event start/end.
    /// </summary>
    [XmlElement("starttimezone")]
    public string StartTimezone { get; set; }

    /// <summary>
    /// The (exclusive) end time of the event. 
    /// </summary>
    [XmlElement("end")]
    public string End { get; set; }

    /// <summary>
    /// The time zone in which the time is specified. (Formatted as an IANA Time Zone Database name, 
    /// e.g. "Europe/Zurich".) For recurring events this field is required and specifies the time zone 
    /// in which the recurrence is expanded. For single events this field is optional and indicates a 
    /// custom time zone for the event start/end.
    /// </summary>
    [XmlElement("endtimezone")]
    public string EndTimezone { get; set; }

    /// <summary>
    /// Title of the event.
    /// </summary>
    [XmlElement("summary")]
    public string Summary { get; set; }


    /// <summary>
    /// Description of the event. Can contain HTML. Optional.
    /// </summary>
    [XmlElement("description")]
    public string Description { get; set; }

    /// <summary>
    /// Geographic location of the event as free-form text. Optional.
    /// </summary>
    [XmlElement("location")]
    public string Location { get; set; }

    /// <summary>
    /// Custom identifier of the event, stored in the event's private extended properties under "FutureId"
    /// </summary>
    [XmlElement("futureid")]
    public string FutureId { get; set; }

    /// <summary>
    /// Last modification time of the main event data (as a RFC3339 timestamp). 
    /// </summary>
    [XmlElement("updated")]
    public DateTime? Updated { get; set; }

    /// <summary>
    /// Creation time of the event (as a RFC3339 timestamp). 
    /// </summary>
    [XmlElement("created")]
    public DateTime? Created { get; set; }

    /// <summary>
    /// The list of attendees for an event
    /// </summary>
    [XmlElement("attendees")]
    public AttendeesMapping Attendees { get; set; }

    /// <summary>
    /// Whether the default reminders of the calendar apply to the event.
    /// </summary>
    [XmlElement("usedefaultreminders")]
    public bool UseDefaultReminders { get; set; }

    /// <summary>
    /// The set of reminders for the event. If no reminders were specified, the map will be null and,
    /// if the API value was null, "UseDefaultReminders" will be set to false
    /// </summary>
    [XmlElement("reminders")]
    public RemindersMapping Reminders { get; set; }

    /// <summary>
    /// List of RRULE, EXRULE, RDATE and EXDATE lines for a recurring event, as specified in RFC5545.
    /// </summary>
    [XmlElement("recurrence")]
    public string Recurrence { get; set; }

    /// <summary>
    /// For an instance of a recurring event, this is the id of the recurring event to which 
    /// this instance belongs. Immutable.
    /// </summary>
    [XmlElement("recurringEventId")]
    public string RecurringEventId { get; set; }

    /// <summary>
    /// For an instance of a recurring event, this is the use in cases where we're deleting,
    /// adding or saving a single in a series
    /// </summary>
    [XmlElement("originalStartTime")]
    public string OriginalStartTime { get; set; }

    /// <summary>
    /// The timezode for "OriginalStartTime"
    /// </summary>
    [XmlElement("originalStartTimezone")]
    public string OriginalStartTimezone { get; set; }

    /// <summary>
    /// Builds the XML-facing copy of an API event. Each start, end and original start becomes one
    /// string: a date-only value such as "2024-05-01" is kept as is, and a timed value is written
    /// in round-trip form such as "2024-05-01T09:30:00Z", which is what Fill checks for with "T".
    /// </summary>
    public static EventMapping Map(Event evt) {
      var e = new EventMapping();
      e.Id = evt.Id;
      e.Status = evt.Status;

      if (evt.Start != null) {
        if (evt.Start.Date != null) {
          e.Start = evt.Start.Date;
        }
        // A DateTime, when present, overwrites the Date string set above, so a timed value wins if
        // the API sends both.
        if (evt.Start.DateTime.HasValue) {
          e.Start = System.Xml.XmlConvert.ToString(evt.Start.DateTime.GetValueOrDefault(), System.Xml.XmlDateTimeSerializationMode.RoundtripKind);
        }
        e.StartTimezone = evt.Start.TimeZone;
      }

      if (evt.End != null) {
        if (evt.End.Date != null) {
          e.End = evt.End.Date;
        }
        if (evt.End.DateTime.HasValue) {
          e.End = System.Xml.XmlConvert.ToString(evt.End.DateTime.GetValueOrDefault(), System.Xml.XmlDateTimeSerializationMode.RoundtripKind);
        }
        e.EndTimezone = evt.End.TimeZone;
      }

      e.Summary = evt.Summary;
      e.Description = evt.Description;
      e.Location = evt.Location;

      // get futureid if there is one 
      if (evt.ExtendedProperties != null && evt.ExtendedProperties.Private__ != null) {
        // Only the private extended properties are read, so a "FutureId" stored as a shared
        // property stays null here.
        if (evt.ExtendedProperties.Private__.ContainsKey("FutureId")) {
          e.FutureId = evt.ExtendedProperties.Private__["FutureId"];
        }
      }

      e.Updated = evt.Updated;
      e.Created = evt.Created;

      // A null attendee list from the API leaves Attendees null, while an empty list gives an
      // empty AttendeesMapping. Fill tells these two cases apart.
      if (evt.Attendees != null) {
        e.Attendees = new AttendeesMapping();
        foreach (var attendee in evt.Attendees) {
          e.Attendees.Attendees.Add(AttendeeMapping.Map(attendee));
        }        
      }

      if (evt.Reminders != null) {
        // Without UseDefault, UseDefaultReminders stays false, and Fill later writes that false
        // back to the event.
        if (evt.Reminders.UseDefault.HasValue) {
          e.UseDefaultReminders = evt.Reminders.UseDefault.Value;
        }
        if (evt.Reminders.Overrides != null) {
          e.Reminders = new RemindersMapping();
          foreach (var rem in evt.Reminders.Overrides) {
            e.Reminders.Reminders.Add(ReminderMapping.Map(rem));
          }
        }
      }

      if (evt.Recurrence != null) {
        // Recurrence lines are joined with CRLF, and Fill splits them on CR or LF again. Lines
        // therefore survive the round trip, but empty lines are dropped.
        e.Recurrence = string.Join("\r\n", evt.Recurrence);
      }

      e.RecurringEventId = evt.RecurringEventId;

      /// OriginalStartTime
      if(evt.OriginalStartTime != null) {
        if (evt.OriginalStartTime.Date != null) {
          e.OriginalStartTime = evt.OriginalStartTime.Date;
        }
        if (evt.OriginalStartTime.DateTime.HasValue) {
          e.OriginalStartTime = System.Xml.XmlConvert.ToString(evt.OriginalStartTime.DateTime.GetValueOrDefault(), System.Xml.XmlDateTimeSerializationMode.RoundtripKind);
        }
        e.OriginalStartTimezone = evt.OriginalStartTime.TimeZone;
      }

      return e;      
    }

    /// <summary>
    /// Merges this mapping into an existing event. Blank or whitespace string fields leave the
    /// event's value untouched, so this method cannot clear a field. Bool fields and reminders are
    /// always written.
    /// </summary>
    public void Fill(ref Google.Apis.Calendar.v3.Data.Event evt) {
      if (!string.IsNullOrWhiteSpace(this.Status)) {
        evt.Status = this.Status;
      }

      if (!string.IsNullOrWhiteSpace(this.Start)) {
        if (evt.Start == null) {
          evt.Start = new EventDateTime();
        }
        // A "T" marks a timed value. It sets DateTime and clears Date, since an EventDateTime must
        // carry only one of them. XmlConvert throws FormatException on a malformed timed string.
        if (this.Start.Contains("T")) {
          evt.Start.DateTime = System.Xml.XmlConvert.ToDateTime(this.Start, System.Xml.XmlDateTimeSerializationMode.RoundtripKind);
          evt.Start.Date = null;
        }
        else {
          evt.Start.Date = this.Start;
          evt.Start.DateTime = null;
        }
        // A blank time zone keeps the event's existing one instead of clearing it.
        if (!string.IsNullOrWhiteSpace(this.StartTimezone)) {
          evt.Start.TimeZone = this.StartTimezone;
        }
      }

      if (!string.IsNullOrWhiteSpace(this.End)) {
        if (evt.End == null) {
          evt.End = new EventDateTime();
        }
        if (this.End.Contains("T")) {
          evt.End.DateTime = System.Xml.XmlConvert.ToDateTime(this.End, System.Xml.XmlDateTimeSerializationMode.RoundtripKind);
          evt.End.Date = null;
        }
        else {
          evt.End.Date = this.End;
          evt.End.DateTime = null;
        }
        if (!string.IsNullOrWhiteSpace(this.EndTimezone)) {
          evt.End.TimeZone = this.EndTimezone;
        }
      }

      if (!string.IsNullOrWhiteSpace(this.Summary)) {
        evt.Summary = this.Summary;
      }

      if (!string.IsNullOrWhiteSpace(this.Description)) {
        evt.Description = this.Description;
      }

      if (!string.IsNullOrWhiteSpace(this.Location)) {
        evt.Location = this.Location;
      }

      if (!string.IsNullOrWhiteSpace(this.FutureId)) {
        if (evt.ExtendedProperties == null) {
          evt.ExtendedProperties = new Event.ExtendedPropertiesData();
        }
        if (evt.ExtendedProperties.Private__ == null) {
          evt.ExtendedProperties.Private__ = new Dictionary<string, string>();
        }
        evt.ExtendedProperties.Private__["FutureId"] = this.FutureId;
      }


      if (this.Attendees != null) {
        if (evt.Attendees == null) {
          evt.Attendees = new List<EventAttendee>();
          foreach (var at in this.Attendees.Attendees) {
            var attendee = new EventAttendee();
            at.Fill(ref attendee);
            evt.Attendees.Add(attendee);
          }
        }
        else {
          // New attendees are gathered first and added after the loop, because adding to
          // evt.Attendees while it is being enumerated would throw.
          IList<EventAttendee> missingAttendees = new List<EventAttendee>();
          foreach (var at in this.Attendees.Attendees) {
            // add attendeee if not exists, else update
            bool found = false;
            foreach (var attendee in evt.Attendees) {              
              EventAttendee remAttendee = null;
              // The match is on email, case-sensitive and untrimmed, while Fill stores the trimmed
              // email. A duplicate email in the input updates the same attendee twice, and the
              // last entry wins. Attendees missing from the input are kept.
              if (string.Compare(at.Email, attendee.Email) == 0) { // found atten with email, update 
                remAttendee = attendee;
                at.Fill(ref remAttendee);
                found = true;
                break;
              }
            }
            if (!found) { // attendee not found, add it 
              var attendee = new EventAttendee();
              at.Fill(ref attendee);
              missingAttendees.Add(attendee);
            }
          }
          foreach (var missingAttendee in missingAttendees) {
            evt.Attendees.Add(missingAttendee);
          }
        }
      }

      // Reminders is created even when this mapping has none, because UseDefault is always
      // assigned below.
      if (evt.Reminders == null) {
        evt.Reminders = new Event.RemindersData();
      }

      if (this.Reminders != null) {
        if (evt.Reminders.Overrides == null) {
          evt.Reminders.Overrides = new List<EventReminder>();
        }
        
        // Overrides are appended to the existing list, not merged, so filling the same reminder
        // twice gives a duplicate.
        foreach (var rem in this.Reminders.Reminders) {
          var reminder = new EventReminder();
          rem.Fill(ref reminder);
          evt.Reminders.Overrides.Add(reminder);                       
        }
      }


      // This always overwrites the event's value, even when the XML left usedefaultreminders out,
      // in which case it is false.
      evt.Reminders.UseDefault = this.UseDefaultReminders;

      if (!string.IsNullOrWhiteSpace(this.Recurrence)) {
        // Splitting on either CR or LF with empty entries removed accepts CRLF, LF or CR line
        // endings alike.
        var splits = Recurrence.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
        evt.Recurrence = splits.ToList();
      }

      if (!string.IsNullOrWhiteSpace(this.RecurringEventId)) {
        evt.RecurringEventId = this.RecurringEventId;
      }

      /// OriginalStartTime
      if (!string.IsNullOrWhiteSpace(this.OriginalStartTime)) {
        if(evt.OriginalStartTime == null) {
          evt.OriginalStartTime = new EventDateTime();
        }
        // The same date/timed split as Start. It decides whether the instance of a series is found
        // by date or by date and time.
        if (this.OriginalStartTime.Contains("T")) {
          evt.OriginalStartTime.DateTime = System.Xml.XmlConvert.ToDateTime(this.OriginalStartTime, System.Xml.XmlDateTimeSerializationMode.RoundtripKind);
          evt.OriginalStartTime.Date = null;
        }
        else {
          evt.OriginalStartTime.Date = this.OriginalStartTime;
          evt.OriginalStartTime.DateTime = null;
        }
        if (!string.IsNullOrWhiteSpace(this.OriginalStartTimezone)) {
          evt.OriginalStartTime.TimeZone = this.OriginalStartTimezone;
        }
      }



    }

  }

  /// <summary>
  /// Mapping class for Attendees 
  /// </summary>
  [XmlRoot("attendees")]
  public class AttendeesMapping {    
    /// <summary>
    /// With no wrapper element, each attendee is written as a repeated "attendee" element directly
    /// under "attendees".
    /// </summary>
    [XmlElement("attendee")]
    public List<AttendeeMapping> Attendees { get; set; }

    /// <summary>
    /// The list always exists, so callers can add to it and enumerate it without a null check.
    /// </summary>
    public AttendeesMapping() {
      this.Attendees = new List<AttendeeMapping>();
    }
  }

  /// <summary>
  /// Mapping class for Attendee 
  /// </summary>
  public class AttendeeMapping {

    /// <summary>
    /// The attendee's email address, if available. This field must be present when adding an attendee.
    /// </summary>
    [XmlElement("email")]
    public string Email { get; set; }

    /// <summary>
    /// The attendee's name, if available. Optional. 
    /// </summary>
    [XmlElement("displayname")]
    public string DisplayName { get; set; }

    /// <summary>
    /// Whether the attendee is the organizer of the event
    /// </summary>
    [XmlElement("organizer")]
    public bool Organizer { get; set; }

    /// <summary>
    /// Whether the attendee is optional. Optional. 
    /// </summary>
    [XmlElement("optional")]
    public bool Optional { get; set; }

    /// <summary>
    /// The attendee's response status. 
    /// </summary> 
    [XmlElement("responsestatus")]
    public string ResponseStatus { get; set; }

    public static AttendeeMapping Map(EventAttendee attendee) {
      var a = new AttendeeMapping();
      a.Email = attendee.Email;
      a.DisplayName = attendee.DisplayName;
      if (attendee.Organizer.HasValue) {
        a.Organizer = attendee.Organizer.Value;
      }

      if (attendee.Optional.HasValue) {
        a.Optional = attendee.Optional.Value;
      }

      a.ResponseStatus = attendee.ResponseStatus;

      return a;
    }

    public void Fill(ref EventAttendee attendee) {
      // Throws NullReferenceException when Email is null. An attendee without an email cannot be
      // filled.
      attendee.Email = Email.Trim();
      attendee.DisplayName = DisplayName;
      // Missing bools deserialize as false, so Organizer and Optional are always sent as explicit
      // false, never left unset.
      attendee.Organizer = Organizer;
      attendee.Optional = Optional;
      attendee.ResponseStatus = ResponseStatus;
    }

  }

  /// <summary>
  /// Mapping Class for Reminders: i.e. <see cref="Google.Apis.Calendar.v3.Data.Event.RemindersData"/>
  /// </summary>
  [XmlRoot("reminders")]
  public class RemindersMapping {
    [XmlElement("reminder")]
    public List<ReminderMapping> Reminders { get; set; }

    public RemindersMapping() {
      Reminders = new List<ReminderMapping>();
    }
  }

  /// <summary>
  /// Mapping Class for Reminder: i.e. <see cref="Google.Apis.Calendar.v3.Data.EventReminder"/>
  /// </summary>
  [XmlRoot("reminder")]
  public class ReminderMapping {
    /// <summary>
    /// The method used by this reminder. Acceptable values are:
    /// - "email" - Reminders are sent via email.
    /// - "popup" - Reminders are sent via a UI popup.
    /// </summary>
    [XmlElement("method")]
    public string Method { get; set; }

    /// <summary>
    /// Number of minutes before the start of the event when the reminder should trigger. 
    /// </summary>
    [XmlElement("minutes")]
    public int Minutes { get; set; }

    public static ReminderMapping Map(EventReminder reminder) {
      var r = new ReminderMapping();
      r.Method = reminder.Method;
      // A missing Minutes becomes 0 here, and Fill then sends 0 minutes back.
      if (reminder.Minutes.HasValue) {
        r.Minutes = reminder.Minutes.Value;
      }
      return r;
    }

    public void Fill(ref EventReminder reminder) {
      reminder.Method = this.Method;
      reminder.Minutes = this.Minutes;
    }
  }

  /// <summary>
  /// Mapping Class for multiple options and filters packages in one
  /// </summary>
  [XmlRoot("request")]
  public class CalendarRequest {

    /// <summary>
    /// Maximum number of events returned from a single page of results
    /// </summary>
    [XmlElement("maxresults")]
    public int? MaxResults { get; set; }

    /// <summary>
    /// Minimum access role for each calendar returned
    /// Possible value: ["freeBusyReader", "owner", "reader", "writer" ]
    /// </summary>
    [XmlElement("minaccessrole")]
    public string MinAccessRole { get; set; }

    /// <summary>
    /// Page token from a single page of results
    /// </summary>
    [XmlElement("pagetoken")]
    public string PageToken { get; set; }

    /// <summary>
    /// Flag indicating whether to include hidden calendars in response
    /// </summary>
    [XmlElement("showhidden")]
    public bool? ShowHidden { get; set; }

    #region Min/Max Options

    /// <summary>
    /// Whether to show deleted events
    /// </summary>
    [XmlElement("showdeleted")]
    public bool? ShowDeleted { get; set; }

    /// <summary>
    /// Calendar identifiers, used in all calendar actions
    /// </summary>
    [XmlElement("calendarid")]
    public string CalendarId { get; set; }

    /// <summary>
    /// Maximum date inclusive, within it's representation, for the filter to be applied for
    /// ("yyyy-MM-dd" | "yyyy-MM-ddTHH:mm:ss.fffffffK")
    /// </summary>
    [XmlElement("timemax")]
    public DateTime? TimeMax { get; set; }

    /// <summary>
    /// Minimum date inclusive, within it's representation, for the filter to be applied for
    /// ("yyyy-MM-dd" | "yyyy-MM-ddTHH:mm:ss.fffffffK")
    /// </summary>
    [XmlElement("timemin")]
    public DateTime? TimeMin { get; set; }

    /// <summary>
    /// The timezone modifier, if any, that is to be applied on the dates both on request and response
    /// </summary>
    [XmlElement("timezone")]
    public string Timezone { get; set; }

    /// <summary>
    /// Minimum updated date inclusive, within it's representation, for the filter to be applied for
    /// ("yyyy-MM-dd" | "yyyy-MM-ddTHH:mm:ss.fffffffK")
    /// </summary>
    [XmlElement("updatedmin")]
    [System.ComponentModel.DefaultValue(null)]
    public DateTime? UpdatedMin { get; set; }

    /// <summary>
    /// Whether to send notifications administrators about the calendar event changes
    /// </summary>
    [XmlElement("sendnotifications")]
    public bool? SendNotifications { get; set; }

    /// <summary>
    /// Whether to include email in responses
    /// </summary>
    [XmlElement("alwaysincludeemail")]
    public bool? AlwaysIncludeEmail { get; set; }

    /// <summary>
	/// Recurring event will contain this original start time for identification in later operations
	/// </summary> 
	[XmlElement("originalstart")]
    public string OriginalStart { get; set; }



    #endregion

    /// <summary>
    /// Mapped event in request with regard to action
    /// </summary>
    [XmlElement("event")]
    public EventMapping Event { get; set; }

    /// <summary>
    /// Fills the request option defined by this request into the given google api service request option class 
    /// </summary>
    /// <param name="request">The google api service request option class to be filled in with the given properties</param>
    public void Fill(ref CalendarListResource.ListRequest request) {
      request.MaxResults = this.MaxResults;
      request.PageToken = this.PageToken;
      // An unknown or empty role maps to null, so no role filter is sent. Parsing ignores case, so
      // "OWNER" is accepted.
      request.MinAccessRole = MapMinAccessRole(this.MinAccessRole);
      request.ShowHidden = this.ShowHidden;
    }
    /// <summary>
    /// Fills the request option defined by this request into the given google api service request option class 
    /// </summary>
    /// <param name="request">The google api service request option class to be filled in with the given properties</param>
    public void Fill(ref EventsResource.ListRequest request) {
      request.MaxResults = this.MaxResults;
      request.PageToken = this.PageToken;
      // TimeMax and TimeMin pass through as DateTime values. The yyyy-MM-dd form in their docs is
      // only a representation in the XML.
      request.TimeMax = this.TimeMax;
      request.TimeMin = this.TimeMin;
      request.TimeZone = this.Timezone;
      request.UpdatedMin = this.UpdatedMin;
      request.ShowDeleted = this.ShowDeleted;
    }
    /// <summary>
    /// Fills the request option defined by this request into the given google api service request option class 
    /// </summary>
    /// <param name="request">The google api service request option class to be filled in with the given properties</param>
    public void Fill(ref EventsResource.InsertRequest request) {
      request.SendNotifications = this.SendNotifications;
    }
    /// <summary>
    /// Fills the request option defined by this request into the given google api service request option class 
    /// </summary>
    /// <param name="request">The google api service request option class to be filled in with the given properties</param>
    public void Fill(ref EventsResource.UpdateRequest request) {
      request.SendNotifications = this.SendNotifications;
      request.AlwaysIncludeEmail = this.AlwaysIncludeEmail;
    }
    /// <summary>
    /// Fills the request option defined by this request into the given google api service request option class 
    /// </summary>
    /// <param name="request">The google api service request option class to be filled in with the given properties</param>
    public void Fill(ref EventsResource.DeleteRequest request) {
      request.SendNotifications = this.SendNotifications;
    }
    /// <summary>
    /// Fills the request option defined by this request into the given google api service request option class 
    /// </summary>
    /// <param name="request">The google api service request option class to be filled in with the given properties</param>
    public void Fill(ref EventsResource.InstancesRequest request) {
      request.MaxResults = this.MaxResults;
      request.PageToken = this.PageToken;
      request.TimeZone = this.Timezone;
      request.ShowDeleted = this.ShowDeleted;
      // OriginalStart is passed as a raw string, so it must already be in the format the API
      // expects.
      request.OriginalStart = this.OriginalStart;
    }

    private CalendarListResource.ListRequest.MinAccessRoleEnum? MapMinAccessRole(string minAccessRole) {
      CalendarListResource.ListRequest.MinAccessRoleEnum role;
      // Enum.TryParse also accepts numeric strings, so "1" parses to whatever member has that
      // value.
      if (Enum.TryParse<CalendarListResource.ListRequest.MinAccessRoleEnum>(minAccessRole, true, out role)) {
        return role;
      }
      return null;
    }
  }
}
