/*
 * Forwards a POST to a backend web API. Route values build a six-segment path under webApiBaseUrl,
 * and only the body's IncomingRequest member is sent, with the Auth1 and Sess1 header values. The
 * backend reply string is returned as is, and any exception becomes a JSResponse string instead.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Nancy;
using Nancy.Extensions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ixtevex.client.Utilities;
using LorraTia.Common;
using LorraTia.Common.Models;

namespace ixtevex.client.Modules
{
    using ixtevex.client.Utilities; // so that JSResponse is 031's own, not the one in LorraTia.Common.Models
    public partial class GenericModule : NancyModule
    {
        async public Task<string> Post_ZalsaLixAPI_Param5(dynamic arg)
        {

            try
            {
                log.Log(new LorraTia.Common.Models.LogValue
                {
                    logLevelOfMsg = LogLevel.SimpleElapsed,
                    logLevelOfLogger = LogLevel.DeviatedElapse,
                    message = stringUtils.GetCurrentMethodForAsync(nameof(this.Post_ZalsaLixAPI_Param5)) + " Start Client Module. " + this.Request.Path,
                });

                string domain = arg.domain;
                string param1 = arg.param1;
                string param2 = arg.param2;
                string param3 = arg.param3;
                string param4 = arg.param4;
                string param5 = arg.param5;
                string uid = arg.uid;

                // The body must be a JSON object. If it is not, JObject.Parse throws and the catch
                // below handles it.
                string textContent = Context.Request.Body.AsString();
                dynamic dynamicObj = JObject.Parse(textContent);
                string contentBody = dynamicObj.IncomingRequest.ToString();
                var hdr = sendRequest.getHeaderValue(Context.Request.Headers);

                // Segments are joined without escaping. For example, domain "a" and params "b"
                // through "f" give webApiBaseUrl + "/api/a/b/c/d/e/f".
                string url = webApiBaseUrl + "/api/"
                    + domain + "/"
                    + param1 + "/"
                    + param2 + "/"
                    + param3 + "/"
                    + param4 + "/"
                    + param5;

                var uri = new Uri(url);
                // This log is written before the backend call, so the logged end time does not
                // include that round trip.
                log.Log(new LorraTia.Common.Models.LogValue
                {
                    logLevelOfMsg = LogLevel.SimpleElapsed,
                    logLevelOfLogger = LogLevel.DeviatedElapse,
                    message = stringUtils.GetCurrentMethodForAsync(nameof(this.Post_ZalsaLixAPI_Param5)) + " End Client Module. " + this.Request.Path,
                });
                return await sendRequest.Post2API(hdr["Auth1"], hdr["Sess1"], webApiBaseUrl, uri, contentBody);
            }
            catch (Exception ex)
            {
                // Parse, URI and backend failures all return an error string here rather than
                // propagating out of the module.
                return new JSResponse<string>().ProcessException(ex);
            }
        }
    }
}
