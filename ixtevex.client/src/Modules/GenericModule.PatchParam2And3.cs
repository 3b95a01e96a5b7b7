/*
 * Forwards incoming PATCH requests to a backend web API and returns its result. Each handler reads
 * route values from the dynamic argument and parses the request body as JSON. It forwards only the
 * IncomingRequest property, along with the Auth1 and Sess1 values taken from the request headers,
 * through sendRequest.Patch2API. Any exception is turned into a response by ProcessException
 * rather than being rethrown.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

using Nancy;
using Nancy.Extensions;
using Newtonsoft.Json.Linq;
using ixtevex.client.Utilities;
using System;

using LorraTia.Common;

namespace ixtevex.client.Modules
{
    public partial class GenericModule : NancyModule
    {
        public async Task<object> Patch_ZalsaLixAPI_Param3(dynamic arg)
        {
            try
            {
                log.Log(new LorraTia.Common.Models.LogValue() { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = LogLevel.INFO, message = stringUtils.GetCurrentMethodForAsync() + " Start Client Module. " + Request.Path });
                string domain = arg.domain;
                string param1 = arg.param1;
                string param2 = arg.param2;
                string param3 = arg.param3;
                string uid = arg.uid; ;
                string textContent = Context.Request.Body.AsString();
                // JObject.Parse throws unless the body is a JSON object, and that exception is
                // handled by the catch below.
                var request = Newtonsoft.Json.Linq.JObject.Parse(textContent);
                // A body without IncomingRequest yields null here, so ToString throws and the
                // catch returns the processed exception.
                string contentBody = (request["IncomingRequest"]).ToString();
                var hdr = sendRequest.getHeaderValue(Context.Request.Headers);

                // For example, domain "orders", param1 "a", param2 "b" and param3 "c" give
                // webApiBaseUrl + "/api/orders/a/b/c".
                string url = webApiBaseUrl + "/api/" + domain + "/" + param1 + "/" + param2 + "/" + param3;
                // The Uri constructor needs an absolute URL, so webApiBaseUrl must include a
                // scheme and host, or this throws into the catch.
                var requestUrl = new Uri(url);

                log.Log(new LorraTia.Common.Models.LogValue() { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = LogLevel.INFO, message = stringUtils.GetCurrentMethodForAsync() + " End Client Module. " + Request.Path });
                return await sendRequest.Patch2API(hdr["Auth1"], hdr["Sess1"], webApiBaseUrl, requestUrl, contentBody);
            }
            catch (Exception e) { return new JSResponse<string>().ProcessException(e); }
        }

        /// <summary>
        /// Follows the same flow as the three-segment handler above, but builds the target path
        /// from two route segments.
        /// </summary>
        public async Task<object> Patch_ZalsaLixAPI_Param2(dynamic arg)
        {
            try
            {
                log.Log(new LorraTia.Common.Models.LogValue() { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = LogLevel.INFO, message = stringUtils.GetCurrentMethodForAsync() + " Start Client Module. " + Request.Path });
                string domain = arg.domain;
                string param1 = arg.param1;
                string param2 = arg.param2;
                string uid = arg.uid;

                string textContent = Context.Request.Body.AsString();
                var request = Newtonsoft.Json.Linq.JObject.Parse(textContent);
                string contentBody = (request["IncomingRequest"]).ToString();
                var hdr = sendRequest.getHeaderValue(Context.Request.Headers);


                // For example, domain "orders" with param1 "a" and param2 "b" gives webApiBaseUrl
                // + "/api/orders/a/b".
                string url = webApiBaseUrl + "/api/" + domain  + "/" + param1 + "/" + param2;

                var requestUrl = new Uri(url);

                log.Log(new LorraTia.Common.Models.LogValue() { logLevelOfMsg = LogLevel.DEBUG, logLevelOfLogger = LogLevel.INFO, message = stringUtils.GetCurrentMethodForAsync() + " End Client Module. " + Request.Path });
                return await sendRequest.Patch2API(hdr["Auth1"], hdr["Sess1"], webApiBaseUrl, requestUrl, contentBody);
            }
            catch (Exception e) { return new JSResponse<string>().ProcessException(e); }
        }
    }
}
