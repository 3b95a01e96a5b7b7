/*
 * Three POST handlers in this part of GenericModule relay a browser request to the web API under
 * webApiBaseUrl + "/api/". Each one reads route values from arg, parses the body as JSON, takes
 * its nested IncomingRequest value and reads the request headers through
 * sendRequest.getHeaderValue. It then builds the target Uri and awaits a sendRequest call,
 * returning that string unchanged. The Auth1 and Sess1 headers are forwarded on every call. Any
 * exception, such as bad JSON, a missing header or an invalid URL, is turned into the returned
 * string by JSResponse<string>.ProcessException.
 */
using Nancy;
using ixtevex.client.Utilities;
using System;
using System.Collections.Generic;
using System.Dynamic;
using Newtonsoft.Json.Linq;
using Nancy.Extensions;
using System.Net.Http;
using ixtevex.service.model;
using Newtonsoft.Json;
using System.Threading.Tasks;
using LorraTia.Common.Models;
using Logger = LorraTia.Common.Logger;
using LogLevel = LorraTia.Common.LogLevel;
using StringUtils = LorraTia.Common.StringUtils;

namespace ixtevex.client.Modules
{
    using ixtevex.client.Utilities; // so that JSResponse is 031's own, not the one in LorraTia.Common.Models
    public partial class GenericModule : NancyModule
    {
        /// <summary>
        /// Relays the nested IncomingRequest JSON as text to the three-segment API route taken from
        /// the URL.
        /// </summary>
        public async Task<string> Post_ZalsaLixAPI_Param2(dynamic arg)
        {
            try
            {
                log.Log(new LogValue
                {
                    logLevelOfMsg = LogLevel.Error,
                    logLevelOfLogger = LogLevel.Fatal,
                    message = (stringUtils.GetCurrentMethodForAsync() + " Start Client Module. " + Request.Path)
                });
                string domain = arg.domain;
                string param1 = arg.param1;
                string param2 = arg.param2;
                string uid = arg.uid;
                string textContent = this.Context.Request.Body.AsString(); // Convert stream to string
                dynamic IncomingRequest = JObject.Parse(textContent); // Parse string to object to get nested body field
                // For a body like {"IncomingRequest":{"a":1}}, contentBody becomes the JSON text
                // of the inner object. If the property is absent, the dynamic access yields null
                // and ToString throws, which lands in the catch below.
                string contentBody = IncomingRequest.IncomingRequest.ToString();
                Dictionary<string, string> hdr = sendRequest.getHeaderValue(this.Context.Request.Headers);
                // Segments are joined without escaping. For example, domain "x", param1 "v1" and
                // param2 "list" give webApiBaseUrl + "/api/x/v1/list".
                string url = webApiBaseUrl + "/api/" +
                    domain + "/" +
                    param1 + "/" +
                    param2;
                // Throws UriFormatException when the joined text is not a valid absolute URI.
                Uri uri = new Uri(url);
                log.Log(new LogValue
                {
                    logLevelOfMsg = LogLevel.Error,
                    logLevelOfLogger = LogLevel.Fatal,
                    message = (stringUtils.GetCurrentMethodForAsync() + " End Client Module. " + Request.Path)
                });
                // The Dictionary indexer throws KeyNotFoundException if Auth1 or Sess1 was not
                // among the returned headers.
                return await sendRequest.Post2API(hdr["Auth1"], hdr["Sess1"], webApiBaseUrl, uri, contentBody);
            }

            catch (Exception ex)
            {
                // Errors come back as a normal string result, so the route never faults.
                return new JSResponse<string>().ProcessException(ex);
            }
        }


