/*
 * Reads from a web API over HTTP and turns the answers into objects, byte arrays or files on disk.
 * The public Get methods pass a URL and a bearer token to private helpers. Each helper makes a new
 * HttpClient and sends the request; on a first 401 it asks
 * AuthorizationService.GetTokenUsingServicePrincipal for a fresh token and tries once more. Any
 * other failing status goes to Exceptions.ThrowAdvanceException along with the body text that
 * ReadResponse returns.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace LorraTia.HotDocsAdvance.Library
{
    /// <summary>
    /// Keeps no state between calls. Each method takes its Settings and token as arguments, and a
    /// token renewed during a retry stays local to the helper that fetched it.
    /// </summary>
    internal class Repository : IRepository
    {
        /// <summary>
        /// Parses the body as a ResponseObject wrapper and returns only its items array;
        /// GetAllAsync_v2 returns the whole wrapper instead.
        /// </summary>
        public async Task<T[]> GetAllAsync<T>(string requestUri, Settings settings, string token, ILog log = null)
        {
            var result = await GetStringAsync(requestUri, settings, token, log);
            log?.Write("RESPONSE from HD API " + result);
            return JsonConvert.DeserializeObject<ResponseObject<T>>(result).items;
        }
        public async Task<ResponseObject<T>> GetAllAsync_v2<T>(string requestUri, Settings settings, string token, ILog log = null)
        {
            var result = await GetStringAsync(requestUri, settings, token, log);
            log?.Write("RESPONSE from HD API " + result);
            return JsonConvert.DeserializeObject<ResponseObject<T>>(result);
        }
        public async Task<T> GetAsync<T>(string requestUri, Settings settings, string token, ILog log = null)
        {
            var result = await GetStringAsync(requestUri, settings, token, log);
            log?.Write("RESPONSE from HD API " + result);
            return JsonConvert.DeserializeObject<T>(result);
        }

        /// <summary>
        /// Returns the full path actually written, which differs from filePath when filePath names
        /// a folder.
        /// </summary>
        public async Task<string> GetContentFilesAsync(Guid id, string requestUri, Settings settings, string filePath, string token, ILog log = null)
        {
            return await GetFileAsync(id, requestUri, settings, filePath, token, log);
        }

        /// <summary>
        /// Trace: on pass 1 a 401 fetches a new token, numberAttempts becomes 2 and the loop
        /// repeats. Pass 2 then either returns the body or reports the status, a second 401
        /// included, through ThrowAdvanceException.
        /// </summary>
        async Task<string> GetStringAsync(string url, Settings settings, string token = null, ILog log = null)
        {
            using (HttpClient client = new HttpClient())
            {
                var numberAttempts = 1;
                while (numberAttempts < 3)
                {
                    // The header is set at the top of every pass, so the token renewed after a 401
                    // is used on the second pass.
                    if (!string.IsNullOrWhiteSpace(token))
                        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                    log?.Write("GET " + url);
                    HttpResponseMessage response = await client.GetAsync(url);
                    log?.Write($"SUCCESS {response.IsSuccessStatusCode}");

                    // Only the first pass may retry. On the second pass a 401 takes the else
                    // branch and is handled like any other failure.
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
                            // ReadResponse yields "" when the body cannot be read, so the error
                            // path always has text to log and pass on.
                            var results = ReadResponse(response)?.Result ?? "";
                            log?.Write("RESPONSE " + response.StatusCode.ToString() + ": " + response?.ToString() + "  " + results);
                            Exceptions.ThrowAdvanceException(response.StatusCode.ToString() + ": " + response.ReasonPhrase + "  ", results);
                        }

                        return await response.Content.ReadAsStringAsync();
                    }
                    numberAttempts++;
                }

                // The second pass always takes the else branch, which ends in a return, so the
                // loop never runs out on its own; these lines only close the method.
                Exceptions.ThrowAdvanceException("Impossible Path taken", "");
                return null;
            }
        }

        /// <summary>
        /// Same two-pass GET as GetStringAsync, but it returns the raw body bytes with no JSON
        /// step.
        /// </summary>
        public async Task<byte[]> GetByteArrayAsync(string url, Settings settings, string token = null, ILog log = null)
        {
            using (HttpClient client = new HttpClient())
            {
                var numberAttempts = 1;
                while (numberAttempts < 3)
                {
                    if (!string.IsNullOrWhiteSpace(token))
                        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                    log?.Write("GET BYTE " + url);
                    HttpResponseMessage response = await client.GetAsync(url);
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

                        return await response.Content.ReadAsByteArrayAsync();
                    }
                    numberAttempts++;
                }

                Exceptions.ThrowAdvanceException("Impossible Path taken", "");
                return null;
            }
        }

        /// <summary>
        /// filePath may name a file, or a folder if it ends in a separator. For a folder, the file
        /// name comes from the response's Content-Disposition header.
        /// </summary>
        async Task<string> GetFileAsync(Guid id, string url, Settings settings, string filePath, string token = null, ILog log = null)
        {
            // Creates the target folder and any missing parents first; this does nothing if the
            // folder already exists.
            Directory.CreateDirectory(Path.GetDirectoryName(filePath));
            using (HttpClient client = new HttpClient())
            {
                // Unlike GetStringAsync, the header is set once, before the loop, so the 401
                // branch must set it again itself.
                if (!string.IsNullOrWhiteSpace(token))
                {
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                }
                log?.Write("GET FILE " + url);
                log?.Write("PATH " + filePath);
                var numberAttempts = 1;
                while (numberAttempts < 3)
                {
                    // ResponseHeadersRead returns once the headers arrive, so the body streams
                    // into the file rather than being buffered in memory; the using block disposes
                    // each pass's response.
                    using (HttpResponseMessage response = await client.GetAsync(url, HttpCompletionOption.ResponseHeadersRead))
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

                            using (HttpContent content = response.Content)
                            {
                                // Example: filePath out\ with a quoted header name "pkg.zip" gives
                                // out\pkg.zip. The quotes are trimmed, and Path.GetFileName drops
                                // any folder part of the header name.
                                if (string.IsNullOrWhiteSpace(Path.GetFileName(filePath)))
                                    filePath = Path.Combine(filePath, Path.GetFileName(content.Headers.ContentDisposition.FileName.Trim('"')));
                                try
                                {
                                    // FileMode.Create overwrites an existing file, and
                                    // FileShare.None locks the file while it is written; the final
                                    // true asks for asynchronous I/O to suit CopyToAsync.
                                    using (var fs = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None, 4096, true))
                                    {
                                        await content.CopyToAsync(fs);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // Any error opening or writing the file, such as the file
                                    // being held by another program, is reported with its own
                                    // message plus a hint to close Word.
                                    Exceptions.ThrowAdvanceException(ex.Message + " If you have Word open, try closing it, and the interview, and re-running the interview.", "");
                                }
                                return filePath;
                            }
                        }
                        numberAttempts++;
                    }
                }
                return filePath;
            }
        }

        /// <summary>
        /// Returns the body text, or "" if reading it throws, so error reporting never fails
        /// because a body is unreadable.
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
