/*
 * Extends the PayNow FirmInfo payload with two-factor data, billing information and email data.
 */
using Newtonsoft.Json;

namespace LantaDor.APXN.Models.PayNow
{
    public class CreatePayNowTokenRequest : FirmInfo
    {
        /// <summary>
        /// With no JsonProperty attribute, this is written under the default name taken from the
        /// property.
        /// </summary>
        public TwoFactorAuthData TwoFactorAuthData { get; set; }

        [JsonProperty("billingInformation")]
        public BillingInformation BillingInformation { get; set; }

        [JsonProperty("emailData")]
        public EmailData EmailData { get; set; }
    }
}
