/*
 * Semi-monthly schedule request: one flag on top of the recurring fields, with all other arguments
 * passed through unchanged to RequestRecurringPaymentShedule.
 */
namespace LantaDor.Models.RecurringPayments
{
    public class RequestSemiMonthlyPaymentSchedule: RequestRecurringPaymentShedule
    {
        /// <summary>
        /// Mirrors PaymentScheduleDto.IsSemiMonthlyPayOnLastDayOfMonth, which renders true as "15th
        /// and Last" and false as "1st and 15th".
        /// </summary>
        public bool IsPayOnLastDayOfMonth { get; set; }

        public RequestSemiMonthlyPaymentSchedule(bool isPayOnLastDayOfMonth, string scheduleStartDate, string lastPaymentDate, int numberOfPayments, double totalAmount, string externalId, double paymentAmount, string paymentMethodId, string payerId, int merchantProfileId, int merchantId, string matterNames, string currencyCode, string invoiceId, string emailAddress, string firmName, string firmContactName, string applicationId)
            :base(scheduleStartDate, lastPaymentDate, numberOfPayments, totalAmount, externalId, paymentAmount, paymentMethodId, payerId, merchantProfileId, merchantId, matterNames, currencyCode, invoiceId, emailAddress, firmName, firmContactName, applicationId)
        {
            IsPayOnLastDayOfMonth = isPayOnLastDayOfMonth;
        }
    }
}
