/*
 * Adds a day of the month to the recurring schedule request. Its constructor forwards every other
 * argument, in the same order, to the RequestRecurringPaymentShedule base.
 */
namespace LantaDor.Models.RecurringPayments
{
    public class RequestMontlyPaymentSchedule : RequestRecurringPaymentShedule
    {
        public int DayOfMonth { get; set; }

        public RequestMontlyPaymentSchedule(int dayOfMonth, string scheduleStartDate, string lastPaymentDate, int numberOfPayments, double totalAmount, string externalId, double paymentAmount, string paymentMethodId, string payerId, int merchantProfileId, int merchantId, string matterNames, string currencyCode, string invoiceId, string emailAddress, string firmName, string firmContactName, string applicationId)
            : base(scheduleStartDate, lastPaymentDate, numberOfPayments, totalAmount, externalId, paymentAmount, paymentMethodId, payerId, merchantProfileId, merchantId, matterNames, currencyCode, invoiceId, emailAddress, firmName, firmContactName, applicationId)
        {
            // Set after the base constructor has run. There is no range check, so values outside
            // 1–31 pass through unchanged.
            this.DayOfMonth = dayOfMonth;

        }
    }
}
