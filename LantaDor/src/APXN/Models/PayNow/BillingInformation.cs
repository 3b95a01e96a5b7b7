/*
 * Holds a payer's billing name, address, email and phone, serialized by Newtonsoft.Json under the
 * lowercase or camelCase keys given in each JsonProperty attribute.
 */
using Newtonsoft.Json;

namespace LantaDor.APXN.Models.PayNow
{
    /// <summary>
    /// Every property starts as an empty string, so a field the caller never sets is written as ""
    /// rather than null.
    /// </summary>
    public class BillingInformation
    {
        [JsonProperty("firstname")]
        public string FirstName { get; set; } = "";
        [JsonProperty("lastname")]
        public string LastName { get; set; } = "";
        [JsonProperty("address1")]
        public string Address1 { get; set; } = "";
        [JsonProperty("address2")]
        public string Address2 { get; set; } = "";
        [JsonProperty("address3")]
        public string Address3 { get; set; } = "";
        [JsonProperty("city")]
        public string City { get; set; } = "";
        [JsonProperty("country")]
        public string Country { get; set; } = "";
        [JsonProperty("email")]
        public string Email { get; set; } = "";
        [JsonProperty("state")]
        public string State { get; set; } = "";
        [JsonProperty("telephoneNumber")]
        public string TelephoneNumber { get; set; } = "";
        [JsonProperty("zipCode")]
        public string ZipCode { get; set; } = "";
    }
}
