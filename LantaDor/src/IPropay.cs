/*
 * COM contract for report and payment-method calls. Each member returns an int status, and DispIds
 * are fixed so late-bound callers resolve them.
 */
using System;
using System.Runtime.InteropServices;

namespace LantaDor
{
    [Guid("fce2205d-26ef-435b-a1ab-2b7aae345b98")]
    [ComVisible(true)]
    public interface IPropay
    {
        [DispId(1)]
        int CreateReport(string Token, string CustomerNumber,
                              string MerchantAccountId1, string AccountName1,
                              string MerchantAccountId2, string AccountName2,
                              string FirmName, string FirmAddress1, string FirmAddress2, string FirmCity,
                              string FirmState, string FirmZip, string ReportName, string StartDate,
                              string EndDate, int Sort, string ReportOutput, string APXURL);

        [DispId(2)]
        int CreateChargebackReport(string Token, string CustomerNumber,
                              string MerchantAccountId1, string AccountName1,
                              string MerchantAccountId2, string AccountName2,
                              string FirmName, string FirmAddress1, string FirmAddress2, string FirmCity,
                              string FirmState, string FirmZip, string ReportName,
                              string StartDate, string EndDate, int Sort, string ReportOutput, string APXURL,
                              string AffiliateID);

        /// <summary>
        /// The first six parameters are ref, so an implementation can send the token, payment
        /// method id, account number, expiry, account type and cardholder name back to the COM
        /// caller. errorId, error and the firm fields are passed by value only.
        /// </summary>
        [DispId(3)]
        int AddPaymentMethod(ref string Token, ref string PaymentMethodId, ref string AccountNumber,
                                ref string ExpirationDate, ref string AccountType, ref string CCName,
                                string errorId, string error, string FirmName, string FirmAddress1, string FirmAddress2, string City, string State,
                                string Zip, string Phone, string Email, string MatterName, string APXTest);
    }
}
