/*
 * Pairs a merchant id with an account name as public fields.
 */
namespace LantaDor.Models.Reporting
{
    public class MerchantAccount
    {
        public string MerchantId;
        public string AccountName;
    }
}
