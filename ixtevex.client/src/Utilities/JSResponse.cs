/*
 * Wraps API results in a JSON-friendly envelope that holds a model, a success flag, error messages
 * grouped under headings, and a paging string. The parameterless constructor marks a response as
 * failed and gives it an empty error map, so callers can add to it at once. The model constructor
 * marks it successful. ProcessException turns an exception into a serialised failure envelope and
 * logs it.
 */
using LorraTia.Common;
using LorraTia.Common.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Web;

namespace ixtevex.client.Utilities
{
    public class JSResponse<T>
    {
        public JSResponse()
        {
            // The error map is created here so that Add calls, such as the one in
            // ProcessException, never hit a null dictionary.
            error = new Dictionary<string, List<string>>();
            success = false;
        }

        /// <summary>A successful response carrying the model.</summary>
        public JSResponse(T model) : this()
        {
            this.model = model;
            success = true;
        }

        public T model { get; set; }

        public bool success { get; set; }
        public Dictionary<string, List<string>> error { get; set; }

        public string paging { get; set; }

        /// <summary>
        /// Builds its own JSResponse&lt;string&gt; and does not read or change this instance, so it
        /// returns the same JSON whatever T or state this object has.
        /// </summary>
        public string ProcessException(Exception ex)
        {
            Logger log = Logger.Instance;
            StringUtils stringUtils = new StringUtils();
            JSResponse<string> js = new JSResponse<string>();

            // Only the outer message and one inner level are used, joined with no separator: an
            // outer "A." with an inner "B." gives "A.B.".
            string val = ex.Message + (ex.InnerException != null ? ex.InnerException.Message : "");
            js.success = false;
            js.error.Add("Relay Connect Controller Error", new List<string> { val });

            log.Log(new LogValue
            {
                logLevelOfMsg = LogLevel.ERROR,
                logLevelOfLogger = LogLevel.INFO,
                message = stringUtils.GetCurrentMethodForAsync(nameof(ProcessException)) + " Client Module Exception.  " + val
            });

            // Json.NET keeps null members by default, so the result carries model and paging as
            // null next to success false and the single error entry.
            return JsonConvert.SerializeObject(js);
        }
    }
}
