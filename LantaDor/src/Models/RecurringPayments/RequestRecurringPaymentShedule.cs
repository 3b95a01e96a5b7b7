/*
 * Shared base for weekly, semi-monthly and quarterly schedule requests. It stores the start date,
 * last payment date, payment count and total, and hands the remaining thirteen arguments to
 * RequestPaymentSchedule.
 */
namespace LantaDor.Models.RecurringPayments
{
    public class RequestRecurringPaymentShedule: RequestPaymentSchedule
    {
        /// <summary>
        /// Dates stay strings and are stored as given with no parsing. TotalAmount is a double,
        /// unlike the int amounts in PaymentScheduleDto.
        /// </summary>
        public string ScheduleStartDate { get; set; }
        public string LastPaymentDate { get; set; }
        public int NumberOfPayments { get; set; }
        public double TotalAmount { get; set; }

        public RequestRecurringPaymentShedule(string scheduleStartDate, string lastPaymentDate, int numberOfPayments, double totalAmount, string externalId, double paymentAmount, string paymentMethodId, string payerId, int merchantProfileId, int merchantId, string matterNames, string currencyCode, string invoiceId, string emailAddress, string firmName, string firmContactName, string applicationId)
            :base (externalId, paymentAmount, paymentMethodId, payerId, merchantProfileId, merchantId, matterNames, currencyCode, invoiceId, emailAddress, firmName, firmContactName, applicationId)
        {
            ScheduleStartDate = scheduleStartDate;
            LastPaymentDate = lastPaymentDate;
            NumberOfPayments = numberOfPayments;
            TotalAmount = totalAmount;
        }
    }
}
