/*
 * Reply pairing a PaymentScheduleDto with a RequestCode result.
 */
namespace LantaDor.Models.RecurringPayments
{
    public class SuccessResponse
    {
        public PaymentScheduleDto PaymentSchedule { get; set; }
        public RequestCode RequestResult { get; set; }
    }
}
