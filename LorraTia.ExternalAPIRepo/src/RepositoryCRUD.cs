/*
 * Extends the read-only Repository with writes: POST, PUT, PATCH and DELETE with JSON bodies, plus
 * a binary POST for file packages. Each public method serializes its entity with Json.NET and
 * hands the string to a private static sender. It then logs the returned body and parses it into
 * the requested type. The senders repeat the base class's two-pass pattern. They send with the
 * bearer token from Settings; on a first 401 they fetch a new token through the shared static
 * authorizationService and send again. Any other failure becomes an APIException. Because the
 * token lives in the caller's Settings, a refresh here also serves later reads and writes.
 */
using System;
using System.Net;
using System.Text;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

using Newtonsoft.Json;
using LorraTia.ExternalAPIRepo.RemoteAPI.Models;
using LorraTia.ExternalAPIRepo.RemoteAPI.Services;

namespace LorraTia.ExternalAPIRepo
{
    /// <summary>
    /// Handles CRUD (Create Read Update Delete)
    /// </summary>
    public class RepositoryCRUD : Repository, IRepositoryCRUD
    {
        /// <summary>
        /// Passes the service to the base constructor, which stores it in the static property that
        /// the static senders below rely on.
        /// </summary>
        public RepositoryCRUD(IAuthorizationService _authorizationService): base(_authorizationService)
        {

        }
        public async Task<string> AddAsync<T>(T entity, string requestUri, Settings settings, ILog log = null)
        {
            // The reply must be JSON that converts to a string, such as a quoted id. A JSON object
            // in the body makes the final parse throw, even though the POST already succeeded.
            var jsonContent = JsonConvert.SerializeObject(entity);
            // HttpPostAsyncJson throws an APIException for any failed status, so the lines after
            // it run only on success.
            var responseBody = await HttpPostAsyncJson(requestUri, jsonContent, settings, log);

            log?.Write($"POST Result " + responseBody);

            // some return id
            return JsonConvert.DeserializeObject<string>(responseBody);
        }

        /// <summary>
        /// Works like AddAsync&lt;T&gt; but parses the reply as EntityOut, so the caller's type
        /// argument sets the expected response shape.
        /// </summary>
        public async Task<EntityOut> AddAsync<EntityIn, EntityOut>(EntityIn entity, string requestUri, Settings settings, ILog log = null)
        {
            var jsonContent = JsonConvert.SerializeObject(entity);
            var responseBody = await HttpPostAsyncJson(requestUri, jsonContent, settings, log);

            log?.Write($"POST Result " + responseBody);

            // some return id
            return JsonConvert.DeserializeObject<EntityOut>(responseBody);
        }

        /// <summary>
        /// Deletes an object in the API
        /// </summary>
        /// <param name="requestUri"></param>
        /// <param name="settings"></param>
        /// <returns></returns>
        public async Task<HttpStatusCode> DeleteAsync(string requestUri, Settings settings, ILog log = null)
        {
            // Starts at the default value, numeric 0, and is overwritten by the callback after
            // each response, including a 401 that comes before a retry.
            HttpStatusCode statusCode = default(HttpStatusCode);
            // The lambda lets the static sender report status codes back into this local, because
            // the sender itself returns only the body text.
            var responseBody = await HttpDeleteAsync(requestUri, settings, log, s => statusCode = s);

            log?.Write($"DEL Result " + responseBody);

            // The parsed value is not kept. This line only affects the outcome by throwing when
            // the body is JSON that cannot become a string, such as an object.
            JsonConvert.DeserializeObject<string>(responseBody);
            // Returns the status code of the last response received.
            return statusCode;
        }

        /// <summary>
        /// Edits an object in the API
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="entity"></param>
        /// <param name="requestUri"></param>
        /// <param name="settings"></param>
        /// <returns></returns>
        public async Task EditAsync<T>(T entity, string requestUri, Settings settings, ILog log = null)
        {
            var content = JsonConvert.SerializeObject(entity);
            var responseBody = await HttpPutAsyncJson(requestUri, content, settings, log);

            log?.Write($"PUT Result " + responseBody);

            // As in DeleteAsync, the reply is parsed as a string and then dropped, so a successful
            // PUT whose body is a JSON object still ends in an exception.
            JsonConvert.DeserializeObject<string>(responseBody);
        }

        /// <summary>
        /// Sends the entity as a PATCH through HttpPatchAsyncJson. The reply is logged and then
        /// parsed as a string under the same rule as EditAsync&lt;T&gt;.
        /// </summary>
        public async Task PatchAsync<T>(T entity, string requestUri, Settings settings, ILog log = null)
        {
            var content = JsonConvert.SerializeObject(entity);
            var responseBody = await HttpPatchAsyncJson(requestUri, content, settings, log);

            log?.Write($"PATCH Result " + responseBody);

            JsonConvert.DeserializeObject<string>(responseBody);
        }

