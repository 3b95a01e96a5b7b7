/*
 * Full PayNow payment request: the same eighteen fields as FirmInfo, in the same order, plus
 * two-factor data, country, billing and email sections.
 */
using System;

namespace LantaDor.Models.PayNow
{
    public class CreatePaymentRequest
    {
        public string PaymentMethodId { get; set; }
        /// <summary>
        /// Spelled PayerID here, so it serializes under that key, while FirmInfo uses PayerId.
        /// Newtonsoft matches either spelling on deserialization because it ignores case.
        /// </summary>
        public string PayerID { get; set; }
        public string MerchantId { get; set; }
        public string MerchantProfileId { get; set; }
        public string InvoiceId { get; set; }
        public string NotificationURL { get; set; }
        public string AdminEmail { get; set; }
        public string HeaderTitle { get; set; }
        public int Amount { get; set; }
        public bool HasDocumentStorageURL { get; set; }
        public string CurrencyCode { get; set; }
        public string FirmLogoUrl { get; set; }
        public string ApplicationId { get; set; }
        public string CustomerId { get; set; }
        /// <summary>
        /// Kept as a string, so no date format is enforced here.
        /// </summary>
        public string ExpiryDate { get; set; }
        public string ExternalId { get; set; }
        public bool IsRetainerPayment { get; set; }
        public string AccountType { get; set; }
        public TwoFactorAuthData TwoFactorAuthData { get; set; }
        public string CountryCode { get; set; }
        public BillingInformation BillingInformation { get; set; }
        public EmailData EmailData { get; set; }
    }
}
