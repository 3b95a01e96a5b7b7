/*
 * Defines an abstract appointment shape and one implementation that wraps an Exchange Web Services
 * Appointment. Each member of the wrapper reads or writes the matching member of the wrapped EWS
 * object, converting enums by cast and turning a null or blank body into null. Changes made
 * through it stay on the in-memory EWS item until the caller saves that item through EWS.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using Newtonsoft.Json.Linq;
using Microsoft.Exchange.WebServices.Data;
using System.Data.Odbc;
using Topshelf;
using TeltaLix;

namespace TeltaLix
{
    /// <summary>
    /// Calendar-item shape built on AbItem. Categories are edited through three methods rather than
    /// exposed as a collection, and mileage and billing through get/set method pairs.
    /// </summary>
    internal abstract class AbAppointment : AbItem
    {
        internal abstract AbSensitivity Sensitivity { get; set; }
        internal abstract bool IsMeeting { get; }
        internal abstract AbMeetingResponseType MyResponseType { get; }
        internal abstract string Id { get; }
        internal abstract string Subject { get; set; }
        internal abstract DateTime Start { get; set; }
        internal abstract DateTime End { get; set; }
        internal abstract string Location { get; set; }
        internal abstract bool IsAllDayEvent { get; set; }
        internal abstract TimeZoneInfo StartTimeZone { get; set; }
        internal abstract TimeZoneInfo EndTimeZone { get; set; }
        internal abstract string TimeZone { get; }
        internal abstract string Body { get; set; }
        internal abstract AbImportance Importance { get; set; }
        internal abstract int ReminderMinutesBeforeStart { get; set; }
        internal abstract bool IsReminderSet { get; set; }
        internal abstract AbLegacyFreeBusyStatus LegacyFreeBusyStatus { get; set; }
        internal abstract TimeSpan Duration { get; }
        /// <summary>
        /// The only non-abstract member. It reports false unless a subclass overrides it, and
        /// AbAppointmentEWS does not, so wrapped EWS items always report false.
        /// </summary>
        internal virtual bool IsRecurringOccurrence => false;
        internal abstract string ICalUid { get; }
        internal abstract DateTime LastModifiedTime { get; }
        internal abstract bool IsFromMe { get; }

        internal abstract string GetMileage();
        internal abstract void SetMileage(string value);

        internal abstract string GetBillingInformation();
        internal abstract void SetBillingInformation(string value);

        internal abstract bool CategoriesContains(string value);
        internal abstract bool CategoriesRemove(string value);
        internal abstract void CategoriesAdd(string value);
    }

    internal class AbAppointmentEWS : AbAppointment

    {
        /// <summary>
        /// Assigned in the constructor; every member below reads or writes through it, so it must
        /// not be null.
        /// </summary>
        internal Microsoft.Exchange.WebServices.Data.Appointment appointment;

        /// <summary>
        /// Stores the given appointment without a null check, so a null argument surfaces later as
        /// a NullReferenceException from the first member used.
        /// </summary>
        public AbAppointmentEWS(Appointment a)
        {
            appointment = a;
        }
        /// <summary>
        /// Forwards to the Sensitivity of the wrapped appointment.
        /// </summary>
        internal override AbSensitivity Sensitivity { get => (AbSensitivity)appointment.Sensitivity; set => appointment.Sensitivity = (Sensitivity)value; }

        internal override bool IsMeeting { get => appointment.IsMeeting; }
        /// <summary>
        /// Casts the EWS enum by value, which relies on AbMeetingResponseType being compatible
        /// with it; the same applies to the other Ab enums below.
        /// </summary>
        internal override AbMeetingResponseType MyResponseType { get => (AbMeetingResponseType)appointment.MyResponseType;  }
        /// <summary>
        /// Returns only the UniqueId string of the EWS ItemId; the change key is not exposed.
        /// </summary>
        internal override string Id { get => appointment.Id.UniqueId; }

        internal override string Subject { get => appointment.Subject; set => appointment.Subject = value; }
        internal override DateTime Start { get => appointment.Start; set => appointment.Start = value; }
        internal override DateTime End { get => appointment.End; set => appointment.End = value; }
        internal override string Location { get => appointment.Location; set => appointment.Location = value; }
        internal override bool IsAllDayEvent { get => appointment.IsAllDayEvent; set => appointment.IsAllDayEvent = value; }
        internal override TimeZoneInfo StartTimeZone { get => appointment.StartTimeZone; set => appointment.StartTimeZone = value; }
        internal override TimeZoneInfo EndTimeZone { get => appointment.EndTimeZone; set=> appointment.EndTimeZone = value; }
        internal override string TimeZone { get => appointment.TimeZone; }
        /// <summary>
        /// The getter turns a missing body into an empty string. The setter stores null for null or
        /// blank text, and otherwise a plain-text MessageBody. Example: setting "  " clears the
        /// body, and reading it back yields "".
        /// </summary>
        internal override string Body { get => appointment.Body?.Text ?? string.Empty; set => appointment.Body = string.IsNullOrWhiteSpace(value) ? null : new MessageBody(BodyType.Text, value); }
        internal override AbImportance Importance { get => (AbImportance)appointment.Importance; set => appointment.Importance = (Importance)value; }

        internal override int ReminderMinutesBeforeStart { get => appointment.ReminderMinutesBeforeStart; set => appointment.ReminderMinutesBeforeStart = value; }
        internal override bool IsReminderSet { get => appointment.IsReminderSet; set => appointment.IsReminderSet = value; }
        internal override AbLegacyFreeBusyStatus LegacyFreeBusyStatus { get => (AbLegacyFreeBusyStatus)appointment.LegacyFreeBusyStatus; set => appointment.LegacyFreeBusyStatus = (LegacyFreeBusyStatus)value; }
        internal override TimeSpan Duration { get => appointment.Duration; }
        internal override string ICalUid { get => appointment.ICalUid; }
        internal override DateTime LastModifiedTime { get => appointment.LastModifiedTime; }
        internal override bool IsFromMe { get => appointment.IsFromMe; }

        /// <summary>
        /// Mileage and billing calls forward unchanged to the same-named methods called on the
        /// wrapped appointment.
        /// </summary>
        internal override string GetMileage() => appointment.GetMileage();
        internal override void SetMileage(string value) => appointment.SetMileage(value);
        internal override string GetBillingInformation() => appointment.GetBillingInformation();
        internal override void SetBillingInformation(string value) => appointment.SetBillingInformation(value);

        /// <summary>
        /// Category edits act on the appointment's Categories list in memory. Remove returns
        /// whether the value was present.
        /// </summary>
        internal override bool CategoriesContains(string value) => appointment.Categories.Contains(value);
        internal override bool CategoriesRemove(string value) => appointment.Categories.Remove(value);
        internal override void CategoriesAdd(string value) => appointment.Categories.Add(value);

    }
}
