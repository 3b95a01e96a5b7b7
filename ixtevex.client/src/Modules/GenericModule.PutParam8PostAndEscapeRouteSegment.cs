/*
 * Two Nancy handlers forward a client request to the backend web API, one with PUT and one with
 * POST. Each reads route values from the dynamic argument, takes the "IncomingRequest" part of the
 * JSON body as the payload, and gets the header values from the module's sendRequest. It then
 * escapes every value into a URL under webApiBaseUrl and returns the API's reply as a string. Any
 * exception, including a rejected route segment, becomes the string that
 * JSResponse.ProcessException returns.
 */
using System;
using System.Threading.Tasks;
using Nancy;
using Nancy.Extensions;
using ixtevex.client.Utilities;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using LorraTia.Common;
using LorraTia.Common.Models;

namespace ixtevex.client.Modules
{
    using ixtevex.client.Utilities; // so that JSResponse is 031's own, not the one in LorraTia.Common.Models
    public partial class GenericModule : NancyModule
    {
        public async Task<string> Put_ZalsaLixAPI_Param8(dynamic arg)
        {
            try
            {
                log.Log(new LogValue
                {
                    logLevelOfMsg = LogLevel.Info,
                    logLevelOfLogger = LogLevel.Debug,
                    message = (stringUtils.GetCurrentMethodForAsync() + " Start Client Module. ") + this.Request.Path
                });

                string domain = arg.domain;
                string param1 = arg.param1;
                string param2 = arg.param2;
                string param3 = arg.param3;
                string param4 = arg.param4;
                string param5 = arg.param5;
                string param6 = arg.param6;
                string param7 = arg.param7;
                string param8 = arg.param8;
                string textContent = Context.Request.Body.AsString();
                // The body must be a JSON object, or JObject.Parse throws. If "IncomingRequest" is
                // missing, the dynamic lookup yields null and the ToString call on it throws, so
                // the catch handles it.
                dynamic data = JObject.Parse(textContent);
                string contentBody = data.IncomingRequest.ToString();

                Dictionary<string, string> hdr = sendRequest.getHeaderValue(this.Context.Request.Headers);
                // Escaping each value keeps it inside one path segment. A domain of "a/b" becomes
                // "a%2Fb" and cannot add an extra level to the route.
                string url = webApiBaseUrl + "/api/" + EscapeRouteSegment(domain) + "/" + EscapeRouteSegment(param1) + "/" + EscapeRouteSegment(param2) + "/" + EscapeRouteSegment(param3) + "/" + EscapeRouteSegment(param4) + "/" + EscapeRouteSegment(param5) + "/" + EscapeRouteSegment(param6) + "/" + EscapeRouteSegment(param7) + "/" + EscapeRouteSegment(param8);
                // Throws UriFormatException unless webApiBaseUrl forms an absolute URI, and the
                // catch reports it.
                Uri uri = new Uri(url);

                log.Log(new LogValue
                {
                    logLevelOfMsg = LogLevel.Info,
                    logLevelOfLogger = LogLevel.Debug,
                    message = (stringUtils.GetCurrentMethodForAsync() + " End Client Module. ") + this.Request.Path
                });
                // If the dictionary lacks "Auth1" or "Sess1", the indexer throws
                // KeyNotFoundException, which the catch turns into the error response.
                return await sendRequest.Put2API(hdr["Auth1"], hdr["Sess1"], webApiBaseUrl, uri, contentBody);
            }
            catch (Exception e)
            {
                // The caller gets the error as a string rather than an exception.
                var jsResponse = new JSResponse<string>();
                return jsResponse.ProcessException(e);
            }
        }

        public async Task<string> Post_ZalsaLixAPI(dynamic arg)
        {
            try
            {
                log.Log(new LogValue
                {
                    logLevelOfMsg = LogLevel.Info,
                    logLevelOfLogger = LogLevel.Debug,
                    message = (stringUtils.GetCurrentMethodForAsync() + " Start Client Module. ") + this.Request.Path
                });
                string domain = arg.domain;
                string version = arg.version;
                string uid = arg.uid;
                string textContent = Context.Request.Body.AsString();
                dynamic data = JObject.Parse(textContent);
                string contentBody = data.IncomingRequest.ToString();

                Dictionary<string, string> hdr = sendRequest.getHeaderValue(this.Context.Request.Headers);
                string url = webApiBaseUrl + "/api/" + EscapeRouteSegment(domain) + "/" + EscapeRouteSegment(version);
                Uri uri = new Uri(url);

                log.Log(new LogValue
                {
                    logLevelOfMsg = LogLevel.Info,
                    logLevelOfLogger = LogLevel.Debug,
                    message = (stringUtils.GetCurrentMethodForAsync() + " End Client Module. ") + this.Request.Path
                });
                return await sendRequest.Post2API(hdr["Auth1"], hdr["Sess1"], webApiBaseUrl, uri, contentBody);
            }
            catch (Exception e)
            {
                var jsResponse = new JSResponse<string>();
                return jsResponse.ProcessException(e);
            }
        }

        private static string EscapeRouteSegment(string segment)
        {
            // Uri.EscapeDataString leaves dots alone, and Uri would collapse "." or ".." segments.
            // Without this check, ".." would remove the previous segment and send the call to a
            // different API route.
            if (segment == "." || segment == "..")
            {
                throw new ArgumentException("Invalid route segment.");
            }
            // A null value becomes an empty segment, so the URL gets "//" at that spot.
            return Uri.EscapeDataString(segment ?? string.Empty);
        }
    }
}
