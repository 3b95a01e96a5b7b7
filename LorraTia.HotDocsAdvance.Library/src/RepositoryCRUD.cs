/*
 * Adds POST, PUT, PATCH, DELETE and binary upload to the GET methods inherited from Repository.
 * Each public method serializes its entity to JSON with Json.NET, passes it to a helper that owns
 * a fresh HttpClient, and parses the text that comes back. Every helper uses the same two-pass
 * loop as Repository: a 401 on the first pass fetches a new token from
 * AuthorizationService.GetTokenUsingServicePrincipal and repeats the request once. Any other
 * failing status is passed, with its body, to Exceptions.ThrowAdvanceException.
 */
using Newtonsoft.Json;
using System;
using System.IO;

using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace LorraTia.HotDocsAdvance.Library
{
    /// <summary>
    /// Declares its own static ReadResponse, with the same signature as the one in Repository, so
    /// calls inside this class bind to this copy.
    /// </summary>
    internal class RepositoryCRUD : Repository, IRepositoryCRUD
    {
        /// <summary>
        /// The response body is parsed as a JSON string, so the API must answer with a quoted
        /// value: a body of "abc" in quotes returns abc.
        /// </summary>
        public async Task<string> AddAsync<T>(T entity, string requestUri, Settings settings, string token, ILog log = null)
        {
            var payload = JsonConvert.SerializeObject(entity);
            var response = await HttpPostAsyncJson(requestUri, payload, settings, token, log);
            log?.Write("POST Result " + response);
            return JsonConvert.DeserializeObject<string>(response);
        }

        /// <summary>
        /// Lets the posted type and the returned type differ, such as posting an input DTO and
        /// reading back the created entity.
        /// </summary>
        public async Task<EntityOut> AddAsync<EntityIn, EntityOut>(EntityIn entity, string requestUri, Settings settings, string token, ILog log = null)
        {
            var payload = JsonConvert.SerializeObject(entity);
            var response = await HttpPostAsyncJson(requestUri, payload, settings, token, log);
            log?.Write("POST Result " + response);
            return JsonConvert.DeserializeObject<EntityOut>(response);
        }


        /// <summary>
        /// Sends DELETE through HttpDeleteAsync, then parses the body as a JSON string and discards
        /// the result.
        /// </summary>
        public async Task<HttpStatusCode> DeleteAsync(string requestUri, Settings settings, string token, ILog log = null)
        {
            var response = await HttpDeleteAsync(requestUri, settings, token, log);
            log?.Write("DEL Result " + response);
            JsonConvert.DeserializeObject<string>(response);
            return 0;
        }



        /// <summary>
        /// Sends PUT and parses the body as a JSON string that is then dropped, so the caller
        /// learns only that the call completed or threw.
        /// </summary>
        public async Task EditAsync<T>(T entity, string requestUri, Settings settings, string token, ILog log = null)
        {
            var payload = JsonConvert.SerializeObject(entity);
            var response = await HttpPutAsyncJson(requestUri, payload, settings, token, log);
            log?.Write("PUT Result " + response);
            JsonConvert.DeserializeObject<string>(response);
        }
        /// <summary>
        /// Same as the one-type EditAsync, but sends the body with PATCH through
        /// HttpPatchAsyncJson.
        /// </summary>
        public async Task PatchAsync<T>(T entity, string requestUri, Settings settings, string token, ILog log = null)
        {
            var payload = JsonConvert.SerializeObject(entity);
            var response = await HttpPatchAsyncJson(requestUri, payload, settings, token, log);
            log?.Write("PATCH Result " + response);
            JsonConvert.DeserializeObject<string>(response);
        }

        /// <summary>
        /// Returns the server's body parsed as EntityOut. The catch rethrows with a bare throw,
        /// which keeps the original stack trace.
        /// </summary>
        public async Task<EntityOut> EditAsync<EntityIn, EntityOut>(EntityIn entity, string requestUri, Settings settings, string token, ILog log = null)
        {
            try
            {
                var payload = JsonConvert.SerializeObject(entity);
                var response = await HttpPutAsyncJson(requestUri, payload, settings, token, log);
                log?.Write("PUT Result " + response);
                return JsonConvert.DeserializeObject<EntityOut>(response);
            }
            catch (Exception e)
            {
                var x = e.Message;
                throw;
            }
        }

        /// <summary>
        /// Uploads a raw byte array and returns the response body as text, unparsed.
        /// </summary>
        public async Task<string> PostFilesAsync(Guid id, string requestUri, byte[] xbyte, Settings settings, string token, ILog log = null)
        {
            return await HttpPostFilesAsync(id, requestUri, xbyte, settings, token, log);
        }

        /// <summary>
        /// Sends jsonContent as a UTF-8 application/json POST and returns the body text; on failure
        /// the body is read only for the error report.
        /// </summary>
        static async Task<string> HttpPostAsyncJson(string url, string jsonContent, Settings settings, string token = null, ILog log = null)
        {
            using (HttpClient client = new HttpClient())
            {
                // Only the POST helper raises the timeout to four minutes; the other helpers keep
                // HttpClient's default of 100 seconds.
                client.Timeout = TimeSpan.FromMinutes(4);
                var numberAttempts = 1;
                while (numberAttempts < 3)
                {
                    if (!string.IsNullOrWhiteSpace(token))
                        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                    // A new StringContent is built on each pass, so the retry sends a fresh body
                    // object instead of reusing the one already sent.
                    var content = new StringContent(jsonContent, Encoding.UTF8, "application/json");
                    log?.Write("POST " + url);
                    log?.Write("POST Content " + jsonContent);
                    // Logs fixed text in place of the real header, so the bearer token never
                    // reaches the log, although the full JSON payload above it does.
                    log?.Write("POST Header: Auth Bearer [redacted]  content: Encoding.UTF8, application/json");
                    HttpResponseMessage response = await client.PostAsync(url, content);
                    log?.Write($"SUCCESS {response.IsSuccessStatusCode}");
                    // A 401 retries only while numberAttempts is 1. A second 401 falls to the else
                    // branch and is reported as an error.
                    if (response.StatusCode == HttpStatusCode.Unauthorized && numberAttempts == 1)
                    {
                        log?.Write("Auth Problem, getting new token because it may have expired.");
                        token = await AuthorizationService.GetTokenUsingServicePrincipal(settings, log);
                        log?.Write("Second try, with new token.  GET " + url);
                    }
                    else
                    {
                        if (!response.IsSuccessStatusCode)
                        {
                            var results = ReadResponse(response)?.Result ?? "";
                            log?.Write("RESPONSE " + response.StatusCode.ToString() + ": " + response.ReasonPhrase + "  " + results);
                            Exceptions.ThrowAdvanceException(response.StatusCode.ToString() + ": " + response.ReasonPhrase + "  ", results);
                        }
                        return await response.Content.ReadAsStringAsync();
                    }
                    numberAttempts++;
                }
                // As in Repository, the second pass always ends in a return, so the loop never
                // runs out; these lines only close the method.
                Exceptions.ThrowAdvanceException("Impossible Path taken", "");
                return null;
            }
        }

        /// <summary>
        /// PUT counterpart of HttpPostAsyncJson with the same two-pass loop. The header is reset at
        /// the top of each pass, so a renewed token is sent on the retry.
        /// </summary>
        static async Task<string> HttpPutAsyncJson(string url, string jsonContent, Settings settings, string token = null, ILog log = null)
        {
            using (HttpClient client = new HttpClient())
            {
                var numberAttempts = 1;
                while (numberAttempts < 3)
                {
                    if (!string.IsNullOrWhiteSpace(token))
                        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                    var content = new StringContent(jsonContent, Encoding.UTF8, "application/json");
                    log?.Write("PUT " + url);
                    log?.Write("PUT Content " + jsonContent);
                    HttpResponseMessage response = await client.PutAsync(url, content);
                    log?.Write($"SUCCESS {response.IsSuccessStatusCode}");
                    if (response.StatusCode == HttpStatusCode.Unauthorized && numberAttempts == 1)
                    {
                        log?.Write("Auth Problem, getting new token because it may have expired.");
                        token = await AuthorizationService.GetTokenUsingServicePrincipal(settings, log);
                        log?.Write("Second try, with new token.  GET " + url);
                    }
                    else
                    {
                        if (!response.IsSuccessStatusCode)
                        {
                            var results = ReadResponse(response)?.Result ?? "";
                            log?.Write("RESPONSE " + response.StatusCode.ToString() + ": " + response.ReasonPhrase + "  " + results);
                            Exceptions.ThrowAdvanceException(response.StatusCode.ToString() + ": " + response.ReasonPhrase + "  ", results);
                        }

                        return await response.Content.ReadAsStringAsync();
                    }
                    numberAttempts++;
                }
                Exceptions.ThrowAdvanceException("Impossible Path taken", "");
                return null;
            }
        }

        /// <summary>
        /// PATCH is sent as a hand-built HttpRequestMessage with HttpMethod("PATCH") passed to
        /// SendAsync.
        /// </summary>
        static async Task<string> HttpPatchAsyncJson(string url, string jsonContent, Settings settings, string token = null, ILog log = null)
        {
            using (HttpClient client = new HttpClient())
            {
                var numberAttempts = 1;
                while (numberAttempts < 3)
                {
                    // The method, content and request are rebuilt on every pass, because an
                    // HttpRequestMessage can be sent only once and the retry needs a new one.
                    var method = new HttpMethod("PATCH");
                    var content = new StringContent(jsonContent, Encoding.UTF8, "application/json");
                    var request = new HttpRequestMessage(method, url) { Content = content };
                    if (!string.IsNullOrWhiteSpace(token))
                        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                    log?.Write("PATCH " + url);
                    log?.Write("PATCH Content " + jsonContent);
                    HttpResponseMessage response = await client.SendAsync(request);
                    log?.Write($"SUCCESS {response.IsSuccessStatusCode}");
                    if (response.StatusCode == HttpStatusCode.Unauthorized && numberAttempts == 1)
                    {
                        log?.Write("Auth Problem, getting new token because it may have expired.");
                        token = await AuthorizationService.GetTokenUsingServicePrincipal(settings, log);
                        log?.Write("Second try, with new token.  GET " + url);
                    }
                    else
                    {
                        if (!response.IsSuccessStatusCode)
                        {
                            var results = ReadResponse(response)?.Result ?? "";
                            log?.Write("RESPONSE " + response.StatusCode.ToString() + ": " + response.ReasonPhrase + "  " + results);
                            Exceptions.ThrowAdvanceException(response.StatusCode.ToString() + ": " + response.ReasonPhrase + "  ", results);
                        }

                        return await response.Content.ReadAsStringAsync();
                    }
                    numberAttempts++;
                }
                Exceptions.ThrowAdvanceException("Impossible Path taken", "");
                return null;
            }
        }

        /// <summary>
        /// DELETE counterpart: there is no body to send, and the response text is returned for the
        /// caller to parse.
        /// </summary>
        static async Task<string> HttpDeleteAsync(string url, Settings settings, string token = null, ILog log = null)
        {
            using (HttpClient client = new HttpClient())
            {
                var numberAttempts = 1;
                while (numberAttempts < 3)
                {
                    if (!string.IsNullOrWhiteSpace(token))
                        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                    log?.Write("DEL " + url);
                    HttpResponseMessage response = await client.DeleteAsync(url);
                    log?.Write($"SUCCESS {response.IsSuccessStatusCode}");
                    if (response.StatusCode == HttpStatusCode.Unauthorized && numberAttempts == 1)
                    {
                        log?.Write("Auth Problem, getting new token because it may have expired.");
                        token = await AuthorizationService.GetTokenUsingServicePrincipal(settings, log);
                        log?.Write("Second try, with new token.  GET " + url);
                    }
                    else
                    {
                        if (!response.IsSuccessStatusCode)
                        {
                            var results = ReadResponse(response)?.Result ?? "";
                            log?.Write("RESPONSE " + response.StatusCode.ToString() + ": " + response.ReasonPhrase + "  " + results);
                            Exceptions.ThrowAdvanceException(response.StatusCode.ToString() + ": " + response.ReasonPhrase + "  ", results);
                        }
                        return await response.Content.ReadAsStringAsync();
                    }
                    numberAttempts++;
                }
                Exceptions.ThrowAdvanceException("Impossible Path taken", "");
                return null;
            }
        }

        /// <summary>
        /// Posts the bytes as a template package. As in Repository.GetFileAsync, the header is set
        /// once before the loop, so the 401 branch sets it again.
        /// </summary>
        async Task<string> HttpPostFilesAsync(Guid id, string url, byte[] xbyte, Settings settings, string token = null, ILog log = null)
        {
            using (HttpClient client = new HttpClient())
            {
                if (!string.IsNullOrWhiteSpace(token))
                {
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                }
                log?.Write("GET FILE " + url);
                var numberAttempts = 1;
                while (numberAttempts < 3)
                {
                    // The byte content is rebuilt on each pass, so the retry does not resend a
                    // content object that has already been used.
                    var content = new ByteArrayContent(xbyte);
                    // The vendor media type tells the server how to read the raw bytes; without it
                    // the body carries no content type.
                    content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/vnd.hotdocs.templatepackage.v1");
                    // The using block disposes each pass's response, including the 401 response
                    // before the retry.
                    using (HttpResponseMessage response = await client.PostAsync(url, content))
                    {
                        log?.Write($"SUCCESS {response.IsSuccessStatusCode}");

                        if (response.StatusCode == HttpStatusCode.Unauthorized && numberAttempts == 1)
                        {
                            log?.Write("Auth Problem, getting new token because it may have expired.");
                            token = await AuthorizationService.GetTokenUsingServicePrincipal(settings, log);
                            if (!string.IsNullOrWhiteSpace(token))
                                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                            log?.Write("Second try, with new token.  GET " + url);
                        }
                        else
                        {
                            if (!response.IsSuccessStatusCode)
                            {
                                var results = ReadResponse(response)?.Result ?? "";
                                log?.Write("RESPONSE " + response.StatusCode.ToString() + ": " + response.ReasonPhrase + "  " + results);
                                Exceptions.ThrowAdvanceException(response.StatusCode.ToString() + ": " + response.ReasonPhrase + "  ", results);
                            }
                            // Disposes the request body. The response content read on the next
                            // line is a separate object, so it stays readable.
                            content.Dispose();
                            return await response.Content.ReadAsStringAsync();
                        }
                        numberAttempts++;

                    }
                }
                Exceptions.ThrowAdvanceException("Impossible Path taken", "");
                return null;
            }
        }

        /// <summary>
        /// Returns the body text, or "" when reading throws, so the error path in every helper
        /// always has a string to log and pass on.
        /// </summary>
        internal static async Task<string> ReadResponse(HttpResponseMessage response)
        {
            try
            {
                return await response.Content.ReadAsStringAsync();
            }
            catch
            {
                // ignored
            }
            return "";
        }
    }
}
