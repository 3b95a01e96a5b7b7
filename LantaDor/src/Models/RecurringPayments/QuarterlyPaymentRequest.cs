/*
 * Quarterly schedule request. It adds the day of month and the month to the recurring fields, and
 * forwards every other argument unchanged and in order through RequestRecurringPaymentShedule to
 * RequestPaymentSchedule.
 */
namespace LantaDor.Models.RecurringPayments
{
    public class QuarterlyPaymentRequest: RequestRecurringPaymentShedule
    {
        /// <summary>
        /// Stored as given. PaymentScheduleDto maps its own DayOfMonth through the DayOfMonth enum
        /// for quarterly labels.
        /// </summary>
        public int DayOfMonth { get; set; }
        public int Month { get; set; }

        public QuarterlyPaymentRequest(int dayOfMonth, int month, string scheduleStartDate, string lastPaymentDate, int numberOfPayments, double totalAmount, string externalId, double paymentAmount, string paymentMethodId, string payerId, int merchantProfileId, int merchantId, string matterNames, string currencyCode, string invoiceId, string emailAddress, string firmName, string firmContactName, string applicationId)
            :base(scheduleStartDate, lastPaymentDate, numberOfPayments, totalAmount, externalId, paymentAmount, paymentMethodId, payerId, merchantProfileId, merchantId, matterNames, currencyCode, invoiceId, emailAddress, firmName, firmContactName, applicationId)
        {
            DayOfMonth = dayOfMonth;
            Month = month;
        }
    }
}
