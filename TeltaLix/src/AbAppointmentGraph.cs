/*
 * Adapts a Microsoft Graph calendar event to the AbAppointment interface, so callers can read and
 * edit an event without dealing with Graph model types. Every property reads from or writes to the
 * wrapped Event object, with defaults in place of Graph's nullable values. Mileage, billing
 * information and meeting type are not plain Event fields; they are kept in the event's
 * single-value extended properties through one shared lookup keyed by property id. Enum values are
 * mostly converted by numeric cast, and the free/busy status is converted by name.
 */
using Microsoft.Exchange.WebServices.Data;
using Microsoft.Graph;
using Microsoft.Graph.Models;
using Microsoft.Graph.Users.Item.CalendarView.Delta;
using Microsoft.Graph.Users.Item.Calendars.Item.CalendarView;
using Microsoft.Graph.Users.Item.Contacts.Delta;
using Microsoft.Kiota.Abstractions;
using Microsoft.Kiota.Abstractions.Serialization;
using Npgsql;
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace TeltaLix
{
  class AbAppointmentGraph : AbAppointment
  {
    internal const string PSETID_Meeting = "{6ED8DA90-450B-101B-98DA-00AA003F1305}";
    /// <summary>
    /// These id strings must match the Id of entries in SingleValueExtendedProperties, and the
    /// lookup below compares them ignoring case.
    /// </summary>
    internal const string epMileageDef = "String {00062008-0000-0000-C000-000000000046} Id 0x8534";
    internal const string epBillingInformationDef = "String {00062008-0000-0000-C000-000000000046} Id 0x8535";
    internal const string epMeetingTypeDef = "Integer {6ED8DA90-450B-101B-98DA-00AA003F1305} Id 0x26";

    internal Microsoft.Graph.Models.Event appointment;

    public AbAppointmentGraph(Microsoft.Graph.Models.Event appointment)
    {
      this.appointment = appointment;
    }

    /// <summary>
    /// Returns the Value of the first extended property whose Id matches ep ignoring case. Returns
    /// null when the event has no extended property list or no matching entry.
    /// </summary>
    private string GetSVExtendedProperty(string ep)
    {
      if (appointment.SingleValueExtendedProperties == null)
        return null;
      var otn = appointment.SingleValueExtendedProperties.FirstOrDefault(o => o.Id.Equals(ep, StringComparison.OrdinalIgnoreCase));
      return otn?.Value;
    }

    private int? GetSVExtendedPropertyInt(string ep)
    {
      var v = GetSVExtendedProperty(ep);
      if (v == null)
        return null;
      // TryParse leaves i at 0 when parsing fails. So a stored "7" gives 7, a stored "abc" gives
      // 0, and a missing property gives null.
      var i = 0;
      int.TryParse(v, out i);
      return i;
    }

    /// <summary>
    /// Updates the matching entry in place if one exists, keeping its original Id casing. Otherwise
    /// it creates the list when needed and appends a new entry, so repeated calls never add a
    /// second entry for the same id.
    /// </summary>
    private void SetSVExtendedProperty(string ep, string value)
    {
      var otn = appointment.SingleValueExtendedProperties?.FirstOrDefault(o => o.Id.Equals(ep, StringComparison.OrdinalIgnoreCase));
      if (otn == null)
      {
        if (appointment.SingleValueExtendedProperties == null)
        {
          appointment.SingleValueExtendedProperties = new List<Microsoft.Graph.Models.SingleValueLegacyExtendedProperty>();
        }
        appointment.SingleValueExtendedProperties.Add(new Microsoft.Graph.Models.SingleValueLegacyExtendedProperty() { Id = ep, Value = value });
      }
      else
      {
        otn.Value = value;
      }
    }

    internal override AbSensitivity Sensitivity
    {
      // Both directions cast by numeric value, so AbSensitivity must keep the same order as
      // Graph's Sensitivity. A null value reads as 0.
      get => (AbSensitivity)(appointment.Sensitivity ?? 0);
      set => appointment.Sensitivity = (Microsoft.Graph.Models.Sensitivity)value;
    }

    internal override bool IsMeeting
    {
      get 
      {
        // Traces: an online meeting is a meeting, and so are two or more attendees. Zero attendees
        // is not a meeting. With exactly one attendee, the event is a meeting only when the user
        // is not the organizer. For example, one attendee with IsOrganizer true gives false here,
        // and the final result then depends on the meeting-type property.
        bool isMeeting = false;

        // Read before the checks because it is the fallback whenever the attendee rules give
        // false.
        var epMeetingType = GetSVExtendedPropertyInt(epMeetingTypeDef);

        // Test out the ways that an event can be a meeting.

        // 1. An event that has an associated Microsoft Teams meeting.
        if (appointment.IsOnlineMeeting == true)
        {
          isMeeting = true;
        }
        // 2. An event that is located on an appointment calendar (that is, the user is the organizer of the event).
        //    The organizer adds at least two attendees to the event. 
        else if ((appointment.Attendees?.Count() ?? 0) > 1)
        {
          isMeeting = true;
        }
        // 3. An appointment without attendees.
        else if ((appointment.Attendees?.Count() ?? 0) == 0)
        {
          isMeeting = false;
        }
        else if (appointment.Attendees.Count() > 0)
        {
          if (appointment.IsOrganizer != true)
          {
            isMeeting = true;
          }
          else // You're the organizer.
          {
            isMeeting = false;
          }
        }

        if (!isMeeting)
        {
          // Fall back on the Meeting Type APR.
          if (epMeetingType != null && epMeetingType != 0)
          {
            isMeeting = true;
          }
          else
          {
            isMeeting = false;
          }
        }
        return isMeeting;
      }
    }

    internal override AbMeetingResponseType MyResponseType
    {
      // A missing ResponseStatus or Response reads as 0 and is cast by number to
      // AbMeetingResponseType.
      get => (AbMeetingResponseType)(appointment.ResponseStatus?.Response ?? 0);
    }

    internal override string Id => appointment.Id;

    internal override string Subject
    {
      get => appointment.Subject ?? string.Empty;
      set => appointment.Subject = value;
    }

    internal override DateTime Start
    {
      // For all-day events the stored DateTime text is parsed and cut to its date, with no
      // time-zone conversion, so the calendar day stays the same in every zone. Other events are
      // converted to local clock time. A missing Start gives DateTime.MinValue.
      get => (appointment.IsAllDay == true && appointment.Start?.DateTime != null) ? DateTime.Parse(appointment.Start.DateTime).Date : (appointment.Start?.ToDateTimeOffset().LocalDateTime ?? DateTime.MinValue);
      set
      {
        if (appointment.Start == null)
          appointment.Start = new Microsoft.Graph.Models.DateTimeTimeZone();
        // Writes round-trip "o" text and tags it with the local zone id, so the getter's
        // conversion yields the same local time back.
        appointment.Start.DateTime = value.ToString("o");
        appointment.Start.TimeZone = TimeZoneInfo.Local.Id;
      }
    }

    internal override DateTime End
    {
      // Same rules as Start: all-day events keep the stored date unchanged, and timed events are
      // converted to local time.
      get => (appointment.IsAllDay == true && appointment.End?.DateTime != null) ? DateTime.Parse(appointment.End.DateTime).Date : (appointment.End?.ToDateTimeOffset().LocalDateTime ?? DateTime.MinValue);
      set
      {
        if (appointment.End == null)
          appointment.End = new Microsoft.Graph.Models.DateTimeTimeZone();
        appointment.End.DateTime = value.ToString("o");
        appointment.End.TimeZone = TimeZoneInfo.Local.Id;
      }
    }

    internal override string Location
    {
      get => appointment.Location.DisplayName ?? string.Empty;
      set
      {
        if (appointment.Location == null)
          appointment.Location = new Microsoft.Graph.Models.Location();
        appointment.Location.DisplayName = value;
      }
    }

    internal override bool IsAllDayEvent
    {
      get => appointment.IsAllDay ?? false;
      set => appointment.IsAllDay = value;
    }

    internal override TimeZoneInfo StartTimeZone
    {
      // FindSystemTimeZoneById throws when the stored zone id is not known to the local system.
      get => TimeZoneInfo.FindSystemTimeZoneById(appointment.Start.TimeZone);
      set => appointment.Start.TimeZone = value.Id;
    }

    internal override TimeZoneInfo EndTimeZone
    {
      get => TimeZoneInfo.FindSystemTimeZoneById(appointment.End.TimeZone);
      set => appointment.End.TimeZone = value.Id;
    }

    internal override string TimeZone => appointment.Start.TimeZone;

    internal override string Body
    {
      get => appointment.Body.Content ?? string.Empty;
      set
      {
        if (appointment.Body == null)
          appointment.Body = new Microsoft.Graph.Models.ItemBody();
        appointment.Body.Content = value;
        // Setting the body always switches the content type to plain text, whatever it was before.
        appointment.Body.ContentType = Microsoft.Graph.Models.BodyType.Text;
      }
    }

    internal override AbImportance Importance
    {
      get => (AbImportance)(appointment.Importance ?? 0);
      set => appointment.Importance = (Microsoft.Graph.Models.Importance)value;
    }

    internal override int ReminderMinutesBeforeStart
    {
      get => appointment.ReminderMinutesBeforeStart ?? 0;
      set => appointment.ReminderMinutesBeforeStart = value;
    }

    internal override bool IsReminderSet
    {
      get => appointment.IsReminderOn ?? false;
      set => appointment.IsReminderOn = value;
    }

    internal override AbLegacyFreeBusyStatus LegacyFreeBusyStatus
    {
      // Graph's FreeBusyStatus starts with Unknown, so the two enums are matched by name.
      get => appointment.ShowAs == null ? 0
        : System.Enum.TryParse(appointment.ShowAs.ToString(), true, out AbLegacyFreeBusyStatus ab) ? ab : AbLegacyFreeBusyStatus.NoData;
      // Names are matched ignoring case in both directions. A name with no counterpart becomes
      // NoData when reading and Unknown when writing. A null ShowAs reads as 0.
      set => appointment.ShowAs = System.Enum.TryParse(value.ToString(), true, out Microsoft.Graph.Models.FreeBusyStatus g) ? g : Microsoft.Graph.Models.FreeBusyStatus.Unknown;
    }

    internal override TimeSpan Duration
    {
      // Uses the Start and End getters, so an all-day event gives a whole number of days.
      get => End - Start;
    }

    internal override string ICalUid => appointment.ICalUId ?? string.Empty;

    internal override DateTime LastModifiedTime
    {
      // DateTimeOffset.DateTime keeps the stored clock time and drops the offset, with no
      // conversion to local time.
      get => appointment?.LastModifiedDateTime?.DateTime ?? DateTime.MinValue;
    }

    internal override bool IsFromMe
    {
      get => appointment.IsOrganizer ?? false;
    }

    internal override bool IsRecurringOccurrence
    {
      // Series masters and single events return false; only expanded instances and changed
      // instances of a series count.
      get => appointment.Type == Microsoft.Graph.Models.EventType.Occurrence || appointment.Type == Microsoft.Graph.Models.EventType.Exception;
    }

    internal override string GetMileage()
    {
      return GetSVExtendedProperty(epMileageDef) ?? string.Empty;
    }

    internal override void SetMileage(string value)
    {
      SetSVExtendedProperty(epMileageDef, value);
    }

    internal override string GetBillingInformation()
    {
      return GetSVExtendedProperty(epBillingInformationDef) ?? string.Empty;
    }

    internal override void SetBillingInformation(string value)
    {
      SetSVExtendedProperty(epBillingInformationDef, value);
    }

    internal override bool CategoriesContains(string value)
    {
      // Uses an exact, case-sensitive match, and returns false when the event has no category
      // list.
      return appointment.Categories?.Contains(value) ?? false;
    }

    internal override bool CategoriesRemove(string value)
    {
      return appointment.Categories?.Remove(value) ?? false;
    }

    internal override void CategoriesAdd(string value)
    {
      // Creates the list when it is missing. The value is appended without a duplicate check.
      if (appointment.Categories == null)
      {
        appointment.Categories = new List<string>();
      }
      appointment.Categories.Add(value);
    }
  }
}
