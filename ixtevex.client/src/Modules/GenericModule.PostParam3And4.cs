/*
 * Forwards a client POST to a backend web API at a path built from route values. Each handler logs
 * a start entry, reads the route segments, parses the request body as JSON and keeps only its
 * IncomingRequest part. It then builds the target URL from webApiBaseUrl and passes the Auth1 and
 * Sess1 header values with the body to sendRequest.Post2API. Post2API's string result is returned.
 * Any exception along the way becomes a string reply instead of propagating.
 */
using LorraTia.Common;
using Nancy;
using Nancy.Extensions;
using Newtonsoft.Json.Linq;
using ixtevex.client.Utilities;
using System;
using System.Threading.Tasks;

namespace ixtevex.client.Modules {
    public partial class GenericModule : NancyModule {

        /// <summary>
        /// Handles a route with a domain and three parameter segments, and returns the backend's
        /// reply string as it is.
        /// </summary>
        public async Task<string> Post_ZalsaLixAPI_Param3(dynamic arg) {

            try {

                log.Log(new LorraTia.Common.Models.LogValue {
                    logLevelOfMsg = LorraTia.Common.LogLevel.DEBUG
                    , logLevelOfLogger = LorraTia.Common.LogLevel.INFO
                    , message = stringUtils.GetCurrentMethodForAsync()
                                    + " Start Client Module. " + Request.Path
                });

                string domain = arg.domain;
                string param1 = arg.param1;
                string param2 = arg.param2;
                string param3 = arg.param3;
                string uid = arg.uid;
                
                
                // submitted content
                string textContent = Context.Request.Body.AsString();

                dynamic jbody = JObject.Parse(textContent);
                // Only the IncomingRequest property is forwarded, re-serialized to JSON text. A
                // body that is not valid JSON makes JObject.Parse throw, and the catch below
                // handles it.
                string contentBody = jbody.IncomingRequest.ToString();

                var hdr = (sendRequest.getHeaderValue(Context.Request.Headers));
                // Segments are joined without escaping. For domain x and params a, b and c, the
                // target is webApiBaseUrl followed by /api/x/a/b/c.
                var url = webApiBaseUrl + "/api/" + domain + "/" + param1 + "/" + param2 + "/" + param3;

                // A malformed URL makes this constructor throw a UriFormatException, which is
                // caught below.
                Uri uri = new Uri(url);

                // The end entry is logged before the backend call runs, so it does not mean the
                // forward succeeded.
                log.Log(new LorraTia.Common.Models.LogValue {
                    logLevelOfMsg = LorraTia.Common.LogLevel.DEBUG
                    , logLevelOfLogger = LorraTia.Common.LogLevel.INFO
                    , message = stringUtils.GetCurrentMethodForAsync()
                                + " End Client Module. " + Request.Path
                });

                // The Auth1 and Sess1 values read from the incoming headers are passed on together
                // with the extracted body.
                return await sendRequest.Post2API(hdr["Auth1"]
                                                    , hdr["Sess1"]
                                                    , webApiBaseUrl
                                                    , uri, contentBody);
            }
            catch (Exception exception) {

                // A failure in parsing, URL building or the post ends here, and the handler
                // returns ProcessException's string instead of throwing.
                return new JSResponse<string>().ProcessException(exception);
            }
        }

        /// <summary>
        /// Follows the same flow as the three-segment handler, with param4 added as a fifth path
        /// segment after the domain.
        /// </summary>
        public async Task<string> Post_ZalsaLixAPI_Param4(dynamic arg) {

            try {

                log.Log(new LorraTia.Common.Models.LogValue {
                    logLevelOfMsg = LorraTia.Common.LogLevel.DEBUG
                    , logLevelOfLogger = LorraTia.Common.LogLevel.INFO
                    , message = stringUtils.GetCurrentMethodForAsync()
                                    + " Start Client Module. " + Request.Path
                });

                string domain = arg.domain;
                string param1 = arg.param1;
                string param2 = arg.param2;
                string param3 = arg.param3;
                string param4 = arg.param4;
                string uid = arg.uid;


                // submitted content
                string textContent = Context.Request.Body.AsString();

                dynamic jbody = JObject.Parse(textContent);
                string contentBody = jbody.IncomingRequest.ToString();
                
                var hdr = (sendRequest.getHeaderValue(Context.Request.Headers));
                // For domain x and params a, b, c and d, the target is webApiBaseUrl followed by
                // /api/x/a/b/c/d.
                var url = webApiBaseUrl + "/api/" + domain + "/" + param1 + "/" + param2 + "/" + param3 + "/" + param4;

                Uri uri = new Uri(url);

                log.Log(new LorraTia.Common.Models.LogValue {
                    logLevelOfMsg = LorraTia.Common.LogLevel.DEBUG
                    , logLevelOfLogger = LorraTia.Common.LogLevel.INFO
                    , message = stringUtils.GetCurrentMethodForAsync()
                                + " End Client Module. " + Request.Path
                });

                return await sendRequest.Post2API(hdr["Auth1"]
                                                    , hdr["Sess1"]
                                                    , webApiBaseUrl
                                                    , uri, contentBody);
            }
            catch (Exception exception) {

                return new JSResponse<string>().ProcessException(exception);
            }
        }
    }
}
