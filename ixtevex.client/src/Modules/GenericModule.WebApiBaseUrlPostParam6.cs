/*
 * Forwards a POST to a web API. It builds the target URL from the configured "apiweb" base, the
 * domain and six route segments, and sends the IncomingRequest member of the JSON body with the
 * Auth1 and Sess1 header values through sendRequest.Post2API. It returns that call's string
 * result, or, when any step throws, the string from JSResponse.ProcessException.
 */
using LorraTia.Common;
using LorraTia.Common.Models;
using Nancy;
using Nancy.Extensions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ixtevex.client.Utilities;
using System;
using System.Configuration;
using System.Threading.Tasks;

namespace ixtevex.client.Modules
{
    using ixtevex.client.Utilities; // so that JSResponse is 031's own, not the one in LorraTia.Common.Models
    public partial class GenericModule : NancyModule
    {
        private static readonly string webApiBaseUrl = ConfigurationManager.AppSettings["apiweb"];

        public async Task<string> Post_ZalsaLixAPI_Param6(dynamic param)
        {
            try
            {
                log.Log(new LogValue() { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = LogLevel.TRACE, message = stringUtils.GetCurrentMethodForAsync() + " Start Client Module. " + Request.Path });
                string domain = param.domain.ToString();
                string param1 = param.param1.ToString();
                string param2 = param.param2.ToString();
                string param3 = param.param3.ToString();
                string param4 = param.param4.ToString();
                string param5 = param.param5.ToString();
                string param6 = param.param6.ToString();
                string uid = param.uid.ToString();

                String textContent = Context.Request.Body.AsString();
                // The body must parse as a JSON object; malformed text makes JObject.Parse throw
                // into the catch block.
                dynamic joParam = JObject.Parse(textContent);

                string contentBody = joParam.IncomingRequest.ToString();

                var hdr = sendRequest.getHeaderValue(Context.Request.Headers);

                var url = webApiBaseUrl + "/api/" + domain + "/" + param1 + "/" + param2 + "/" + param3 + "/" + param4 + "/" + param5 + "/" + param6;
                var uri = new Uri(url);
                log.Log(new LogValue() { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = LogLevel.TRACE, message = stringUtils.GetCurrentMethodForAsync() + " End Client Module. " + Request.Path });
                // The base URL is passed alongside the full uri.
                return await sendRequest.Post2API(hdr["Auth1"], hdr["Sess1"], webApiBaseUrl, uri, contentBody);
            }
            catch (Exception ex)
            {
                JSResponse<string> reply = new JSResponse<string>();
                return reply.ProcessException(ex);
            }
        }
    }
}
