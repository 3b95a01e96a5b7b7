/*
 * Payment COM interface whose amounts and merchantId are ints, unlike the double amounts in
 * LantaDor.APXN.IPayments. VoidPayment carries no amount while RefundPayment does. Both identify
 * the transaction by transactionHistoryId, as GetTransactionStatus does.
 */
using System;
using System.Runtime.InteropServices;

namespace LantaDor
{
    [ComVisible(true)]
    [Guid("4c85fd84-7efb-4abf-ad83-2d6f899d7e3c"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IPayment
    {
        /// <summary>
        /// In this interface merchantId is an int but merchantProfileId is a string.
        /// </summary>
        [DispId(1)]
        bool ProcessPayment(string apxUrl, string token, string payerId, string paymentMethodId, string merchantProfileId, int merchantId, int amount, string applicationId, ref string responseOut);
        [DispId(2)]
        bool VoidPayment(string apxUrl, string token, string transactionHistoryId, string payerId, string paymentMethodId, string merchantProfileId, string applicationId, ref string responseOut);
        [DispId(3)]
        bool RefundPayment(string apxUrl, string token, string transactionHistoryId, string payerId, string paymentMethodId, string merchantProfileId, int amount, string applicationId, ref string responseOut);
        [DispId(4)]
        bool GetTransactionStatus(string apxUrl, string token, string transactionHistoryId, ref string responseOut);
    }
}
