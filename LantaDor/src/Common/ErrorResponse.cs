/*
 * Error payload shape. "status" and "error" from incoming JSON fill StatusCode and Message through
 * write-only setters, so serializing emits only HttpStatus, Message and DisplayMessage.
 */
using Newtonsoft.Json;

namespace LantaDor.Common
{
    public class ErrorResponse 
    {
        [JsonProperty("HttpStatus")]
        public int StatusCode { get; set; }
        [JsonProperty("status")]
        private int Status { set => StatusCode = value; }
        public string Message { get; set; }
        [JsonProperty("error")]
        private string Error { set => Message = value; }
        public string DisplayMessage { get; set; } = "";

    }


}
