/*
 * Describes a PayNow request for one firm: merchant, invoice, payer, amount, trust and surcharge
 * flags, token, application, customer and matter, each mapped to a camelCase JSON key.
 */
using LantaDor.Common;
using Newtonsoft.Json;

namespace LantaDor.APXN.Models.PayNow
{
    public class FirmInfo
    {
        [JsonProperty("merchantId")]
        public string MerchantId { get; set; }
        [JsonProperty("invoiceId")]
        public string InvoiceId { get; set; }
        [JsonProperty("notificationURL")]
        public string NotificationURL { get; set; }
        [JsonProperty("payerId")]
        public string PayerId { get; set; }
        [JsonProperty("adminEmail")]
        public string AdminEmail { get; set; }
        [JsonProperty("headerTitle")]
        public string HeaderTitle { get; set; }
        /// <summary>
        /// Amount is a double, so it is written as a JSON number with no fixed decimal places.
        /// </summary>
        [JsonProperty("amount")]
        public double Amount { get; set; }
        [JsonProperty("isTrustTransaction")]
        public bool IsTrustTransaction { get; set; }
        [JsonProperty("transferSurcharge")]
        public bool TransferSurcharge { get; set; }
        [JsonProperty("token")]
        public string Token { get; set; }
        [JsonProperty("hasDocumentStorageURL")]
        public bool HasDocumentStorageURL { get; set; }
        [JsonProperty("firmLogoUrl")]
        public string FirmLogoUrl { get; set; }
        [JsonProperty("applicationId")]
        public string ApplicationId { get; set; }
        [JsonProperty("customerId")]
        public string CustomerId { get; set; }
        /// <summary>
        /// ExpiryDate is a plain string, passed through with no date parsing or format check.
        /// </summary>
        [JsonProperty("expiryDate")]
        public string ExpiryDate { get; set; }
        [JsonProperty("externalId")]
        public string ExternalId { get; set; }
        [JsonProperty("accountType")]
        public string AccountType { get; set; }
        /// <summary>
        /// The Matter from LantaDor.Common goes out under the key "entityInfo", the same key
        /// RequestProcessPayment uses.
        /// </summary>
        [JsonProperty("entityInfo")]
        public Matter Matter { get; set; }

        /// <summary>
        /// CurrencyCode is "USD" unless a caller overrides it, so only other currencies need an
        /// explicit value.
        /// </summary>
        [JsonProperty("currencyCode")]
        public string CurrencyCode { get; set; } = "USD";
    }
}
