/*
 * Payment processing reply; Result binds to the JSON key "RequestResult".
 */
using Newtonsoft.Json;

namespace LantaDor.Models.Payment
{
    public class ProcessPaymentResponse
    {  
        public Transaction Transaction { get; set; }
        [JsonProperty("RequestResult")]
        public RequestCode Result { get; set; }
    }
}
