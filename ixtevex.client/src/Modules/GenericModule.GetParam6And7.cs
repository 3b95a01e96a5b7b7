/*
 * Forwards GET requests whose route carries a domain, a version and six or seven more path
 * segments to the web API at webApiBaseUrl, passing on the caller's Auth1 and Sess1 header values
 * and returning what sendRequest.Get2API yields. Each handler logs a start and an end message at
 * trace level. It builds the target URL by joining the route values with slashes and turns any
 * exception into a JSResponse through ProcessException.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using LorraTia.Common;
using LorraTia.Common.Models;
using ixtevex.client.Utilities;
using Nancy;

namespace ixtevex.client.Modules
{
    using ixtevex.client.Utilities; // so that JSResponse is 031's own, not the one in LorraTia.Common.Models
    public partial class GenericModule : NancyModule
    {
        public async Task<object> Get_ZalsaLixAPI_Param7(dynamic arg) 
        {
            try
            {
                log.Log(new LogValue { logLevelOfMsg = LogLevel.trace, logLevelOfLogger = LogLevel.debug, message = stringUtils.GetCurrentMethodForAsync ("Get_ZalsaLixAPI_Param7")
                + " Start Client Module. " + Request.Path});
                // Route values are read by name from the dynamic arg, so the route pattern must
                // use these exact names.
                string domain = arg.domain;
                string version = arg.version;

                string param1 = arg.param1;
                string param2 = arg.param2;
                string param3 = arg.param3;
                string param4 = arg.param4;
                string param5 = arg.param5;
                string param6 = arg.param6;
                string param7 = arg.param7;
 
                var hdr = sendRequest.getHeaderValue(Context.Request.Headers);
                // With domain "a", version "v1" and params "p1" to "p7", this gives webApiBaseUrl
                // + "/api/a/v1/p1/p2/p3/p4/p5/p6/p7"; the segments are joined as they are, with no
                // escaping.
                var url = webApiBaseUrl + "/api/" + domain + "/" + version + "/" + param1 + "/" + param2 + "/" + param3 + "/" + param4 + "/" + param5 + "/" + param6 + "/" + param7;

                // If the joined string is not a valid absolute URI, new Uri throws, and the catch
                // below handles it.
                Uri uri = new Uri(url);
                // The end message is logged before the API call is awaited, so it marks that the
                // URL is ready, not that a response has arrived.
                log.Log(new LogValue { logLevelOfMsg = LogLevel.trace, logLevelOfLogger = LogLevel.debug, message = stringUtils.GetCurrentMethodForAsync ("Get_ZalsaLixAPI_Param7")
                + " End Client Module. " + Request.Path});
                return await sendRequest.Get2API(hdr["Auth1"], hdr["Sess1"], webApiBaseUrl, uri);
            }
            catch (Exception ex)
            {
                // Failures in reading route values, building the URI or calling the API come back
                // as a JSResponse instead of propagating to Nancy.
                return new JSResponse<String>().ProcessException(ex);
            }
        }

        /// <summary>
        /// Six-segment variant of Get_ZalsaLixAPI_Param7; the URL has one segment fewer and the
        /// flow is otherwise the same.
        /// </summary>
        public async Task<object> Get_ZalsaLixAPI_Param6(dynamic arg) 
        {
            try
            {
                log.Log(new LogValue { logLevelOfMsg = LogLevel.trace, logLevelOfLogger = LogLevel.debug, message = stringUtils.GetCurrentMethodForAsync ("Get_ZalsaLixAPI_Param6")
                + " Start Client Module. " + Request.Path});
                string domain = arg.domain;
                string version = arg.version;

                string param1 = arg.param1;
                string param2 = arg.param2;
                string param3 = arg.param3;
                string param4 = arg.param4;
                string param5 = arg.param5;
                string param6 = arg.param6;
 
                var hdr = sendRequest.getHeaderValue(Context.Request.Headers);
                // The segments are joined the same way as in the seven-segment handler but stop at
                // param6, so the same inputs give ".../p5/p6".
                var url = webApiBaseUrl + "/api/" + domain + "/" + version + "/" + param1 + "/" + param2 + "/" + param3 + "/" + param4 + "/" + param5 + "/" + param6;
                Uri uri = new Uri(url);
                log.Log(new LogValue { logLevelOfMsg = LogLevel.trace, logLevelOfLogger = LogLevel.debug, message = stringUtils.GetCurrentMethodForAsync ("Get_ZalsaLixAPI_Param6")
                + " End Client Module. " + Request.Path});
                return await sendRequest.Get2API(hdr["Auth1"], hdr["Sess1"], webApiBaseUrl, uri);
            }
            catch (Exception ex)
            {
                // Exceptions are turned into a response the same way as in Get_ZalsaLixAPI_Param7.
                return new JSResponse<String>().ProcessException(ex);
            }
        }
    }
}
