/*
 * Forwards incoming GET requests to a back-end web API. Each handler reads route values from the
 * dynamic argument and joins them onto webApiBaseUrl under "/api/{domain}/{version}/". It then
 * passes the "Auth1" and "Sess1" entries that sendRequest.getHeaderValue derives from the request
 * headers to sendRequest. The plain handlers differ only in how many trailing segments they
 * append, one to three, and all call Get2API. The preflight handler puts "download/preflight/"
 * before its single segment and calls Get2APIForDownloadPreFlight, and any exception becomes the
 * result through a JSResponse<String>.
 */
using System;
using LorraTia.Common;
using Nancy;
using ixtevex.client.Utilities;
using System.Dynamic;
using Newtonsoft.Json.Linq;
using LorraTia.Common.Models;
using System.Net.Http;
using System.IO;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace ixtevex.client.Modules
{
    using ixtevex.client.Utilities; // so that JSResponse is 031's own, not the one in LorraTia.Common.Models
    public partial class GenericModule : NancyModule
    {
        /// <summary>
        /// Builds the target from route values; for example domain "orders", version "v1" and
        /// param1 "42" give webApiBaseUrl + "/api/orders/v1/42".
        /// </summary>
        public async Task<Object> Get_ZalsaLixAPI_Param1(dynamic arg)
        {
            // Used only for its ProcessException when the try block fails; on success the API
            // call's own result is returned instead.
            var response = new JSResponse<String>(); 
            try
            {
                log.Log(new LogValue()
                {
                    logLevelOfMsg = LogLevel.Debug,
                    logLevelOfLogger = LogLevel.Info,
                    message = stringUtils.GetCurrentMethodForAsync("Get_ZalsaLixAPI_Param1") + " Start Client Module. " + Request.Path
                });
                string domain = arg.domain;
                string version = arg.version;
                string param1 = arg.param1;

                // The lookup reads the headers of the current request, so each call forwards the
                // Auth1 and Sess1 values sent by that caller.
                var hdr = sendRequest.getHeaderValue(Context.Request.Headers);
                var url = webApiBaseUrl + @"/api/" + domain + @"/" + version + @"/" + param1;

                // The Uri constructor throws on a malformed URL, which lands in the catch below
                // before any API call is made.
                Uri uri = new Uri(url);
                // This "End" entry is written before the API call, so it marks the hand-off to the
                // API rather than the arrival of its response.
                log.Log(new LogValue()
                {
                    logLevelOfMsg = LogLevel.Debug,
                    logLevelOfLogger = LogLevel.Info,
                    message = stringUtils.GetCurrentMethodForAsync("Get_ZalsaLixAPI_Param1") + " End Client Module. " + Request.Path
                });
                // Awaiting inside the try means faults raised while the API call runs are also
                // caught and passed to ProcessException.
                return await sendRequest.Get2API(hdr["Auth1"], hdr["Sess1"], webApiBaseUrl, uri);
            }
            catch (Exception ex)
            {
                return response.ProcessException(ex);
            }
        }
        /// <summary>
        /// Same flow as Get_ZalsaLixAPI_Param1 with a second trailing segment, e.g. webApiBaseUrl +
        /// "/api/orders/v1/42/items".
        /// </summary>
        public async Task<Object> Get_ZalsaLixAPI_Param2(dynamic arg)
        {
            var response = new JSResponse<String>();
            try
            {
                log.Log(new LogValue()
                {
                    logLevelOfMsg = LogLevel.Debug,
                    logLevelOfLogger = LogLevel.Info,
                    message = stringUtils.GetCurrentMethodForAsync("Get_ZalsaLixAPI_Param2") + " Start Client Module. " + Request.Path
                });
                string domain = arg.domain;
                string version = arg.version;
                string param1 = arg.param1;
                string param2 = arg.param2;

                var hdr = sendRequest.getHeaderValue(Context.Request.Headers);
                // Segments are joined in route order with "/" between them, so swapping param1 and
                // param2 changes the target path.
                var url = webApiBaseUrl + @"/api/" + domain + @"/" + version + @"/" + param1 + @"/" + param2;

                Uri uri = new Uri(url);
                log.Log(new LogValue()
                {
                    logLevelOfMsg = LogLevel.Debug,
                    logLevelOfLogger = LogLevel.Info,
                    message = stringUtils.GetCurrentMethodForAsync("Get_ZalsaLixAPI_Param2") + " End Client Module. " + Request.Path
                });
                return await sendRequest.Get2API(hdr["Auth1"], hdr["Sess1"], webApiBaseUrl, uri);
            }
            catch (Exception ex)
            {
                return response.ProcessException(ex);
            }
        }
        /// <summary>
        /// Same flow with three trailing segments after domain and version, e.g.
        /// "/api/orders/v1/42/items/7".
        /// </summary>
        public async Task<Object> Get_ZalsaLixAPI_Param3(dynamic arg)
        {
            var response = new JSResponse<String>();
            try
            {
                log.Log(new LogValue()
                {
                    logLevelOfMsg = LogLevel.Debug,
                    logLevelOfLogger = LogLevel.Info,
                    message = stringUtils.GetCurrentMethodForAsync("Get_ZalsaLixAPI_Param3") + " Start Client Module. " + Request.Path
                });
                string domain = arg.domain;
                string version = arg.version;
                string param1 = arg.param1;
                string param2 = arg.param2;
                string param3 = arg.param3;

                var hdr = sendRequest.getHeaderValue(Context.Request.Headers);
                var url = webApiBaseUrl + @"/api/" + domain + @"/" + version + @"/" + param1 + @"/" + param2 + @"/" + param3;

                Uri uri = new Uri(url);
                log.Log(new LogValue()
                {
                    logLevelOfMsg = LogLevel.Debug,
                    logLevelOfLogger = LogLevel.Info,
                    message = stringUtils.GetCurrentMethodForAsync("Get_ZalsaLixAPI_Param3") + " End Client Module. " + Request.Path
                });
                return await sendRequest.Get2API(hdr["Auth1"], hdr["Sess1"], webApiBaseUrl, uri);
            }
            catch (Exception ex)
            {
                return response.ProcessException(ex);
            }
        }
        /// <summary>
        /// Same flow, but the path places "download/preflight/" between version and param1, e.g.
        /// webApiBaseUrl + "/api/orders/v1/download/preflight/42".
        /// </summary>
        public async Task<Object> Get_ZalsaLixAPI_Param1_DownloadPreFlight(dynamic arg)
        {
            var response = new JSResponse<String>();
            try
            {
                log.Log(new LogValue()
                {
                    logLevelOfMsg = LogLevel.Debug,
                    logLevelOfLogger = LogLevel.Info,
                    message = stringUtils.GetCurrentMethodForAsync("Get_ZalsaLixAPI_Param1_DownloadPreFlight") + " Start Client Module. " + Request.Path
                });
                string domain = arg.domain;
                string version = arg.version;
                string param1 = arg.param1;

                var hdr = sendRequest.getHeaderValue(Context.Request.Headers);
                var url = webApiBaseUrl + @"/api/" + domain + @"/" + version + @"/download/preflight/" + param1;

                Uri uri = new Uri(url);
                log.Log(new LogValue()
                {
                    logLevelOfMsg = LogLevel.Debug,
                    logLevelOfLogger = LogLevel.Info,
                    message = stringUtils.GetCurrentMethodForAsync("Get_ZalsaLixAPI_Param1_DownloadPreFlight") + " End Client Module. " + Request.Path
                });
                // Uses the preflight variant of the send call with the same header values and base
                // URL as the plain handlers.
                return await sendRequest.Get2APIForDownloadPreFlight(hdr["Auth1"], hdr["Sess1"], webApiBaseUrl, uri);
            }
            catch (Exception ex)
            {
                // As in the other handlers, the exception is turned into the returned object
                // instead of propagating to the caller.
                return response.ProcessException(ex);
            }
        }
    }
}
