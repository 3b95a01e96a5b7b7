/*
 * Relays DELETE requests with two path segments and PATCH requests with four path segments to a
 * backend web API. Both handlers build the target URL from webApiBaseUrl, "/api/", the domain and
 * the route segments, pass on the Auth1 and Sess1 values read from the incoming headers, and await
 * the matching sendRequest call. Any exception is turned into a response by
 * JSResponse.ProcessException instead of propagating.
 */
using Nancy;
using Nancy.Extensions;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using LorraTia.Common;
using LorraTia.Common.Models;
using ixtevex.client.Utilities;

namespace ixtevex.client.Modules
{
    public partial class GenericModule : NancyModule
    {
        /// <summary>
        /// Call API using DELETE method (deleting record)
        /// </summary>
        public async Task<dynamic> Delete_ZalsaLixAPI_Param2(dynamic arg)
        {
            // A failure at any step, including in the awaited API call, is caught below and
            // returned as a processed error response.
            try
            {
                log.Log(new LogValue
                {
                    logLevelOfMsg = LogLevel.TRACE,
                    logLevelOfLogger = LogLevel.ERROR,
                    message = stringUtils.GetCurrentMethodForAsync() + " Start Client Module. " + Request.Path
                });

                string domain = arg.domain.ToString();
                string param1 = arg.param1.ToString();
                string param2 = arg.param2.ToString();
                string uid = arg.uid.ToString();

                // The returned dictionary is indexed with Auth1 and Sess1 before the call, so a
                // request missing either key throws KeyNotFoundException and ends in the catch
                // block.
                Dictionary<string, string> hdr = sendRequest.getHeaderValue(Context.Request.Headers);
                // For example, domain "orders", param1 "a" and param2 "b" give webApiBaseUrl +
                // "/api/orders/a/b".
                string url = webApiBaseUrl + "/api/" + domain + "/" + param1 + "/" + param2;
                // The Uri constructor throws UriFormatException unless the joined string is an
                // absolute URI.
                Uri uri = new Uri(url);

                log.Log(new LogValue
                {
                    logLevelOfMsg = LogLevel.TRACE,
                    logLevelOfLogger = LogLevel.ERROR,
                    message = stringUtils.GetCurrentMethodForAsync() + " End Client Module. " + Request.Path
                });
                return await sendRequest.Delete2API(hdr["Auth1"], hdr["Sess1"], webApiBaseUrl, uri);
            }
            catch (Exception ex)
            {
                return new ixtevex.client.Utilities.JSResponse<string>().ProcessException(ex);
            }
        }
        /// <summary>
        /// Call API using PATCH method (Updating or inserting record)
        /// </summary>
        public async Task<dynamic> Patch_ZalsaLixAPI_Param4(dynamic arg)
        {
            try
            {
                log.Log(new LogValue
                {
                    logLevelOfMsg = LogLevel.TRACE,
                    logLevelOfLogger = LogLevel.ERROR,
                    message = stringUtils.GetCurrentMethodForAsync() + " Start Client Module. " + Request.Path
                });

                string domain = arg.domain.ToString();
                string param1 = arg.param1.ToString();
                string param2 = arg.param2.ToString();
                string param3 = arg.param3.ToString();
                string param4 = arg.param4.ToString();
                string uid = arg.uid.ToString();

                // The body must parse as a JSON object, or JObject.Parse throws.
                string textContent = Context.Request.Body.AsString();
                dynamic objContent = Newtonsoft.Json.Linq.JObject.Parse(textContent);
                // Only the IncomingRequest property's JSON is forwarded, and a body without it
                // throws when ToString is bound on null.
                string contentBody = objContent.IncomingRequest.ToString();

                Dictionary<string, string> hdr = sendRequest.getHeaderValue(Context.Request.Headers);
                // This has the same shape as the DELETE URL, with param3 and param4 appended as
                // two more segments.
                string url = webApiBaseUrl + "/api/" + domain + "/" + param1 + "/" + param2 + "/" + param3 + "/" + param4;
                Uri uri = new Uri(url);

                log.Log(new LogValue
                {
                    logLevelOfMsg = LogLevel.TRACE,
                    logLevelOfLogger = LogLevel.ERROR,
                    message = stringUtils.GetCurrentMethodForAsync() + " End Client Module. " + Request.Path
                });

                return await sendRequest.Patch2API(hdr["Auth1"], hdr["Sess1"], webApiBaseUrl, uri, contentBody);
            }
            catch (Exception ex)
            {
                return new ixtevex.client.Utilities.JSResponse<string>().ProcessException(ex);
            }
        }
    }
}
