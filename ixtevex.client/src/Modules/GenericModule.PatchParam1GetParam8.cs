using System;
using Nancy;
using System.IO;
using System.Collections.Generic;
using LorraTia.Common;
using LorraTia.Common.Models;
using ixtevex.service.model;
using System.Threading.Tasks;
using Nancy.Extensions;
using Newtonsoft.Json.Linq;
using ixtevex.client.Utilities;
using System.Net.Http;

namespace ixtevex.client.Modules
{
    using ixtevex.client.Utilities; // so that JSResponse is 031's own, not the one in LorraTia.Common.Models
    /// <summary>
    /// This is a general NancyModule that forwards browser requests to the WebApi
    /// the general form:
    /// VERB_ZalsaLixAPI_Param1_Param2_..._Param8 is determined by Nancy's routing engine
    /// </summary>
    public partial class GenericModule : NancyModule
    {
        /// <summary>
        /// PATCH method, forwards the request body to the WebApi
        /// </summary>
        /// <param name="arg">An object holding the parameters</param>
        /// <returns>An object to be implicitly converted to JSResponse<string>, json serializable</returns>
        public async Task<object> Patch_ZalsaLixAPI_Param1(object arg)
        {
            // The "End" entry is logged before the back-end call is awaited, so the gap between
            // the two log entries does not include the time spent in the WebApi.
            try
            {
                // Logging...
                log.Log(
                    new LogValue
                    {
                        logLevelOfMsg = LogLevel.Informational,
                        logLevelOfLogger = LogLevel.Debug,
                        message = stringUtils.GetCurrentMethodForAsync() + " Start Client Module. " + Request.Path
                    }
                );

                // Route params
                dynamic rp = arg;

                // these are route parameters
                string domain = rp.domain;
                // Route values are joined into the URL as they come, without escaping. For
                // example, domain "orders" and param1 "42" give webApiBaseUrl + "/api/orders/42".
                string param1 = rp.param1;
                string uid = rp.uid;

                // this is the request body content which is being passed into the client server
                string textContent = this.Context.Request.Body.AsString();

                // load it in to a dynamic type
                dynamic json = JObject.Parse(textContent);

                // Only the IncomingRequest member of the posted JSON object is forwarded. An empty
                // or malformed body makes JObject.Parse throw, and a body without IncomingRequest
                // fails here on the null member; both end in the catch below.
                string contentBody = json.IncomingRequest.ToString();

                // Derive the headers
                Dictionary<string, string> hdr = sendRequest.getHeaderValue(this.Context.Request.Headers);

                // Compose the target url
                string url = webApiBaseUrl + "/api/" + domain + "/" + param1;

                // Compose a Uri instance
                Uri uri = new Uri(url);

                // Logging...
                // Log before forwarding, better sense of process flow
                log.Log(
                    new LogValue
                    {
                        logLevelOfMsg = LogLevel.Informational,
                        logLevelOfLogger = LogLevel.Debug,
                        message = stringUtils.GetCurrentMethodForAsync() + " End Client Module. " + Request.Path
                    }
                );


                // Forward -- PATCH with a body
                return await sendRequest.Patch2API(hdr["Auth1"], hdr["Sess1"], webApiBaseUrl, uri, contentBody);

            }
            catch (Exception ex)
            {
                // Every failure is turned into a JSON error body instead of being thrown out of
                // the module. This includes a parse error, an invalid Uri, or a missing "Auth1" or
                // "Sess1" key, which throws KeyNotFoundException from the dictionary indexer.
                return new JSResponse<string>().ProcessException(ex);
            }
        }

        /// <summary>
        /// GET method, forwards up to eight positional parameters to the WebApi
        /// </summary>
        /// <param name="arg">An object holding the parameters</param>
        /// <returns>An object to be implicitly converted to a JSResponse<string>, json serializable</returns>
        public async Task<object> Get_ZalsaLixAPI_Param8(object arg)
        {
            // The logging and forwarding order follows the PATCH handler, and the same header keys
            // "Auth1" and "Sess1" must be present for the call to go out.
            try
            {
                // Logging...
                log.Log(
                    new LogValue
                    {
                        logLevelOfMsg = LogLevel.Informational,
                        logLevelOfLogger = LogLevel.Debug,
                        message = stringUtils.GetCurrentMethodForAsync() + " Start Client Module. " + Request.Path
                    }
                );

                // Route params
                dynamic rp = arg;

                // NOTICE: These are all positional, wrapped around a JSResponse
                // not all parameters have to be filled-in
                string domain = rp.domain;
                // The separators below are added whether or not a parameter was supplied, so the
                // path always has ten segments after "/api/". Parameters that are left out become
                // empty segments, which gives runs of slashes such as ".../v1/7////////".
                string version = rp.version;
                string param1 = rp.param1;
                string param2 = rp.param2;
                string param3 = rp.param3;
                string param4 = rp.param4;
                string param5 = rp.param5;
                string param6 = rp.param6;
                string param7 = rp.param7;
                string param8 = rp.param8;

                // Get the headers
                Dictionary<string, string> hdr = sendRequest.getHeaderValue(this.Context.Request.Headers);

                // compose the target url
                string url = webApiBaseUrl + "/api/" + domain +
                    "/" + version +
                    "/" + param1 +
                    "/" + param2 +
                    "/" + param3 +
                    "/" + param4 +
                    "/" + param5 +
                    "/" + param6 +
                    "/" + param7 +
                    "/" + param8;

                // make it a Uri instance
                Uri uri = new Uri(url);

                // Logging...
                // Log before forwading, better sense of process flow
                log.Log(
                    new LogValue
                    {
                        logLevelOfMsg = LogLevel.Informational,
                        logLevelOfLogger = LogLevel.Debug,
                        message = stringUtils.GetCurrentMethodForAsync() + " End Client Module. " + Request.Path
                    }
                );

                // Forward-- GET method
                return await sendRequest.Get2API(hdr["Auth1"], hdr["Sess1"], webApiBaseUrl, uri);
            }
            catch (Exception ex)
            {
                // Errors are returned as a JSON error response, so the browser always gets a body
                // it can parse.
                return new JSResponse<string>().ProcessException(ex);
            }
        }

    }
}
