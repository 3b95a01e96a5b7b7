/*
 * Extends PaymentScheduleDto with a numeric status, its display name and an expiry date kept as
 * text.
 */
namespace LantaDor.Models.RecurringPayments
{
    public class GetPaymentScheduleDto : PaymentScheduleDto
    {
        public int Status { get; set; }
        public string StatusName { get; set; }
        public string ExpiryDate { get; set; }
    }
}
