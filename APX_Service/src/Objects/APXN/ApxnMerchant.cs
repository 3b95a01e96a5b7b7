/*
 * Numbers the APXN merchant fields from one, pairing each account's id with its token.
 */
namespace APX_Service.Objects.APXN
{
    public enum ApxnMerchant
    {
        MerchantId = 1,
        OperatingAccountId,
        OperatingAccountToken,
        TrustAccountId,
        TrustAccountToken
    }
}
