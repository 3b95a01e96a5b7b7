/*
 * One-off payment request. It extends RequestPaymentSchedule directly, so it carries a single
 * PaymentDate instead of start date, last date, count and total.
 */
namespace LantaDor.Models.RecurringPayments
{
    public class RequestSinglePaymentSchedule: RequestPaymentSchedule
    {
        public string PaymentDate { get; set; }

        public RequestSinglePaymentSchedule(string paymentDate, string externalId, double paymentAmount, string paymentMethodId, string payerId, int merchantProfileId, int merchantId, string matterNames, string currencyCode, string invoiceId, string emailAddress, string firmName, string firmContactName, string applicationId)
            :base(externalId, paymentAmount, paymentMethodId, payerId, merchantProfileId, merchantId, matterNames, currencyCode, invoiceId, emailAddress, firmName, firmContactName, applicationId)
        {
            // Kept as a string. PaymentScheduleDto labels single schedules by the weekday of their
            // start date.
            PaymentDate = paymentDate;
        }
    }
}
