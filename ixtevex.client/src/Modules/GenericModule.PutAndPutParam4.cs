/*
 * Forwards PUT requests that this Nancy module receives to a backend web API. Each handler reads
 * route values from `arg`, parses the request body as JSON and keeps only its `IncomingRequest`
 * part as text, and collects request headers into a dictionary. It then builds the target URI from
 * escaped route segments and awaits `sendRequest.Put2API`, passing the `Auth1` and `Sess1` header
 * values. Both handlers follow the same order, and any exception becomes a string response instead
 * of reaching Nancy.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ixtevex.client;
using ixtevex.client.Utilities;
using ixtevex.client.Modules;
using LorraTia.Common.Models;
using LorraTia.Common;
using Nancy.Extensions;
using Newtonsoft.Json;
using Nancy;
using ixtevex.service.model;
using Newtonsoft.Json.Linq;

namespace ixtevex.client.Modules
{
    using ixtevex.client.Utilities; // so that JSResponse is 031's own, not the one in LorraTia.Common.Models
    public partial class GenericModule : NancyModule
    {
        public async Task<string> Put_ZalsaLixAPI(dynamic arg)
        {
            try
            {
                log.Log(
                    new LogValue()
                    {
                        logLevelOfMsg = LogLevel.Webapi,
                        logLevelOfLogger = LogLevel.Info,
                        message = (stringUtils.GetCurrentMethodForAsync("Put_ZalsaLixAPI") + " Start Client Module. " + Request.Path)
                    }
                );

                string domain = arg.domain;
                string version = arg.version;
                string uid = arg.uid;
                string textContent = Request.Body.AsString();
                // `JObject.Parse` throws on an empty or non-JSON body, and the catch below handles
                // it.
                dynamic contentBody = JObject.Parse(textContent);
                // `contentBody` changes from the parsed object to the JSON text of its
                // `IncomingRequest` value, so a body such as {"IncomingRequest":{"a":1}} forwards
                // only the {"a":1} part. If that property is absent, calling `ToString` on the
                // null result throws.
                contentBody = contentBody.IncomingRequest.ToString();
                // `hdr` is indexed later by `Auth1` and `Sess1`, and a missing key throws
                // `KeyNotFoundException` there.
                Dictionary<string, string> hdr = sendRequest.getHeaderValue(this.Context.Request.Headers);

                // The target path is rebuilt from route segments, each escaped as one segment. For example,
                // domain "orders", version "v1" and uid "42" give webApiBaseUrl +
                // "/api/orders/v1/42".
                string url = webApiBaseUrl + "/api/" + EscapeRouteSegment(domain) + "/" + EscapeRouteSegment(version) + "/" + EscapeRouteSegment(uid);
                // The `Uri` constructor throws `UriFormatException` if the combined string is not
                // a valid absolute URI.
                Uri uri = new Uri(url);

                 
                // The End entry is logged before the backend call, so it does not show that the
                // call finished.
                log.Log(
                    new LogValue()
                    {
                        logLevelOfMsg = LogLevel.Webapi,
                        logLevelOfLogger = LogLevel.Info,
                        message = (stringUtils.GetCurrentMethodForAsync("Put_ZalsaLixAPI") + " End Client Module. " + Request.Path)
                    }
                ); 

                // The backend result string is returned unchanged.
                return await sendRequest.Put2API(hdr["Auth1"], hdr["Sess1"], webApiBaseUrl, uri, contentBody);
            }
            catch(Exception ex)
            {
                // Failures from parsing, header lookup, URI building or the send all turn into the
                // string built by `ProcessException`.
                return (new JSResponse<string>().ProcessException(ex));
            }
        }

        /// <summary>
        /// Same flow as Put_ZalsaLixAPI, but the path is built from domain and four parameter
        /// segments.
        /// </summary>
        public async Task<string> Put_ZalsaLixAPI_Param4(dynamic arg)
        {
            try
            {
                log.Log(
                    new LogValue()
                    {
                        logLevelOfMsg = LogLevel.Webapi,
                        logLevelOfLogger = LogLevel.Info,
                        message = (stringUtils.GetCurrentMethodForAsync("Put_ZalsaLixAPI_Param4") + " Start Client Module. " + Request.Path)
                    }
                );

                string domain = arg.domain;
                string param1 = arg.param1;
                string param2 = arg.param2;
                string param3 = arg.param3;
                string param4 = arg.param4;

                string textContent = Request.Body.AsString();
                dynamic contentBody = JObject.Parse(textContent);
                contentBody = contentBody.IncomingRequest.ToString();
                Dictionary<string, string> hdr = sendRequest.getHeaderValue(this.Context.Request.Headers);

                // For example, domain "orders" with params "a", "b", "c" and "d" gives
                // `webApiBaseUrl` + "/api/orders/a/b/c/d".
                string url = webApiBaseUrl + "/api/" + EscapeRouteSegment(domain) + "/" + EscapeRouteSegment(param1) + "/" + EscapeRouteSegment(param2) + "/" + EscapeRouteSegment(param3) + "/" + EscapeRouteSegment(param4);
                Uri uri = new Uri(url);

                 
                log.Log(
                    new LogValue()
                    {
                        logLevelOfMsg = LogLevel.Webapi,
                        logLevelOfLogger = LogLevel.Info,
                        message = (stringUtils.GetCurrentMethodForAsync("Put_ZalsaLixAPI_Param4") + " End Client Module. " + Request.Path)
                    }
                );

                // Sends the same header values and body text as `Put_ZalsaLixAPI`, with only the
                // URI differing.
                return await sendRequest.Put2API(hdr["Auth1"], hdr["Sess1"], webApiBaseUrl, uri, contentBody);
            }
            catch (Exception ex)
            {
                return (new JSResponse<string>().ProcessException(ex));
            }
        }
    }
}