        public async Task<EntityOut> EditAsync<EntityIn, EntityOut>(EntityIn entity, string requestUri, Settings settings, ILog log = null)
        {
            try
            {
                var content = JsonConvert.SerializeObject(entity);
                var responseBody = await HttpPutAsyncJson(requestUri, content, settings, log);

                log?.Write($"PUT Result " + responseBody);

                // The reply is parsed as EntityOut; UserViewModelService uses this overload to get
                // a JSResponse<string> back. A body of JSON null gives the type's default value.
                return JsonConvert.DeserializeObject<EntityOut>(responseBody);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Posts a file to the doc assembly creation service
        /// </summary>
        /// <param name="id"></param>
        /// <param name="requestUri"></param>
        /// <param name="xbyte"></param>
        /// <param name="settings"></param>
        /// <returns></returns>
        public async Task<string> PostFilesAsync(Guid id, string requestUri, byte[] xbyte, Settings settings, ILog log = null)
        {
            // Returns the reply body as plain text, without parsing it.
            return await HttpPostFilesAsync(id, requestUri, xbyte, settings, log);
        }

        /// <summary>
        /// Send the post information as an HTTP POST method
        /// </summary>
        /// <param name="url"></param>
        /// <param name="jsonContent"></param>
        /// <returns></returns>
        private static async Task<string> HttpPostAsyncJson(string url, string jsonContent, Settings settings, ILog log = null)
        {
            // Each sender creates and disposes its own HttpClient per call, so headers set on it
            // stay within that call.
            using (System.Net.Http.HttpClient httpClient = new System.Net.Http.HttpClient())
            {
                // Pass 1 may end in a token refresh; pass 2 always returns or throws, so a request
                // goes out at most twice.
                int i = 1;
                while (i < 3)
                {
                    if (!string.IsNullOrWhiteSpace(settings.Token))
                    {
                        httpClient.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", settings.Token);
                    }

                    // A new content object is built on each pass, so the retry never sends content
                    // that the first request already used.
                    HttpContent content = new StringContent(jsonContent, Encoding.UTF8, "application/json");

                    log?.Write("POST " + url);
                    log?.Write("POST Content " + jsonContent);

                    HttpResponseMessage result = await httpClient.PostAsync(url, content);

                    log?.Write($"SUCCESS {result.IsSuccessStatusCode}");

                    // Only the first 401 refreshes the token. A second 401 is thrown as an
                    // APIException by the else branch.
                    if (result.StatusCode == HttpStatusCode.Unauthorized && i == 1)
                    {
                        log?.Write("Auth Problem, getting new token because it may have expired.");

                        // GetToken throws UnauthorizedAccessException when the token endpoint
                        // rejects the credentials, so no second POST is sent.
                        var token = await authorizationService.GetToken(settings,log);

                        settings.Token = token.access_token;

                        log?.Write("Second try, with new token.  GET " + url);
                    }
                    else
                    {
                        if (!result.IsSuccessStatusCode)
                        {
                            var resultContent = "";
                            var responseTask = ReadResponse(result);
                            if (responseTask != null)
                            {
                                // Blocks on ReadResponse, which returns an empty string rather
                                // than throwing, so the status error below is what reaches the
                                // caller.
                                resultContent = responseTask.Result;
                            }

                            log?.Write($"RESPONSE {result.StatusCode}: {result.ReasonPhrase}  {resultContent}");

                            // Always throws. For a 400 with reason "Bad Request", the message is
                            // "BadRequest: Bad Request  " and the body is kept in
                            // ResourceReferenceProperty.
                            Exceptions.ThrowAdvanceException(result.StatusCode + ": " + result.ReasonPhrase + "  ", resultContent);
                        }

                        // On success, the raw body text is returned, and parsing is left to the
                        // public caller.
                        return await result.Content.ReadAsStringAsync();

                    }
                    i++;
                }
                // Unreachable by the loop's logic; it exists because C# requires every path of the
                // method to end in a return or a throw.
                Exceptions.ThrowAdvanceException("Impossible Path taken", "");
                return null;
            }
        }

        /// <summary>
        /// Send the post information as an HTTP Put method
        /// </summary>
        /// <param name="url"></param>
        /// <param name="jsonContent"></param>
        /// <returns></returns>
        private static async Task<string> HttpPutAsyncJson(string url, string jsonContent, Settings settings, ILog log = null)
        {
            // Same two-pass flow as HttpPostAsyncJson, but the request is sent with PUT.
            using (System.Net.Http.HttpClient httpClient = new System.Net.Http.HttpClient())
            {
                int i = 1;
                while (i < 3)
                {
                    if (!string.IsNullOrWhiteSpace(settings.Token))
                    {
                        httpClient.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", settings.Token);
                    }

                    HttpContent content = new StringContent(jsonContent, Encoding.UTF8, "application/json");

                    // Replacing the content type drops the charset=utf-8 parameter that
                    // StringContent added. The request then declares plain application/json while
                    // the body stays UTF-8 encoded.
                    content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

                    log?.Write("PUT " + url);
                    log?.Write("PUT Content " + jsonContent);

                    HttpResponseMessage result = await httpClient.PutAsync(url, content);

                    log?.Write($"SUCCESS {result.IsSuccessStatusCode}");

                    if (result.StatusCode == HttpStatusCode.Unauthorized && i == 1)
                    {
                        log?.Write("Auth Problem, getting new token because it may have expired.");

                        // A rejected token request throws here and ends the call before a second
                        // PUT is sent.
                        var token = await authorizationService.GetToken(settings, log);

                        settings.Token = token.access_token;

                        log?.Write("Second try, with new token.  GET " + url);
                    }
                    else
                    {
                        if (!result.IsSuccessStatusCode)
                        {
                            var resultContent = "";
                            var responseTask = ReadResponse(result);
                            if (responseTask != null)
                            {
                                resultContent = responseTask.Result;
                            }

                            log?.Write($"RESPONSE {result.StatusCode}: {result.ReasonPhrase}  {resultContent}");

                            // Always throws, with the status summary as the message and the body
                            // in ResourceReferenceProperty.
                            Exceptions.ThrowAdvanceException(result.StatusCode + ": " + result.ReasonPhrase + "  ", resultContent);
                        }

                        return await result.Content.ReadAsStringAsync();
                    }
                    i++;
                }
                Exceptions.ThrowAdvanceException("Impossible Path taken", "");
                return null;
            }
        }
        /// <summary>
        /// Send the patch information as an HTTP Patch method
        /// </summary>
        /// <param name="url"></param>
        /// <param name="jsonContent"></param>
        /// <returns></returns>
        private static async Task<string> HttpPatchAsyncJson(string url, string jsonContent, Settings settings, ILog log = null)
        {
            using (System.Net.Http.HttpClient httpClient = new System.Net.Http.HttpClient())
            {
                int i = 1;
                while (i < 3)
                {
                    // The PATCH goes through SendAsync with a hand-built HttpRequestMessage. A new
                    // message is created on each pass because HttpClient refuses to send the same
                    // request message twice.
                    var patch = new HttpMethod("PATCH");
                    var request = new HttpRequestMessage(patch, url)
                    {
                        Content = new StringContent(jsonContent, Encoding.UTF8, "application/json")
                    };

                    if (!string.IsNullOrWhiteSpace(settings.Token))
                    {
                        // The token is set on the client's default headers, not on the request, so
                        // a token stored by a refresh applies when the next pass sends its new
                        // message.
                        httpClient.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", settings.Token);
                    }

                    log?.Write("PATCH " + url);
                    log?.Write("PATCH Content " + jsonContent);

                    HttpResponseMessage result = await httpClient.SendAsync(request);

                    log?.Write($"SUCCESS {result.IsSuccessStatusCode}");

                    if (result.StatusCode == HttpStatusCode.Unauthorized && i == 1)
                    {
                        log?.Write("Auth Problem, getting new token because it may have expired.");

                        var token = await authorizationService.GetToken(settings, log);

                        settings.Token = token.access_token;

                        log?.Write("Second try, with new token.  GET " + url);
                    }
                    else
                    {
                        if (!result.IsSuccessStatusCode)
                        {
                            var resultContent = "";
                            var responseTask = ReadResponse(result);
                            if (responseTask != null)
                            {
                                resultContent = responseTask.Result;
                            }
                            log?.Write($"RESPONSE {result.StatusCode}: {result.ReasonPhrase}  {resultContent}");

                            // Always throws with the status summary and the body, as in the other
                            // senders.
                            Exceptions.ThrowAdvanceException(result.StatusCode + ": " + result.ReasonPhrase + "  ", resultContent);
                        }

                        // A successful PATCH reply is returned as text for PatchAsync to check.
                        return await result.Content.ReadAsStringAsync();
                    }
                    i++;
                }
                Exceptions.ThrowAdvanceException("Impossible Path taken", "");
                return null;
            }
        }

        /// <summary>
        /// Send the delete request as an HTTP Delete method
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        private static async Task<string> HttpDeleteAsync(string url, Settings settings, ILog log = null, Action<HttpStatusCode> onStatus = null)
        {

            using (System.Net.Http.HttpClient httpClient = new System.Net.Http.HttpClient())
            {
                int i = 1;
                while (i < 3)
                {
                    // As in the other JSON senders, the header is reassigned on each pass so that
                    // a refreshed token is used on the retry.
                    if (!string.IsNullOrWhiteSpace(settings.Token))
                    {
                        httpClient.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", settings.Token);
                    }

                    log?.Write("DEL " + url);

                    HttpResponseMessage result = await httpClient.DeleteAsync(url);
                    // Reports the status before any branching, including a first 401 that leads to
                    // a retry. A failed second pass still reports its status before the throw
                    // below.
                    onStatus?.Invoke(result.StatusCode);

                    log?.Write($"SUCCESS {result.IsSuccessStatusCode}");

                    if (result.StatusCode == HttpStatusCode.Unauthorized && i == 1)
                    {
                        log?.Write("Auth Problem, getting new token because it may have expired.");

                        var token = await authorizationService.GetToken(settings, log);

                        settings.Token = token.access_token;

                        log?.Write("Second try, with new token.  GET " + url);
                    }
                    else
                    {
                        if (!result.IsSuccessStatusCode)
                        {
                            var resultContent = "";
                            var responseTask = ReadResponse(result);
                            if (responseTask != null)
                            {
                                resultContent = responseTask.Result;
                            }

                            log?.Write($"RESPONSE {result.StatusCode}: {result.ReasonPhrase}  {resultContent}");

                            Exceptions.ThrowAdvanceException(result.StatusCode + ": " + result.ReasonPhrase + "  ", resultContent);
                        }

                        // Returns the body text, which DeleteAsync then parses as a string.
                        return await result.Content.ReadAsStringAsync();
                    }
                    i++;
                }
                Exceptions.ThrowAdvanceException("Impossible Path taken", "");
                return null;
            }
        }


        /// <summary>
        /// Send the post information as an HTTP POST method
        /// </summary>
        /// <param name="id"></param>
        /// <param name="url"></param>
        /// <param name="xbyte"></param>
        /// <returns></returns>
        private async Task<string> HttpPostFilesAsync(Guid id, string url, byte[] xbyte, Settings settings, ILog log = null)
        {
            using (System.Net.Http.HttpClient httpClient = new System.Net.Http.HttpClient())
            {
                // The header is set once before the loop, so the refresh branch below sets it
                // again; without that, the retry would resend the expired token.
                if (!string.IsNullOrWhiteSpace(settings.Token))
                {
                    httpClient.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", settings.Token);
                }

                log?.Write("GET FILE " + url);

                int i = 1;
                while (i < 3)
                {
                    // Built on each pass because the first attempt's content has already been
                    // sent. The content type is a fixed vendor media type.
                    var byteArrayContent = new ByteArrayContent(xbyte);
                    byteArrayContent.Headers.ContentType = new MediaTypeHeaderValue("application/vnd.hotdocs.templatepackage.v1");

                    // This using disposes each response at the end of its pass. On success, the
                    // body is read inside the block, before disposal.
                    using (HttpResponseMessage response = await httpClient.PostAsync(url, byteArrayContent))
                    {
                        log?.Write($"SUCCESS {response.IsSuccessStatusCode}");

                        if (response.StatusCode == HttpStatusCode.Unauthorized && i == 1)
                        {
                            log?.Write("Auth Problem, getting new token because it may have expired.");

                            var token = await authorizationService.GetToken(settings, log);

                            settings.Token = token.access_token;

                            if (!string.IsNullOrWhiteSpace(settings.Token))
                            {
                                httpClient.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", settings.Token);
                            }
                            log?.Write("Second try, with new token.  GET " + url);
                        }
                        else
                        {
                            if (!response.IsSuccessStatusCode)
                            {
                                var resultContent = "";
                                var responseTask = ReadResponse(response);
                                if (responseTask != null)
                                {
                                    resultContent = responseTask.Result;
                                }

                                log?.Write($"RESPONSE {response.StatusCode}: {response.ReasonPhrase}  {resultContent}");

                                Exceptions.ThrowAdvanceException(response.StatusCode + ": " + response.ReasonPhrase + "  ", resultContent);
                            }

                            // The request content is no longer needed once a successful response
                            // has arrived, so it is disposed before the body is read.
                            byteArrayContent.Dispose();
                            return await response.Content.ReadAsStringAsync();
                        }
                    }
                    i++;
                }
                // Not reached in practice, because the second pass always returns or throws.
                Exceptions.ThrowAdvanceException("Impossible Path taken", "");
                return null;
            }
        }
        /// <summary>
        /// Reads the response if there is any
        /// </summary>
        /// <param name="response"></param>
        /// <returns></returns>
        internal static async Task<string> ReadResponse(HttpResponseMessage response)
        {
            // Same logic as Repository.ReadResponse. Declaring it here hides the inherited method,
            // so calls inside RepositoryCRUD resolve to this copy. Any read failure yields an
            // empty string.
            try
            {
                return await response.Content.ReadAsStringAsync();
            }
            catch
            {
                return "";
            }
        }
    }
}
