/*
 * Records one payment's date, amount and status.
 */
namespace LantaDor.Models.RecurringPayments
{
    public class PaymentStatusDto
    {
        public string PaymentDate { get; set; }
        /// <summary>
        /// PaymentAmount is an int, so a fractional amount such as 12.50 cannot be stored here.
        /// </summary>
        public int PaymentAmount { get; set; }
        public PaymentStatus PaymentStatus { get; set; }
        /// <summary>
        /// Lets serializers and object initializers create an instance before setting its
        /// properties.
        /// </summary>
        public PaymentStatusDto() { }
        public PaymentStatusDto(string paymentDate, int paymentAmount, PaymentStatus paymentStatus)
        {
            PaymentDate = paymentDate;
            PaymentAmount = paymentAmount;
            PaymentStatus = paymentStatus;
        }
    }
}
