/*
 * PayNow COM interface that mixes network calls with two local string builders. Most members take
 * apxUrl and a token, return a bool and pass text back through responseOut. GetPayNowBody and
 * GetEmailBody take neither and return a string directly. SetPaymentSyncedFlag has the same
 * signature as its namesakes in IPayments and IRecurringPayments.
 */
using System;
using System.Runtime.InteropServices;

namespace LantaDor.APXN
{
    [ComVisible(true)]
    [Guid("489d158b-9a27-4d1b-a33c-6b2e5b1d3468"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IPayNow
    {
        [DispId(1)]
        bool CreatePayNowToken(string apxUrl, string token, string clientNumber, string matterNumber, string matterName, string firmInfo, string tfaInfo, string billingInfo, string emailInfo, ref string responseOut);
        [DispId(2)]
        bool GetPayNowStatus(string apxUrl, string token, string payNowTokenId, ref string responseOut);
        [DispId(3)]
        bool GetSuccessfulPayments(string apxUrl, string token, string merchantId, ref string responseOut);
        [DispId(4)]
        bool GetRequestOfPayment(string apxUrl, string token, string payNowTokenId, ref string responseOut);
        [DispId(5)]
        bool DeletePayNowToken(string apxUrl, string token, string payNowTokenId, ref string responseOut);
        /// <summary>
        /// Takes the same seven content arguments, in the same order, as CreatePayNowToken.
        /// </summary>
        [DispId(6)]
        string GetPayNowBody(string clientNumber, string matterNumber, string matterName, string firmInfo, string tfaInfo, string billingInfo, string emailInfo);
        [DispId(7)]
        string GetEmailBody(string filePath, string[] fields, string[] values);
        [DispId(8)]
        bool SetPaymentSyncedFlag(string apxUrl, string token, string merchantId, string transactionId, ref string responseOut);
    }
}
