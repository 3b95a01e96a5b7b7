/*
 * Reads from the remote REST API over HTTP GET and returns parsed JSON, raw bytes or a file saved
 * to disk. The public readers delegate to GetStringAsync, GetByteArrayAsync or GetFileAsync, which
 * all follow one pattern. Each attaches the bearer token from Settings and sends the request; on a
 * first 401 it asks the shared authorization service for a new token, stores it in Settings and
 * sends once more. Any other non-success status, including a second 401, is logged with its body
 * and thrown as an APIException. Settings is changed in place, so a refreshed token is visible to
 * the caller and to later requests.
 */
using LorraTia.ExternalAPIRepo.RemoteAPI.Models;
using Newtonsoft.Json;

using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using LorraTia.ExternalAPIRepo.RemoteAPI.Services;

namespace LorraTia.ExternalAPIRepo
{
    /// <summary>
    /// Provides Read access to an API
    /// </summary>
    public class Repository : IRepository
    {
        /// <summary>
        /// Static, so one service is shared by every Repository and RepositoryCRUD instance and is
        /// reachable from RepositoryCRUD's static senders. Each constructor call replaces it for
        /// all of them.
        /// </summary>
        public static IAuthorizationService authorizationService {get;set;}

        public Repository(IAuthorizationService _authorizationService)
        {
            authorizationService = _authorizationService;
        }
        /// <summary>
        /// Gets all objects of specified type.
        /// </summary>
        /// <typeparam name="T">Generic to be used.</typeparam>
        /// <param name="requestUri">RESTful API URL</param>
        /// <param name="settings">token and URL of API</param>
        /// <returns>Collection of type T</returns>
        public async Task<IEnumerable<T>> GetAllAsync<T>(string requestUri, Settings settings, ILog log = null)
        {
            var content = await GetStringAsync(requestUri, settings, log);
            // Only the model payload is returned, so the envelope's success flag, errors and
            // paging are dropped. A body of JSON null makes this line throw a
            // NullReferenceException.
            return JsonConvert.DeserializeObject<JSResponse<IEnumerable<T>>>(content).model;
        }
        public async Task<JSResponse<T>> GetAllAsync_v2<T>(string requestUri, Settings settings, ILog log = null)
        {
            var content = await GetStringAsync(requestUri, settings, log);
            // Unlike GetAllAsync, this returns the whole envelope, so callers can read success,
            // error and paging.
            return JsonConvert.DeserializeObject<JSResponse<T>>(content);
        }
        /// <summary>
        /// Gets object by the unique identifier.
        /// </summary>
        /// <typeparam name="T">Generic to be used</typeparam>
        /// <param name="requestUri">RESTful API URL</param>
        /// <param name="settings">token and URL of API</param>
        /// <returns>T type object found by the specified identifier.</returns>
        public async Task<T> GetAsync<T>(string requestUri, Settings settings, ILog log = null)
        {
            string content = await GetStringAsync(requestUri, settings, log);
            // The body is parsed directly as T, with no JSResponse envelope around it.
            return JsonConvert.DeserializeObject<T>(content);
        }

        /// <summary>
        /// Gets the content files and returns location to where the file was placed (for more than PDF files)
        /// </summary>
        /// <param name="id"></param>
        /// <param name="requestUri"></param>
        /// <param name="settings"></param>
        /// <param name="filePath"></param>
        /// <param name="log"></param>
        /// <returns></returns>
        public async Task<string> GetContentFilesAsync(Guid id, string requestUri, Settings settings, string filePath, ILog log = null)
        {
            // Returns the path GetFileAsync actually wrote to. This differs from filePath when
            // filePath names only a directory.
            return await GetFileAsync(id, requestUri, settings, filePath, log);
        }

