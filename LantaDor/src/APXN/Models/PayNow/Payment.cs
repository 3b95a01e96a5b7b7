/*
 * Extends Common.Payment with origin, invoice number and PayNow token id for PayNow payments.
 */
using LantaDor.APXN.Models.Common;
using Newtonsoft.Json;

namespace LantaDor.APXN.Models.PayNow
{
    public class Payment : Common.Payment
    {
        [JsonProperty("origin")]
        public string Origin { get; set; }

        /// <summary>
        /// InvoiceNumber is read and written under the JSON key "invoiceId".
        /// </summary>
        [JsonProperty("invoiceId")]
        public string InvoiceNumber { get; set; }

        [JsonProperty("payNowTokenId")]
        public string PayNowTokenId { get; set; }
    }
}
