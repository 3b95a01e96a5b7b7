/*
 * Payload that asks for a payment schedule creation URL, naming the merchant, firm, entity, payer
 * and user; RecurringPayments.GetRequestPaymentScheduleUrlBody fills it and wraps it in an "item"
 * object.
 */
using Newtonsoft.Json;

namespace LantaDor.APXN.Models.RecurringPayments
{
    public class RequestPaymentScheduleUrl
    {
        [JsonProperty("applicationId")]
        public string ApplicationId { get; set; }

        [JsonProperty("merchantId")]
        public string MerchantId { get; set; }

        [JsonProperty("firmName")]
        public string FirmName { get; set; }

        [JsonProperty("entityId")]
        public string EntityId { get; set; }

        [JsonProperty("entityName")]
        public string EntityName { get; set; }

        [JsonProperty("payerId")]
        public string PayerId { get; set; }

        [JsonProperty("userId")]
        public string UserId { get; set; }

        [JsonProperty("userName")]
        public string UserName { get; set; }

        [JsonProperty("userEmail")]
        public string UserEmail { get; set; }

        /// <summary>
        /// GetRequestPaymentScheduleUrlBody never sets this, so requests built there always send
        /// false.
        /// </summary>
        [JsonProperty("isDepositToTrustAccount")]
        public bool IsDepositToTrustAccount { get; set; } = false;

        /// <summary>
        /// A bool is never null, so the Ignore setting never drops this key: transferSurcharge is
        /// written every time, as true or false.
        /// </summary>
        [JsonProperty("transferSurcharge", NullValueHandling = NullValueHandling.Ignore)]
        public bool TransferSurcharge { get; set; }

        /// <summary>
        /// Left unset by GetRequestPaymentScheduleUrlBody, so requests built there send "".
        /// </summary>
        [JsonProperty("paymentNotificationUrl")]
        public string PaymentNotificationUrl { get; set; } = "";
    }
}
