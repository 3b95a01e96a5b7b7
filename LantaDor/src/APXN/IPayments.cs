/*
 * Payments COM interface covering payment methods, transactions, surcharges, payer mappings and
 * sync flags, reachable by vtable or by DispIds 1 to 16. Every call takes apxUrl and a token
 * first. All but PennyTestWasProcessed pass their text result back through responseOut. Amounts
 * are doubles in this interface.
 */
using System;
using System.Runtime.InteropServices;

namespace LantaDor.APXN
{
    [ComVisible(true)]
    [Guid("40681926-3b99-4648-93ee-e1296c8e8219"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IPayments
    {
        [DispId(1)]
        bool GetPaymentMethodUrl(string apxUrl, string token, string merchantId, string payerId, string applicationId, ref string responseOut);
        [DispId(2)]
        bool GetPaymentMethod(string apxUrl, string token, string paymentMethodId, ref string responseOut);
        [DispId(3)]
        bool GetPaymentTransactionStatus(string apxUrl, string token, string transactionId, ref string responseOut);
        /// <summary>
        /// IsTrustTransaction and transferSurcharge are the two flags CalculateSurchargeAmount also
        /// takes, but there they come in the opposite order. Both are bools, so swapping them still
        /// compiles.
        /// </summary>
        [DispId(4)]
        bool ProcessPayment(string apxUrl, string token, string clientId, double amount, string paymentMethodId, string externalId, string clientNumber, string matterNumber, string matterName, bool IsTrustTransaction, string accountToken, bool transferSurcharge, ref string responseOut);
        [DispId(5)]
        bool VoidPayment(string apxUrl, string token, string transactionId, ref string responseOut);
        [DispId(6)]
        bool RefundPayment(string apxUrl, string token, string transactionId, ref string responseOut);
        [DispId(7)]
        bool UpdateBankAccount(string apxUrl, string token, string paymentMethodId, string payerId, string bankAccountInfo, ref string responseOut);
        [DispId(8)]
        bool DeletePaymentMethod(string apxUrl, string token, string paymentMethodId, ref string responseOut);
        [DispId(9)]
        bool GetUnsyncedPayments(string apxUrl, string token, string merchantId, ref string responseOut);
        /// <summary>
        /// Same signature as SetPaymentSyncedFlag in IPayNow and in the APXN IRecurringPayments.
        /// </summary>
        [DispId(10)]
        bool SetPaymentSyncedFlag(string apxUrl, string token, string merchantId, string transactionId, ref string responseOut);
        /// <summary>
        /// clientNumbers and payerIds arrive as two separate arrays, together with an isLastRecord
        /// flag and a customerId.
        /// </summary>
        [DispId(11)]
        bool SavePayerMappings(string apxUrl, string token, string[] clientNumbers, string[] payerIds, bool isLastRecord, string customerId, ref string responseOut);
        /// <summary>
        /// The only member here without responseOut, so its bool is the whole result.
        /// </summary>
        [DispId(12)]
        bool PennyTestWasProcessed(string apxUrl, string token, string merchantId);
        [DispId(13)]
        bool GetPennyTestUrl(string apxUrl, string token, string merchantId, ref string responseOut);
        [DispId(14)]
        bool ClientHasPaymentMethods(string apxUrl, string token, string merchantId, string payerId, ref string responseOut);
        [DispId(15)]
        bool GetExistingPaymentMethods(string apxUrl, string token, string merchantId, string payerId, ref string responseOut);
        /// <summary>
        /// The flag order here is transferSurcharge then IsTrustTransaction, the reverse of
        /// ProcessPayment.
        /// </summary>
        [DispId(16)]
        bool CalculateSurchargeAmount(string apxUrl, string token, string merchantId, string paymentMethodId, double amount, bool transferSurcharge, bool IsTrustTransaction, ref string responseOut);
    }
}
