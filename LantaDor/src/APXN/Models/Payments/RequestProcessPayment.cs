/*
 * The body of a process-payment call, filled only through its constructor, which copies each of
 * its eight arguments into the matching property.
 */
using LantaDor.Common;
using Newtonsoft.Json;

namespace LantaDor.APXN.Models.Payments
{
    public class RequestProcessPayment
    {
        [JsonProperty("amount")]
        public double Amount { get; set; }

        [JsonProperty("paymentMethodId")]
        public string PaymentMethodId { get; set; }

        [JsonProperty("externalId")]
        public string ExternalId { get; set; }

        /// <summary>
        /// The C# names differ from the wire names here: ClientId goes out as "customerId" and
        /// AccountToken as "token".
        /// </summary>
        [JsonProperty("customerId")]
        public string ClientId { get; set; }

        [JsonProperty("isTrustTransaction")]
        public bool IsTrustTransaction { get; set; }

        [JsonProperty("transferSurcharge")]
        public bool TransferSurcharge { get; set; }

        [JsonProperty("token")]
        public string AccountToken { get; set; }

        /// <summary>
        /// Matter is written under "entityInfo", the same key PayNow FirmInfo uses.
        /// </summary>
        [JsonProperty("entityInfo")]
        public Matter Matter { get; set; }

        /// <summary>
        /// There is no parameterless constructor, so code creating this type must supply every
        /// value at once.
        /// </summary>
        public RequestProcessPayment(double amount, string paymentMethodId, string externalId, string clientId, bool isTrustTransaction, bool transferSurcharge, string accountToken, Matter matter)
        {
            Amount = amount;
            PaymentMethodId = paymentMethodId;
            ExternalId = externalId;
            ClientId = clientId;
            IsTrustTransaction = isTrustTransaction;
            TransferSurcharge = transferSurcharge;
            AccountToken = accountToken;
            Matter = matter;
        }
    }
}
