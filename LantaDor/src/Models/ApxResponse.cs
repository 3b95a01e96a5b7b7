/*
 * Holds one parsed service response: top-level message, return code, version, timestamp and HTTP
 * status, plus a list of item records, each with a token id, status, receipt text and history id.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace LantaDor.Models
{
    public class ApxResponse
    {
        public string Message { get; set; }
        public string DisplayMessage { get; set; }
        public string ReturnCode { get; set; }
        public string Etag { get; set; }
        public string Version { get; set; }
        public string ResponseDateTimeTicks { get; set; }
        public int HttpStatus { get; set; }

        /// <summary>
        /// Starts as an empty list, so a response with no Item key can still be enumerated without
        /// a null check. An explicit null in the JSON replaces the list with null.
        /// </summary>
        [JsonProperty("Item")]
        public List<Item> Item { get; set; } = new List<Item>();
    }
    public class Item
    {
        public string PayNowTokenId { get; set; }
        public string Status { get; set; }
        public string ReceiptEmailJson { get; set; }
        public string TransactionHistoryId { get; set; }

    }
}
