/*
 * Values run 1 to 6, while LocalStatus gives PaidSuccessfully the value 7.
 */
namespace LantaDor.Models.PayNow
{
    public enum PayNowStatus
    {
        Created = 1,
        Deleted,
        Expired,
        PaymentFailed,
        MaxPaymentAttempt,
        PaidSuccessfully
    }
}
