/*
 * Firm and payment details for PayNow. These are field for field the leading part of
 * CreatePaymentRequest, so values can be copied across one by one.
 */
using System;

namespace LantaDor.Models.PayNow
{
    public class FirmInfo
    {
        public string PaymentMethodId { get; set; }
        /// <summary>
        /// The casing differs from CreatePaymentRequest.PayerID, which matters only when
        /// serializing.
        /// </summary>
        public string PayerId { get; set; }
        public string MerchantId { get; set; }
        public string MerchantProfileId { get; set; }
        public string InvoiceId { get; set; }
        public string NotificationURL { get; set; }
        public string AdminEmail { get; set; }
        public string HeaderTitle { get; set; }
        /// <summary>
        /// A whole number, matching CreatePaymentRequest.Amount.
        /// </summary>
        public int Amount { get; set; }
        public bool HasDocumentStorageURL { get; set; }
        public string CurrencyCode { get; set; }
        public string FirmLogoUrl { get; set; }
        public string ApplicationId { get; set; }
        public string CustomerId { get; set; }
        public string ExpiryDate { get; set; }
        public string ExternalId { get; set; }
        public bool IsRetainerPayment { get; set; }
        public string AccountType { get; set; }
    }
}