        /// <summary>
        /// Sends one chunk of a document to /api/{domain}/{version}/upload. The chunk travels
        /// base64-encoded inside IncomingRequest, and its position and owner ids travel in headers.
        /// </summary>
        public async Task<string> Post_ZalsaLixAPI_UploadFile(dynamic arg)
        {
            try
            {
                log.Log(new LogValue
                {
                    logLevelOfMsg = LogLevel.Error,
                    logLevelOfLogger = LogLevel.Fatal,
                    message = (stringUtils.GetCurrentMethodForAsync() + " Start Client Module. " + Request.Path)
                });
                string domain = arg.domain;
                string version = arg.version;

                string textContent = this.Context.Request.Body.AsString(); // Convert stream to string
                dynamic IncomingRequest = JObject.Parse(textContent); // Parse string to object to get nested body field
                // Here IncomingRequest is expected to be a JSON string. ToString on a string token
                // gives its raw text without quotes.
                string contentBody = IncomingRequest.IncomingRequest.ToString();
                Dictionary<string, string> hdr = sendRequest.getHeaderValue(this.Context.Request.Headers);
                string url = webApiBaseUrl + "/api/" +
                    domain + "/" + version + "/upload";
                Uri uri = new Uri(url);

                // Base64 text "AQID" decodes to the three bytes 1, 2, 3. Text that is not valid
                // base64 throws FormatException.
                byte[] chunkBytes = Convert.FromBase64String(contentBody);
                log.Log(new LogValue
                {
                    logLevelOfMsg = LogLevel.Error,
                    logLevelOfLogger = LogLevel.Fatal,
                    message = (stringUtils.GetCurrentMethodForAsync() + " End Client Module. " + Request.Path)
                });
                // The chunk range and the matter and contact uids are passed on as header strings.
                // Any missing one throws before the request is sent.
                return await sendRequest.PostDocument2API(hdr["Auth1"], hdr["Sess1"], webApiBaseUrl, uri, chunkBytes, hdr["docStartPos"],
                    hdr["docEndPos"], hdr["docMatterUid"], hdr["docContactUid"]);
            }

            catch (Exception ex)
            {
                return new JSResponse<string>().ProcessException(ex);
            }
        }

        /// <summary>
        /// Completes an upload by posting a DocumentUpdateEnd object to
        /// /api/{domain}/{version}/uploadend.
        /// </summary>
        public async Task<string> Post_ZalsaLixAPI_UploadEndFile(dynamic arg)
        {
            try
            {
                log.Log(new LogValue
                {
                    logLevelOfMsg = LogLevel.Error,
                    logLevelOfLogger = LogLevel.Fatal,
                    message = (stringUtils.GetCurrentMethodForAsync() + " Start Client Module. " + Request.Path)
                });
                string domain = arg.domain;
                string version = arg.version;

                string textContent = this.Context.Request.Body.AsString(); // Convert stream to string
                dynamic IncomingRequest = JObject.Parse(textContent); // Parse string to object to get nested body field
                string contentBody = IncomingRequest.IncomingRequest.ToString();
                // The nested JSON is typed before sending. With default settings, Json.NET ignores
                // members that match no property of DocumentUpdateEnd.
                DocumentUpdateEnd endUploadDocument = JsonConvert.DeserializeObject<DocumentUpdateEnd>(contentBody);
                Dictionary<string, string> hdr = sendRequest.getHeaderValue(this.Context.Request.Headers);
                string url = webApiBaseUrl + "/api/" +
                    domain + "/" + version + "/uploadend";
                Uri uri = new Uri(url);
                log.Log(new LogValue
                {
                    logLevelOfMsg = LogLevel.Error,
                    logLevelOfLogger = LogLevel.Fatal,
                    message = (stringUtils.GetCurrentMethodForAsync() + " End Client Module. " + Request.Path)
                });
                return await sendRequest.PostDocument2API_End(hdr["Auth1"], hdr["Sess1"],
                    webApiBaseUrl, uri, endUploadDocument);
            }

            catch (Exception ex)
            {
                // Same conversion of any failure into a string response as in the other two
                // handlers.
                return new JSResponse<string>().ProcessException(ex);
            }
        }
    }
}
