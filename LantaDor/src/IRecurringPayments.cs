/*
 * Recurring-schedule COM interface. Six calls create schedules of different frequencies; the rest
 * update, suspend, resume, delete or query them by scheduleId, externalId or merchantProfileId.
 * Every call takes aPXURL and a token and passes text back through response. The create calls
 * share one tail of arguments, from paymentMethodId through currencyCode, so only the
 * frequency-specific parameters before it differ. Amounts and counts are ints, while dates are
 * strings whose format the interface does not fix.
 */
using System;
using System.Runtime.InteropServices;

namespace LantaDor
{
    [ComVisible(true)]
    [Guid("18792a2b-6950-4196-aa2e-acf7cfab74fd"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IRecurringPayments
    {
        /// <summary>
        /// A single payment needs only paymentDate and paymentAmount before the shared tail, with
        /// no count or total.
        /// </summary>
        [DispId(1)]
        bool CreateSinglePayment(string aPXURL, string token, string externalId, string paymentDate, int paymentAmount, string paymentMethodId, string payerId,
            int merchantProfileId, int merchantId, string matterNames, string invoiceId, string emailAddress, string firmName, string firmContactName, string applicationId, string currencyCode, ref string response);

        /// <summary>
        /// Weekly and BiWeekly have identical signatures, so the method called, not any argument,
        /// picks the interval. dayOfWeek is a plain int.
        /// </summary>
        [DispId(2)]
        bool CreateWeeklyPayments(string aPXURL, string token, string externalId, string scheduleStartDate, string lastPaymentDate, int numberOfPayments, int totalAmount, int paymentAmount,
            int dayOfWeek, string paymentMethodId, string payerId, int merchantProfileId, int merchantId, string matterNames, string invoiceId, string emailAddress, string firmName, string firmContactName, string applicationId, string currencyCode, ref string response);

        [DispId(3)]
        bool CreateBiWeeklyPayments(string aPXURL, string token, string externalId, string scheduleStartDate, string lastPaymentDate, int numberOfPayments, int totalAmount, int paymentAmount,
            int dayOfWeek, string paymentMethodId, string payerId, int merchantProfileId, int merchantId, string matterNames, string invoiceId, string emailAddress, string firmName, string firmContactName, string applicationId, string currencyCode, ref string response);

        /// <summary>
        /// Differs from the weekly calls only in taking dayOfMonth where they take dayOfWeek. Both
        /// are plain ints that the signature does not restrict to a range.
        /// </summary>
        [DispId(4)]
        bool CreateMonthlyPayments(string aPXURL, string token, string externalId, string scheduleStartDate, string lastPaymentDate, int numberOfPayments, int totalAmount, int paymentAmount,
            int dayOfMonth, string paymentMethodId, string payerId, int merchantProfileId, int merchantId, string matterNames, string invoiceId, string emailAddress, string firmName, string firmContactName, string applicationId, string currencyCode, ref string response);

        /// <summary>
        /// Takes the isPayOnLastDayOfMonth flag in place of a day number.
        /// </summary>
        [DispId(5)]
        bool CreateSemiMonthlyPayments(string aPXURL, string token, string externalId, string scheduleStartDate, string lastPaymentDate, int numberOfPayments, int totalAmount, int paymentAmount,
            bool isPayOnLastDayOfMonth, string paymentMethodId, string payerId, int merchantProfileId, int merchantId, string matterNames, string invoiceId, string emailAddress, string firmName, string firmContactName, string applicationId, string currencyCode, ref string response);

        /// <summary>
        /// The only create call with both dayOfMonth and month. month is an int, so a Month value
        /// must be cast; for example, (int)Month.March is 3.
        /// </summary>
        [DispId(6)]
        bool CreateQuarterlyPayments(string aPXURL, string token, string externalId, string scheduleStartDate, string lastPaymentDate, int numberOfPayments, int totalAmount, int paymentAmount,
            int dayOfMonth, int month, string paymentMethodId, string payerId, int merchantProfileId, int merchantId, string matterNames, string invoiceId, string emailAddress, string firmName, string firmContactName, string applicationId, string currencyCode, ref string response);

        [DispId(7)]
        bool DeletePaymentSchedule(string aPXURL, string token, string scheduleId, ref string response);

        /// <summary>
        /// Replaces the payment method, payer and email for an existing scheduleId. Amounts and
        /// dates are not among its arguments.
        /// </summary>
        [DispId(8)]
        bool UpdatePaymentSchedule(string aPXURL, string token, string scheduleId, string paymentMethodId, string payerId, string emailAddress, string applicationId, ref string response);

        /// <summary>
        /// Suspend and resume both take a date string, while CancelScheduleSuspension takes only
        /// scheduleId.
        /// </summary>
        [DispId(9)]
        bool SuspendPaymentSchedule(string aPXURL, string token, string scheduleId, string date, ref string response);

        [DispId(10)]
        bool CancelScheduleSuspension(string aPXURL, string token, string scheduleId, ref string response);

        [DispId(11)]
        bool ResumeSchedule(string aPXURL, string token, string scheduleId, string date, ref string response);

        [DispId(12)]
        bool GetScheduleStatus(string aPXURL, string token, string scheduleId, ref string response);

        [DispId(13)]
        bool GetScheduleSuccessfulPayments(string aPXURL, string token, string scheduleId, ref string response);

        /// <summary>
        /// The failing, failed and pending lookups need merchantProfileId as well as scheduleId,
        /// while the successful-payments lookup needs scheduleId alone. These four names match the
        /// PaymentStatus members.
        /// </summary>
        [DispId(14)]
        bool GetScheduleFailingPayments(string aPXURL, string token, int merchantProfileId, string scheduleId, ref string response);

        [DispId(15)]
        bool GetScheduleFailedPayments(string aPXURL, string token, int merchantProfileId, string scheduleId, ref string response);

        [DispId(16)]
        bool GetSchedulePendingPayments(string aPXURL, string token, int merchantProfileId, string scheduleId, ref string response);

        [DispId(17)]
        bool GetSchedules(string aPXURL, string token, int merchantProfileId, ref string response);

        [DispId(18)]
        bool GetSuspendedSchedules(string aPXURL, string token, int merchantProfileId, ref string response);

        /// <summary>
        /// Looks up a schedule by the externalId that every create call takes right after the
        /// token.
        /// </summary>
        [DispId(19)]
        bool GetScheduleByExternalId(string aPXURL, string token, string externalId, ref string response);
    }
}
