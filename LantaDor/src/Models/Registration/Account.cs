/*
 * Describes one merchant account: approval state, tax identifiers, profile and account numbers,
 * and separate funding and fee bank accounts with their types and routing numbers.
 */
namespace LantaDor.Models.Registration
{
    public class Account
    {
        public string AccountId { get; set; }
        public bool Approved { get; set; }
        public string EIN { get; set; }
        public string SSN { get; set; }
        public bool AgreeToTerms { get; set; }
        public string AccountIsReady { get; set; }
        public bool IsSoleProprietor { get; set; }
        /// <summary>
        /// MerchantProfileId is a string here, while RequestPaymentSchedule holds it as an int.
        /// Moving a value between them needs a conversion, which fails on non-numeric text.
        /// </summary>
        public string MerchantProfileId { get; set; }
        public string MerchantAccountNumber { get; set; }
        public string FundingBankName { get; set; }
        public int FundingAccountType { get; set; }
        public string FundingAccountNumber { get; set; }
        public string FundingRoutingNumber { get; set; }
        public string FundingAccountAbbr { get; set; }
        public string FeeBankName { get; set; }
        public int FeeAccountType { get; set; }
        public string FeeAccountNumber { get; set; }
        public string FeeAccountAbbr { get; set; }
        public string FeeRoutingNumber { get; set; }
        public string AgreementUrl { get; set; }
        public string BankingAccountTypeIdentifier { get; set; }
        public string TierName { get; set; }
        public int Status { get; set; }
    }
}
