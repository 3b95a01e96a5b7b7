/*
 * JSON model of one payment, bound by Newtonsoft property names that differ from some of the C#
 * names, such as "entityInfo" for Matter and "created" for CreatedDate. CreatedDate stays a
 * string, so deserialization does no date parsing.
 */
using LantaDor.Common;
using Newtonsoft.Json;

namespace LantaDor.APXN.Models.Common
{
    public class Payment
    {

        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("transactionId")]
        public string TransactionId { get; set; }

        [JsonProperty("confirmationNumber")]
        public string ConfirmationNumber { get; set; }

        [JsonProperty("amount")]
        public double Amount { get; set; }


        [JsonProperty("paymentMethodId")]
        public string PaymentMethodId { get; set; }

        [JsonProperty("propayId")]
        public string ProPayId { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }

      
        [JsonProperty("created")]
        public string CreatedDate { get; set; }

        [JsonProperty("isTrustTransaction")]
        public bool IsTrustTransaction { get; set; }

        [JsonProperty("isRecurringPayment")]
        public bool IsRecurringPayment { get; set; }
      

        [JsonProperty("entityInfo")]
        public Matter Matter { get; set; }

        /// <summary>
        /// With NullValueHandling.Ignore, Newtonsoft skips a JSON null here rather than failing to
        /// put it in a bool, so the value stays false. The two doubles below behave the same way
        /// and stay 0.
        /// </summary>
        [JsonProperty("transferSurcharge", NullValueHandling = NullValueHandling.Ignore)]
        public bool TransferSurcharge { get; set; }

        [JsonProperty("surchargeFee", NullValueHandling = NullValueHandling.Ignore)]
        public double SurchargeFee { get; set; }


        [JsonProperty("originalAmount", NullValueHandling = NullValueHandling.Ignore)]
        public double OriginalAmount { get; set; }


    }
}
