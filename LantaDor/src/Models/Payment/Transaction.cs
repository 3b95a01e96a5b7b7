/*
 * Transaction outcome from a payment reply; Result binds to the JSON key "RequestCode".
 */
using Newtonsoft.Json;

namespace LantaDor.Models.Payment
{
    public class Transaction
    {
        [JsonProperty("RequestCode")]
        public RequestCode Result { get; set; }

        /// <summary>
        /// Ignore skips JSON nulls on deserialization, so string fields keep their "" default and
        /// numeric fields stay 0 instead of failing to convert null. On serialization, null strings
        /// are omitted.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string AVSCode { get; set; } = "";

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string AuthorizationCode { get; set; } = "";

        /// <summary>
        /// A double here, whereas RequestVoidPayment and RequestRefundPayment carry it as a string.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public double TransactionHistoryId { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public double GrossAmt { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public double NetAmt { get; set; }

        /// <summary>
        /// PerTransFee and GrossAmtLessNetAmt are whole numbers, unlike the double amounts and
        /// rate.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int PerTransFee { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public double Rate { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int GrossAmtLessNetAmt { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string CurrencyConversionRate { get; set; } = "";

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string CurrencyConvertedAmount { get; set; } = "";

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string CurrencyConvertedCurrencyCode { get; set; } = "";

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string TransactionId { get; set; } = "";

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string CVVResponseCode { get; set; } = "";
    }
}
