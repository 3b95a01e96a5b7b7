/*
 * Forwards a PUT carrying a domain and six route values to the backend web API. It logs entry,
 * takes the IncomingRequest member of the JSON body as the payload, builds an escaped URL, logs
 * exit, then passes the auth and session headers, URL and payload to sendRequest.Put2API. Any
 * exception, including one from the awaited call, becomes a response string through
 * ProcessException.
 */
using Nancy;
using Nancy.Extensions;
using Newtonsoft.Json.Linq;
using ixtevex.client.Utilities;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using LorraTia.Common.Models;
using LorraTia.Common;

namespace ixtevex.client.Modules
{
    using ixtevex.client.Utilities; // so that JSResponse is 031's own, not the one in LorraTia.Common.Models
    public partial class GenericModule : NancyModule
    {
        public async Task<string> Put_ZalsaLixAPI_Param6(dynamic arg)
        {
            try
            {
                log.Log(new LogValue
                {
                    logLevelOfMsg = LogLevel.Addition,
                    logLevelOfLogger = LogLevel.Actions,
                    message = stringUtils.GetCurrentMethodForAsync() + " Start Client Module. " + Request.Path,
                });

                string domain = arg.domain;
                string param1 = arg.param1;
                string param2 = arg.param2;
                string param3 = arg.param3;
                string param4 = arg.param4;
                string param5 = arg.param5;
                string param6 = arg.param6;

                string textContent = Context.Request.Body.AsString();
                // A body that is empty or not valid JSON makes Parse throw, and the catch below
                // turns that into the error response.
                dynamic cont = JObject.Parse(textContent);

                // Serializes only the nested IncomingRequest object, not the wrapper, as the text
                // sent upstream.
                string contentBody = cont.IncomingRequest.ToString();

                Dictionary<string, string> hdr = sendRequest.getHeaderValue(Context.Request.Headers);
                // Each route value is escaped as one path segment.
                string url = webApiBaseUrl + "/api/" + EscapeRouteSegment(domain) + "/" + EscapeRouteSegment(param1) + "/" +
                    EscapeRouteSegment(param2) + "/" + EscapeRouteSegment(param3) + "/" + EscapeRouteSegment(param4) + "/" +
                    EscapeRouteSegment(param5) + "/" + EscapeRouteSegment(param6);

                // A webApiBaseUrl that is not an absolute URI makes this constructor throw.
                Uri uri = new Uri(url);
                log.Log(new LogValue
                {
                    logLevelOfMsg = LogLevel.Addition,
                    logLevelOfLogger = LogLevel.Actions,
                    message = stringUtils.GetCurrentMethodForAsync() + " End Client Module. " + Request.Path,
                });
                // The Dictionary indexer throws KeyNotFoundException if getHeaderValue produced no
                // Auth1 or Sess1 entry.
                return await sendRequest.Put2API(hdr["Auth1"], hdr["Sess1"], webApiBaseUrl, uri, contentBody);
            }
            catch (Exception ex)
            {
                return new JSResponse<string>().ProcessException(ex);
            }
        }
    }
}
