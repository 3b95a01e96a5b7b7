/*
 * Defines two report request shapes with the same public fields. ReportParameters is filled field
 * by field and holds its merchant accounts in an array. RequestReport sets everything from one
 * constructor and holds the accounts in a List.
 */
namespace LantaDor.Models.Reporting
{
    public class ReportParameters
    {

        public string CustomerNumber;
        public MerchantAccount[] MerchantAccounts;
        public string FirmName;
        public string FirmAddressStreet1;
        public string FirmAddressStreet2;
        public string FirmAddressCity;
        public string FirmAddressState;
        public string FirmAddressZip;
        public string ReportName;
        public string StartDate;
        public string EndDate;
        public int Sort;
        public string AffiliateID;

    }

    public class RequestReport
    { 
        public string CustomerNumber;
        public System.Collections.Generic.List<MerchantAccount> MerchantAccounts;
        public string FirmName;
        public string FirmAddressStreet1;
        public string FirmAddressStreet2;
        public string FirmAddressCity;
        public string FirmAddressState;
        public string FirmAddressZip;
        public string ReportName;
        public string StartDate;
        public string EndDate;
        public int Sort;
        public string AffiliateID;

        /// <summary>
        /// Parameter order differs from field order: affiliateId comes first and customerId fills
        /// CustomerNumber. Callers passing arguments by position must follow this signature, not
        /// the field list.
        /// </summary>
        public RequestReport(string affiliateId, string customerId, string firmName, string merchantAccountId1, string accountName1, string merchantAccountId2, string accountName2, string firmAddress1, string firmAddress2, string firmCity, string firmState, string firmZip, string reportName, string startDate, string endDate, int sort)
        {
            this.CustomerNumber = customerId;
            this.FirmName = firmName;
            this.FirmAddressStreet1 = firmAddress1;
            this.FirmAddressStreet2 = firmAddress2;
            this.FirmAddressCity = firmCity;
            this.FirmAddressState = firmState;
            this.FirmAddressZip = firmZip;
            this.ReportName = reportName;
            this.StartDate = startDate;
            this.EndDate = endDate;
            this.Sort = sort;
            this.AffiliateID = affiliateId;
            // Always builds exactly two entries, the first from merchantAccountId1 and
            // accountName1 and the second from merchantAccountId2 and accountName2. With only one
            // real account, the second entry is still added, holding whatever values were passed,
            // including nulls.
            this.MerchantAccounts = new System.Collections.Generic.List<MerchantAccount>() {
                new MerchantAccount() { MerchantId = merchantAccountId1, AccountName = accountName1 }
                , new MerchantAccount() { MerchantId = merchantAccountId2, AccountName = accountName2 }
            };
        }

    }
}
