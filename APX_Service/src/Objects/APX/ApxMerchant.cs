/*
 * Numbers the APX merchant fields from one upward, in declaration order.
 */
namespace APX_Service.Objects.APX
{
    public enum ApxMerchant
    {
        MerchantId = 1,
        MerchantTrustId,
        OperatingAccountNumber,
        TrustAccountNumber
    }
}
