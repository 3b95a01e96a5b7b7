/*
 * Payment-request COM interface with country-aware bodies. The network calls take apxUrl and a
 * token and pass text back through responseOut. GetPaymentRequestBody takes the same five content
 * arguments as AddPaymentRequest and returns a string directly. GetSuccessfulPayments takes a
 * start and end date string rather than a merchant id.
 */
using System;
using System.Runtime.InteropServices;

namespace LantaDor
{
    [ComVisible(true)]
    [Guid("22a293d0-b164-42db-b9ef-e0d5407b82e6"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IPayNowNew
    {
        [DispId(1)]
        bool AddPaymentRequest(string apxUrl, string token, string firmInfo, string tfaInfo, string billingInfo, string emailInfo, string countryCode, ref string responseOut);
        [DispId(2)]
        bool DeletePaymentRequest(string apxUrl, string token, string payNowTokenID, ref string responseOut);
        [DispId(3)]
        bool GetPaymentRequestStatus(string apxUrl, string token, string payNowTokenID, ref string responseOut);
        [DispId(4)]
        bool GetPaymentStatus(string apxUrl, string token, string payNowTokenID, ref string responseOut);
        [DispId(5)]
        bool GetSuccessfulPayments(string apxUrl, string token, string startDate, string endDate, ref string responseOut);
        [DispId(6)]
        string GetPaymentRequestBody(string firmInfo, string tfaInfo, string billingInfo, string emailInfo, string countryCode);
    }
}
