/*
 * Sends authenticated requests to a remote API on behalf of the client module and returns each
 * response body as a string. Each public call creates and disposes its own HttpClient with a
 * five-minute timeout. It applies headers through setHeaders or setHeadersforDocument (Post2OAuthI
 * applies none), logs a start line, sends the request, then logs success or failure. Success and
 * failure both come back as a string: the body on success, and on failure the body or the literal
 * "API Error", so callers must inspect the content to tell them apart. Exceptions from the send
 * itself, such as timeouts or connection failures, are not caught and reach the caller.
 */
using LorraTia.Common;
using LorraTia.Common.Models;
using Newtonsoft.Json;
using ixtevex.service.model;
using Nancy;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Net;

namespace ixtevex.client.Utilities
{
    public class SendRequest
    {
        Logger log = Logger.Instance;
        StringUtils stringUtils = new StringUtils();
        /// <summary>
        /// The value is in minutes: TimeSpan.FromMinutes(5) gives each request up to five minutes
        /// before HttpClient cancels it with a TaskCanceledException.
        /// </summary>
        int httpTimeOut = 5;

        /// <summary>
        /// Issues a GET to uri after setHeaders has pointed the client at baseUrl. An absolute uri
        /// uses its own host, while a relative one resolves against baseUrl. With a base ending in
        /// "/api/", uri "v1/x" resolves to ".../api/v1/x". Without the trailing slash, "/api" is
        /// replaced and the result is ".../v1/x".
        /// </summary>
        public async Task<string> Get2API(string token, string session, string baseUrl, Uri uri)
        {
            log.Log(new LogValue { logLevelOfMsg = LogLevel.ERROR, logLevelOfLogger = LogLevel.INFO, message = stringUtils.GetCurrentMethodForAsync(nameof(Get2API)) + " Start API call from within Client Module. " + uri?.ToString() });

            using (HttpClient client = new HttpClient())
            {
                client.Timeout = TimeSpan.FromMinutes(httpTimeOut);
                setHeaders(client, token, session, baseUrl);

                // The response and its body are awaited inside the using block, so the body is
                // fully read before the client is disposed.
                HttpResponseMessage response = await client.GetAsync(uri);
                // IsSuccessStatusCode is true only for status codes 200 to 299; every other status
                // takes the failure branch.
                if (response.IsSuccessStatusCode)
                {
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.ERROR, logLevelOfLogger = LogLevel.INFO, message = stringUtils.GetCurrentMethodForAsync(nameof(Get2API)) + " API call from within Client Module Success. " + uri?.ToString() });

                    return await response.Content.ReadAsStringAsync();
                }
                else
                {
                    string error = await response.Content.ReadAsStringAsync();
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.ERROR, logLevelOfLogger = LogLevel.INFO, message = stringUtils.GetCurrentMethodForAsync(nameof(Get2API)) + " API call from within Client Module Fail. . " + uri?.ToString() + (string.IsNullOrWhiteSpace(error) ? "" : "API Error: " + error) });

