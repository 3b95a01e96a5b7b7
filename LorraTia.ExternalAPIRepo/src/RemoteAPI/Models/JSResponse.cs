/*
 * Generic envelope that API responses are deserialized into: the payload in model, a success flag,
 * error lists keyed by field, and paging data.
 */
namespace LorraTia.ExternalAPIRepo.RemoteAPI.Models
{
    using System.Collections.Generic;

    public class JSResponse<T>
    {
        public T model { get; set; }
        public bool success { get; set; }
        public Dictionary<string, List<string>> error { get; set; }
        public Paging paging { get; set; }

        /// <summary>
        /// When the JSON omits these fields, the defaults set here remain: success is false and
        /// error is an empty dictionary.
        /// </summary>
        public JSResponse()
        {
            error = new Dictionary<string, List<string>>();
            success = false;
        }
    }
}