        /// <summary>
        /// Uses HttpClient with supplied url to retrieve string value.
        /// </summary>
        /// <param name="url">RESTful API URL.</param>
        /// <param name="settings">Token and URL of API</param>
        /// <returns></returns>
        private async Task<string> GetStringAsync(string url, Settings settings, ILog log = null)
        {
            using (HttpClient httpClient = new HttpClient())
            {


                // Attempt counter. Pass 1 may end in a token refresh, and pass 2 always returns or
                // throws, so at most two requests are sent.
                int i = 1;
                while (i < 3)
                {
                    // The header is set at the top of every pass so that the second pass picks up
                    // the token stored during the first. While Settings has no token, no
                    // Authorization header is added.
                    if (!string.IsNullOrWhiteSpace(settings.Token))
                    {
                        httpClient.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", settings.Token);
                    }

                    log?.Write("GET " + url);

                    HttpResponseMessage result = await httpClient.GetAsync(url);

                    log?.Write($"SUCCESS {result.IsSuccessStatusCode}");

                    // Only the first 401 triggers a refresh. A 401 on the second pass falls into
                    // the else branch and is thrown like any other failure.
                    if (result.StatusCode == HttpStatusCode.Unauthorized && i == 1)
                    {
                        log?.Write("Auth Problem, getting new token because it may have expired.");

                        // GetToken throws UnauthorizedAccessException if the token endpoint
                        // rejects the credentials, which ends this call without a second request.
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
                                // Blocks on the body read. ReadResponse yields an empty string
                                // instead of throwing when the body cannot be read, so the API
                                // error below is not replaced by a read error.
                                resultContent = responseTask.Result;
                            }

                            log?.Write($"RESPONSE {result.StatusCode}: {result}  {resultContent}");

                            // For a 404 with reason "Not Found", the message is "NotFound: Not
                            // Found  " and the body goes to ResourceReferenceProperty. This call
                            // always throws, so the return below runs only on success.
                            Exceptions.ThrowAdvanceException(result.StatusCode + ": " + result.ReasonPhrase + "  ", resultContent);
                        }

                        return await result.Content.ReadAsStringAsync();
                    }
                    i++;
                }
                // The loop never ends through its condition, because the second pass always
                // returns or throws. This throw and the null return only give the method the final
                // path that C# requires.
                Exceptions.ThrowAdvanceException("Impossible Path taken", "");
                return null;
            }
        }

        /// <summary>
        /// Uses HttpClient with supplied url to retrieve a byte array.
        /// </summary>
        /// <param name="url">RESTful API URL.</param>
        /// <param name="settings">Token and URL of API</param>
        /// <returns></returns>
        public async Task<byte[]> GetByteArrayAsync(string url, Settings settings, ILog log = null)
        {

            using (System.Net.Http.HttpClient httpClient = new System.Net.Http.HttpClient())
            {

                // Uses the same two-pass token refresh as GetStringAsync, but the successful body
                // is returned as raw bytes without parsing.
                int i = 1;
                while (i < 3)
                {
                    if (!string.IsNullOrWhiteSpace(settings.Token))
                    {
                        httpClient.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", settings.Token);
                    }

                    log?.Write("GET BYTE " + url);

                    HttpResponseMessage result = await httpClient.GetAsync(url);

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

                        return await result.Content.ReadAsByteArrayAsync();
                    }
                    i++;
                }
                Exceptions.ThrowAdvanceException("Impossible Path taken", "");
                return null;
            }
        }


        private async Task<string> GetFileAsync(Guid id, string url, Settings settings, string filePath, ILog log = null)
        {
            // Creates the target's parent folder first. If filePath has no directory part,
            // GetDirectoryName returns an empty string and CreateDirectory throws an
            // ArgumentException.
            Directory.CreateDirectory(Path.GetDirectoryName(filePath));

            using (System.Net.Http.HttpClient httpClient = new System.Net.Http.HttpClient())
            {
                if (!string.IsNullOrWhiteSpace(settings.Token))
                {
                    httpClient.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", settings.Token);
                }

                log?.Write("GET FILE " + url);
                log?.Write("PATH " + filePath);

                int i = 1;
                while (i < 3)
                {
                    // ResponseHeadersRead returns as soon as the headers arrive, so CopyToAsync
                    // streams the body to disk instead of buffering it whole in memory. The using
                    // disposes each response before the next pass.
                    using (HttpResponseMessage response = await httpClient.GetAsync(url, HttpCompletionOption.ResponseHeadersRead))
                    {
                        log?.Write($"SUCCESS {response.IsSuccessStatusCode}");

                        if (response.StatusCode == HttpStatusCode.Unauthorized && i == 1)
                        {
                            log?.Write("Auth Problem, getting new token because it may have expired.");

                            var token = await authorizationService.GetToken(settings, log);

                            settings.Token = token.access_token;

                            // The header must be set again here because it is otherwise assigned
                            // only before the loop; without this, the retry would resend the
                            // expired token.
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

                            using (HttpContent content = response.Content)
                            {
                                // When filePath ends in a separator, such as "out/", the name from
                                // the server's Content-Disposition header is used. For example, a
                                // quoted "report.pdf" is unquoted and cut down to its file name,
                                // giving "out/report.pdf". This path needs that header with a file
                                // name.
                                if (string.IsNullOrWhiteSpace(Path.GetFileName(filePath)))
                                {
                                    filePath = Path.Combine(filePath, Path.GetFileName(content.Headers.ContentDisposition.FileName.Trim('"')));
                                }

                                // FileMode.Create overwrites an existing file, and FileShare.None
                                // keeps other handles off the file until the copy ends.
                                using (Stream fs = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None, bufferSize: 4096, useAsync: true))
                                {
                                    await content.CopyToAsync(fs);
                                }

                                return filePath;
                            }
                        }
                    }
                    
                    i++;
                }
                // Reached only if the loop ends without returning, which the two-pass logic does
                // not allow. It returns filePath unchanged.
                return filePath;
            }
        }
        /// <summary>
        /// Reads the response if there is any
        /// </summary>
        /// <param name="response"></param>
        /// <returns></returns>
        internal static async Task<string> ReadResponse(HttpResponseMessage response)
        {
            // Any failure while reading the body yields an empty string, so error paths can
            // include the body without risking a second exception.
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