                    // A blank error body becomes the literal "API Error", so a failure never
                    // returns an empty string. A non-blank body is passed through unchanged, so a
                    // JSON error payload arrives in the same form as a successful result.
                    return string.IsNullOrWhiteSpace(error) ? "API Error" : error;
                }
            }
        }

        /// <summary>
        /// Follows the same flow as Get2API with one added header. The header goes on the
        /// DefaultRequestHeaders of this call's own client, so no other request carries it.
        /// </summary>
        public async Task<string> Get2APIForDownloadPreFlight(string token, string session, string baseUrl, Uri uri)
        {
            log.Log(new LogValue { logLevelOfMsg = LogLevel.ERROR, logLevelOfLogger = LogLevel.INFO, message = stringUtils.GetCurrentMethodForAsync(nameof(Get2APIForDownloadPreFlight)) + " Start API call from within Client Module. " + uri?.ToString() });

            using (HttpClient client = new HttpClient())
            {
                client.Timeout = TimeSpan.FromMinutes(httpTimeOut);
                setHeaders(client, token, session, baseUrl);
                //to signal the 3.0 middleware to go to azure for file.
                client.DefaultRequestHeaders.Add("StorageType", "AzureBlob");

                HttpResponseMessage response = await client.GetAsync(uri);
                if (response.IsSuccessStatusCode)
                {
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.ERROR, logLevelOfLogger = LogLevel.INFO, message = stringUtils.GetCurrentMethodForAsync(nameof(Get2APIForDownloadPreFlight)) + " API call from within Client Module Success. " + uri?.ToString() });

                    return await response.Content.ReadAsStringAsync();
                }
                else
                {
                    string error = await response.Content.ReadAsStringAsync();
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.ERROR, logLevelOfLogger = LogLevel.INFO, message = stringUtils.GetCurrentMethodForAsync(nameof(Get2APIForDownloadPreFlight)) + " API call from within Client Module Fail. . " + uri?.ToString() + (string.IsNullOrWhiteSpace(error) ? "" : "API Error: " + error) });

                    return string.IsNullOrWhiteSpace(error) ? "API Error" : error;
                }
            }
        }

        /// <summary>
        /// Sends contentBody with PUT as UTF-8 application/json text. contentBody must not be null,
        /// since the StringContent constructor throws ArgumentNullException for null.
        /// </summary>
        public async Task<string> Put2API(string token, string session, string baseUrl, Uri uri, string contentBody)
        {
            log.Log(new LogValue { logLevelOfMsg = LogLevel.ERROR, logLevelOfLogger = LogLevel.INFO, message = stringUtils.GetCurrentMethodForAsync(nameof(Put2API)) + " Start API call from within Client Module. " + uri?.ToString() });

            using (HttpClient client = new HttpClient())
            {
                client.Timeout = TimeSpan.FromMinutes(httpTimeOut);
                setHeaders(client, token, session, baseUrl);

                // StringContent with these arguments sets Content-Type to "application/json;
                // charset=utf-8". No serialisation happens here, so the text must already be JSON.
                HttpContent httpContent = new StringContent(contentBody, Encoding.UTF8, "application/json");
                HttpResponseMessage response = await client.PutAsync(uri, httpContent);

                if (response.IsSuccessStatusCode)
                {
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.ERROR, logLevelOfLogger = LogLevel.INFO, message = stringUtils.GetCurrentMethodForAsync(nameof(Put2API)) + " API call from within Client Module Success. " + uri?.ToString() });

                    return await response.Content.ReadAsStringAsync();
                }
                else
                {
                    string error = await response.Content.ReadAsStringAsync();
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.ERROR, logLevelOfLogger = LogLevel.INFO, message = stringUtils.GetCurrentMethodForAsync(nameof(Put2API)) + " API call from within Client Module Fail. . " + uri?.ToString() + (string.IsNullOrWhiteSpace(error) ? "" : "API Error: " + error) });

                    return string.IsNullOrWhiteSpace(error) ? "API Error" : error;
                }
            }
        }

        /// <summary>
        /// Same flow as Put2API, but with POST. The caller supplies the JSON text, and the result
        /// rules are the same: the body on success, or the body or "API Error" on failure.
        /// </summary>
        public async Task<string> Post2API(string token, string session, string baseUrl, Uri uri, string contentBody)
        {
            log.Log(new LogValue { logLevelOfMsg = LogLevel.ERROR, logLevelOfLogger = LogLevel.INFO, message = stringUtils.GetCurrentMethodForAsync(nameof(Post2API)) + " Start API call from within Client Module. " + uri?.ToString() });

            using (HttpClient client = new HttpClient())
            {
                client.Timeout = TimeSpan.FromMinutes(httpTimeOut);
                setHeaders(client, token, session, baseUrl);

                HttpContent httpContent = new StringContent(contentBody, Encoding.UTF8, "application/json");
                HttpResponseMessage response = await client.PostAsync(uri, httpContent);

                if (response.IsSuccessStatusCode)
                {
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.ERROR, logLevelOfLogger = LogLevel.INFO, message = stringUtils.GetCurrentMethodForAsync(nameof(Post2API)) + " API call from within Client Module Success. " + uri?.ToString() });

                    return await response.Content.ReadAsStringAsync();
                }
                else
                {
                    string error = await response.Content.ReadAsStringAsync();
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.ERROR, logLevelOfLogger = LogLevel.INFO, message = stringUtils.GetCurrentMethodForAsync(nameof(Post2API)) + " API call from within Client Module Fail. . " + uri?.ToString() + (string.IsNullOrWhiteSpace(error) ? "" : "API Error: " + error) });

                    return string.IsNullOrWhiteSpace(error) ? "API Error" : error;
                }
            }
        }

        /// <summary>
        /// Sends DELETE with no request body, although any response body is still read and
        /// returned. A success with an empty body returns an empty string, because only the failure
        /// branch substitutes "API Error".
        /// </summary>
        public async Task<string> Delete2API(string token, string session, string baseUrl, Uri uri)
        {
            log.Log(new LogValue { logLevelOfMsg = LogLevel.ERROR, logLevelOfLogger = LogLevel.INFO, message = stringUtils.GetCurrentMethodForAsync(nameof(Delete2API)) + " Start API call from within Client Module. " + uri?.ToString() });

            using (HttpClient client = new HttpClient())
            {
                client.Timeout = TimeSpan.FromMinutes(httpTimeOut);
                setHeaders(client, token, session, baseUrl);

                HttpResponseMessage response = await client.DeleteAsync(uri);

                if (response.IsSuccessStatusCode)
                {
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.ERROR, logLevelOfLogger = LogLevel.INFO, message = stringUtils.GetCurrentMethodForAsync(nameof(Delete2API)) + " API call from within Client Module Success. " + uri?.ToString() });

                    return await response.Content.ReadAsStringAsync();
                }
                else
                {
                    string error = await response.Content.ReadAsStringAsync();
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.ERROR, logLevelOfLogger = LogLevel.INFO, message = stringUtils.GetCurrentMethodForAsync(nameof(Delete2API)) + " API call from within Client Module Fail. . " + uri?.ToString() + (string.IsNullOrWhiteSpace(error) ? "" : "API Error: " + error) });

                    return string.IsNullOrWhiteSpace(error) ? "API Error" : error;
                }
            }
        }


        /// <summary>
        /// Builds the PATCH request by hand as an HttpRequestMessage with a custom HttpMethod and
        /// sends it through SendAsync, rather than through a verb-specific helper.
        /// </summary>
        public async Task<string> Patch2API(string token, string session, string baseUrl, Uri uri, string contentBody)
        {
            log.Log(new LogValue { logLevelOfMsg = LogLevel.ERROR, logLevelOfLogger = LogLevel.INFO, message = stringUtils.GetCurrentMethodForAsync(nameof(Patch2API)) + " Start API call from within Client Module. " + uri?.ToString() });

            using (HttpClient client = new HttpClient())
            {
                client.Timeout = TimeSpan.FromMinutes(httpTimeOut);

                var httpVerb = new HttpMethod("PATCH");

                HttpContent httpContent = new StringContent(contentBody, Encoding.UTF8, "application/json");
                HttpRequestMessage httpRequestMessage = new HttpRequestMessage(httpVerb, uri) { Content = httpContent };

                // Setting the headers after the message is built still works, because
                // DefaultRequestHeaders are merged into the message when SendAsync runs.
                setHeaders(client, token, session, baseUrl);

                HttpResponseMessage response = await client.SendAsync(httpRequestMessage);

                if (response.IsSuccessStatusCode)
                {
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.ERROR, logLevelOfLogger = LogLevel.INFO, message = stringUtils.GetCurrentMethodForAsync(nameof(Patch2API)) + " API call from within Client Module Success. " + uri?.ToString() });

                    return await response.Content.ReadAsStringAsync();
                }
                else
                {
                    string error = await response.Content.ReadAsStringAsync();
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.ERROR, logLevelOfLogger = LogLevel.INFO, message = stringUtils.GetCurrentMethodForAsync(nameof(Patch2API)) + " API call from within Client Module Fail. . " + uri?.ToString() + (string.IsNullOrWhiteSpace(error) ? "" : "API Error: " + error) });

                    return string.IsNullOrWhiteSpace(error) ? "API Error" : error;
                }
            }
        }

        /// <summary>
        /// Uploads one chunk of a document. The chunk's start and end positions and the matter and
        /// contact ids travel as request headers set by setHeadersforDocument, not in the body.
        /// startPos and endPos are sent exactly as the caller formats them. Unlike
        /// PostDocument2API_End, this call adds no StorageType header.
        /// </summary>
        public async Task<string> PostDocument2API(string token, string session, string baseUrl, Uri uri, byte[] chunkBytes, string startPos, string endPos, string matter, string contact)
        {
            log.Log(new LogValue { logLevelOfMsg = LogLevel.ERROR, logLevelOfLogger = LogLevel.INFO, message = stringUtils.GetCurrentMethodForAsync(nameof(PostDocument2API)) + " Start API call from within Client Module. " + uri?.ToString() });

            using (HttpClient client = new HttpClient())
            {
                client.Timeout = TimeSpan.FromMinutes(httpTimeOut);

                using (var formData = new MultipartFormDataContent())
                {
                    setHeadersforDocument(client, token, session, baseUrl, startPos,  endPos,  matter, contact);

                    HttpContent bytesContent = new ByteArrayContent(chunkBytes);
                    formData.Add(bytesContent, "image", "test");

                    HttpResponseMessage response = await client.PostAsync(uri, bytesContent);

                    if (response.IsSuccessStatusCode)
                    {
                        log.Log(new LogValue { logLevelOfMsg = LogLevel.ERROR, logLevelOfLogger = LogLevel.INFO, message = stringUtils.GetCurrentMethodForAsync(nameof(PostDocument2API)) + " API call from within Client Module Success. " + uri?.ToString() });

                        return await response.Content.ReadAsStringAsync();
                    }
                    else
                    {
                        string error = await response.Content.ReadAsStringAsync();
                        log.Log(new LogValue { logLevelOfMsg = LogLevel.ERROR, logLevelOfLogger = LogLevel.INFO, message = stringUtils.GetCurrentMethodForAsync(nameof(PostDocument2API)) + " API call from within Client Module Fail. . " + uri?.ToString() + (string.IsNullOrWhiteSpace(error) ? "" : "API Error: " + error) });

                        return string.IsNullOrWhiteSpace(error) ? "API Error" : error;
                    }
                }
            }
        }

        /// <summary>
        /// Finishes a document upload by posting documentUpdateEnd, serialised with Json.NET, as
        /// the JSON body. It also adds the same StorageType header that the download pre-flight
        /// sends.
        /// </summary>
        public async Task<string> PostDocument2API_End(string token, string session, string baseUrl, Uri uri, DocumentUpdateEnd documentUpdateEnd)
        {
            log.Log(new LogValue { logLevelOfMsg = LogLevel.ERROR, logLevelOfLogger = LogLevel.INFO, message = stringUtils.GetCurrentMethodForAsync(nameof(PostDocument2API_End)) + " Start API call from within Client Module. " + uri?.ToString() });

            using (HttpClient client = new HttpClient())
            {
                client.Timeout = TimeSpan.FromMinutes(httpTimeOut);

                using (var formData = new MultipartFormDataContent())
                {
                    setHeaders(client, token, session, baseUrl);
                    var contentBody = JsonConvert.SerializeObject(documentUpdateEnd);

                    // This header is added after setHeaders, so the request carries the session,
                    // bearer and StorageType headers together.
                    client.DefaultRequestHeaders.Add("StorageType", "AzureBlob");
                    HttpContent httpContent = new StringContent(contentBody, Encoding.UTF8, "application/json");
                    HttpResponseMessage response = await client.PostAsync(uri, httpContent);

                    if (response.IsSuccessStatusCode)
                    {
                        log.Log(new LogValue { logLevelOfMsg = LogLevel.ERROR, logLevelOfLogger = LogLevel.INFO, message = stringUtils.GetCurrentMethodForAsync(nameof(PostDocument2API_End)) + " API call from within Client Module Success. " + uri?.ToString() });

                        return await response.Content.ReadAsStringAsync();
                    }
                    else
                    {
                        string error = await response.Content.ReadAsStringAsync();
                        log.Log(new LogValue { logLevelOfMsg = LogLevel.ERROR, logLevelOfLogger = LogLevel.INFO, message = stringUtils.GetCurrentMethodForAsync(nameof(PostDocument2API_End)) + " API call from within Client Module Fail. . " + uri?.ToString() + (string.IsNullOrWhiteSpace(error) ? "" : "API Error: " + error) });

                        return string.IsNullOrWhiteSpace(error) ? "API Error" : error;
                    }
                }
            }
        }

        /// <summary>
        /// Posts to an authorisation endpoint without the session or bearer headers that the other
        /// calls add, and without setting BaseAddress. uri must therefore be absolute, or
        /// HttpClient throws InvalidOperationException.
        /// </summary>
        public async Task<string> Post2OAuthI(string baseUrl, Uri uri, string contentBody)
        {
            log.Log(new LogValue { logLevelOfMsg = LogLevel.ERROR, logLevelOfLogger = LogLevel.INFO, message = stringUtils.GetCurrentMethodForAsync(nameof(Post2OAuthI)) + " Start API call from within Client Module. " + uri?.ToString() });

            using (HttpClient client = new HttpClient())
            {
                client.Timeout = TimeSpan.FromMinutes(httpTimeOut);

                // The content type is form-urlencoded, so contentBody must already be encoded as
                // key=value pairs joined by "&".
                HttpContent httpContent = new StringContent(contentBody, Encoding.UTF8, "application/x-www-form-urlencoded");
                HttpResponseMessage response = await client.PostAsync(uri, httpContent);

                if (response.IsSuccessStatusCode)
                {
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.ERROR, logLevelOfLogger = LogLevel.INFO, message = stringUtils.GetCurrentMethodForAsync(nameof(Post2OAuthI)) + " API call from within Client Module Success. " + uri?.ToString() });

                    return await response.Content.ReadAsStringAsync();
                }
                else
                {
                    string error = await response.Content.ReadAsStringAsync();
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.ERROR, logLevelOfLogger = LogLevel.INFO, message = stringUtils.GetCurrentMethodForAsync(nameof(Post2OAuthI)) + " API call from within Client Module Fail. . " + uri?.ToString() + (string.IsNullOrWhiteSpace(error) ? "" : "API Error: " + error) });

                    return string.IsNullOrWhiteSpace(error) ? "API Error" : error;
                }
            }
        }

        /// <summary>
        /// Must run before the first send, because HttpClient does not allow BaseAddress to change
        /// once a request has started. baseUrl must be an absolute URI, or new Uri throws
        /// UriFormatException. Accept is reset to JSON only, and the session id goes in
        /// APISessionId.
        /// </summary>
        private void setHeaders(HttpClient client, string token, string session, string baseUrl)
        {
           client.BaseAddress = new Uri(baseUrl);
            client.DefaultRequestHeaders.Accept.Clear();
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            client.DefaultRequestHeaders.Add("APISessionId", session);
            // token must not be null, or Replace throws. Every occurrence of "Bearer " or "bearer
            // " is removed before the scheme is added back. "Bearer abc" and "abc" both end up as
            // "Authorization: Bearer abc", while another casing such as "BEARER abc" stays inside
            // the value.
            token = token.Replace("Bearer ", "");
            token = token.Replace("bearer ", "");
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
        }

        /// <summary>
        /// Sets the same base address, Accept, session and bearer handling as setHeaders, and adds
        /// StartPosition, EndPosition, MatterUid and ContactUid. The token stripping is repeated
        /// here, so a change to one method's token rules has to be made in both.
        /// </summary>
        private void setHeadersforDocument(HttpClient client, string token, string session, string baseUrl,string startPos, string endPos,string matter, string contact)
        {
            client.BaseAddress = new Uri(baseUrl);
            client.DefaultRequestHeaders.Accept.Clear();
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            client.DefaultRequestHeaders.Add("APISessionId", session);
            client.DefaultRequestHeaders.Add("StartPosition", startPos);
            client.DefaultRequestHeaders.Add("EndPosition", endPos);
            client.DefaultRequestHeaders.Add("MatterUid", matter);
            client.DefaultRequestHeaders.Add("ContactUid", contact);
            token = token.Replace("Bearer ", "");
            token = token.Replace("bearer ", "");
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
        }


        /// <summary>
        /// Flattens Nancy's RequestHeaders into a dictionary that keeps only the first value of
        /// each header, so a header with no values maps to null. Dictionary.Add throws
        /// ArgumentException if a key is repeated. The default comparer is case-sensitive, so names
        /// that differ only in case become separate entries.
        /// </summary>
        public Dictionary<string, string> getHeaderValue(RequestHeaders hdr)
        {
            Dictionary<string, string> keyValuePairs = new Dictionary<string, string>();

            foreach (KeyValuePair<string, IEnumerable<string>> item in hdr)
            {
                string key = item.Key;
                IEnumerable<string> values = item.Value;
                keyValuePairs.Add(key, values.FirstOrDefault());
            }

            return keyValuePairs;
        }
    }
}
