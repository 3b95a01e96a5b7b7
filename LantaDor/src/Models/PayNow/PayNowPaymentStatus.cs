/*
 * Status text constants. MaxPaymentAttempt and PaymentFailedAndActive hold phrases unlike their
 * names, so LocalStatus.MaxPaymentAttempt.ToString() gives "MaxPaymentAttempt", not this text.
 */
namespace LantaDor.Models.PayNow
{
    public static class PayNowPaymentStatus
    {
        public const string Active = "Active";
        public const string Deleted = "Deleted";
        public const string Expired = "Expired";
        public const string PaymentFailed = "PaymentFailed";
        public const string MaxPaymentAttempt = "Deleted as maximum payment attempts exceeded.";
        public const string PaymentFailedAndActive = "PaymentFailed and Active";
        public const string PaidSuccessfully = "PaidSuccessfully";
    }
}
