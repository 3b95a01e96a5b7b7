/*
 * Turns request objects into HTTP calls and their replies into typed values. Each typed verb
 * method casts the request to its untyped interface, gets the raw reply body from the matching
 * string overload and parses it with ConvertResponse. The string overloads build the message
 * through CreateHttpRequest, which takes the address from a route attribute on the request's class
 * or one of its interfaces, fills placeholders from the request's properties, and sets the Accept
 * header from TResponse. Delete and get send no body, while patch, post and put go through
 * SendAsync, which attaches the request as JSON, as multipart form data or as raw parts. Every
 * call shares the one HttpClient made in the constructor and released by Dispose, and a
 * non-success status ends in HttpRequestException.
 */
using System.Diagnostics;

namespace OTExchange.Core.Client.Http
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Reflection;
    using System.Text;
    using System.Threading.Tasks;
    using LorraTia.Common;
    using LorraTia.Common.Models;
    using Newtonsoft.Json;
    using OTExchange.Common.ServiceModel.Http;
    using OTExchange.Common.ServiceModel.Http.Requests;

    public class HttpService : IHttpService
    {
        /// <summary>
        /// Created once per service and reused by every send in this class; subclasses can reach it
        /// directly, and Dispose releases it.
        /// </summary>
        protected readonly HttpClient httpClient;
        private Logger log = Logger.Instance;
        private StringUtils stringUtils = new StringUtils();

        /// <summary>
        /// One method object shared by all instances and handed to CreateHttpRequest by the patch
        /// overload.
        /// </summary>
        protected static HttpMethod PATCH = new HttpMethod("PATCH");

        /// <summary>
        /// Returns the same client every send goes through, so default-header changes a caller
        /// makes here apply to all later requests of this service.
        /// </summary>
        public HttpClient HttpClient
        {
            get
            {
                return httpClient;
            }
        }

        public HttpService()
        {
            httpClient = new HttpClient();
            // The timeout bounds each whole send, and with the default completion option that
            // includes buffering the reply body before SendAsync returns.
            httpClient.Timeout = TimeSpan.FromMinutes(6);
        }

        public async Task<TResponse> DeleteAsync<TResponse>(IDelete<TResponse> request)
        {
            log.Log(new LogValue()
            {
                logLevelOfMsg = LogLevel.Debug,
                logLevelOfLogger = LogLevel.Info,
                message = stringUtils.GetCurrentMethodForAsync() + " Start from within IXTEVEX Core Client. "
                          + $"{request.GetType()} "
            });
            // The cast makes overload resolution pick the string-returning method; without it the
            // argument matches this method's own parameter type exactly and the call would bind
            // back to itself.
            var response = await DeleteAsync<TResponse>((IDelete) request);
            return ConvertResponse<TResponse>(response);
        }

        public async Task<string> DeleteAsync<TResponse>(IDelete request)
        {
            log.Log(new LogValue()
            {
                logLevelOfMsg = LogLevel.Debug,
                logLevelOfLogger = LogLevel.Info,
                message = stringUtils.GetCurrentMethodForAsync() + " Start from within IXTEVEX Core Client. "
                          + $"{request.GetType()} "
            });
            // No body is attached for DELETE; TResponse only decides the Accept header.
            var httpRequest = await CreateHttpRequest<TResponse>(HttpMethod.Delete, request);
            log.Log(new LogValue()
            {
                logLevelOfMsg = LogLevel.Debug,
                logLevelOfLogger = LogLevel.Info,
                message = stringUtils.GetCurrentMethodForAsync() + " Call from within IXTEVEX Core Client. "
                          + $"{httpRequest.Method} {httpRequest.RequestUri}. "
            });
            var response = await HttpClient.SendAsync(httpRequest);
            // On failure only the reason phrase reaches the caller; the status code and reply body
            // are not read.
            if (!response.IsSuccessStatusCode)
            {
                throw new HttpRequestException(response.ReasonPhrase);
            }
            return await response.Content.ReadAsStringAsync();
        }

        public async Task<TResponse> GetAsync<TResponse>(IGet<TResponse> request)
        {
            log.Log(new LogValue()
            {
                logLevelOfMsg = LogLevel.Debug,
                logLevelOfLogger = LogLevel.Info,
                message = stringUtils.GetCurrentMethodForAsync() + " Start from within IXTEVEX Core Client. "
                          + $"{request.GetType()} "
            });
            // The cast selects the raw-string overload for the same reason as in the typed delete
            // method.
            var response = await GetAsync<TResponse>((IGet) request);
            return ConvertResponse<TResponse>(response);
        }

        public async Task<string> GetAsync<TResponse>(IGet request)
        {
            log.Log(new LogValue()
            {
                logLevelOfMsg = LogLevel.Debug,
                logLevelOfLogger = LogLevel.Info,
                message = stringUtils.GetCurrentMethodForAsync() + " Start from within IXTEVEX Core Client. "
                          + $"{request.GetType()} "
            });
            // No body is attached for GET; TResponse only decides the Accept header.
            var httpRequest = await CreateHttpRequest<TResponse>(HttpMethod.Get, request);
            log.Log(new LogValue()
            {
                logLevelOfMsg = LogLevel.Debug,
                logLevelOfLogger = LogLevel.Info,
                message = stringUtils.GetCurrentMethodForAsync() + " Call from within IXTEVEX Core Client. "
                          + $"{httpRequest.Method} {httpRequest.RequestUri}. "
            });
            var response = await HttpClient.SendAsync(httpRequest);
            if (!response.IsSuccessStatusCode)
            {
                throw new HttpRequestException(response.ReasonPhrase);
            }
            return await response.Content.ReadAsStringAsync();
        }

        /// <summary>
        /// Gets a list whose address is the routed address with the OData query text appended, and
        /// parses the JSON reply into a list of TResponse.
        /// </summary>
        public async Task<List<TResponse>> GetAsync<TResponse>(IGet<List<TResponse>> request, ODataQuery<TResponse> query)
        {
            log.Log(new LogValue()
            {
                logLevelOfMsg = LogLevel.Debug,
                logLevelOfLogger = LogLevel.Info,
                message = stringUtils.GetCurrentMethodForAsync() + " Start from within IXTEVEX Core Client. "
                          + $"{request.GetType()} "
            });
            // TResponse is the element type here, so the Accept header follows the element:
            // text/plain for a list of int, application/json for a list of objects.
            var httpRequest = await CreateHttpRequest<TResponse>(HttpMethod.Get, request);
            
            string queryString = query.ToString();

            // An empty query string leaves the routed address untouched.
            if (!string.IsNullOrEmpty(queryString))
            {
                string uri = httpRequest.RequestUri.GetLeftPart(UriPartial.Path);
                if (!string.IsNullOrEmpty(httpRequest.RequestUri.Query))
                {
                    uri = uri + httpRequest.RequestUri.Query + "&" + queryString;
                }
                else
                {
                    uri = uri + "?" + queryString;
                }

                httpRequest.RequestUri = new Uri(uri);
            }

            log.Log(new LogValue()
            {
                logLevelOfMsg = LogLevel.Debug,
                logLevelOfLogger = LogLevel.Info,
                message = stringUtils.GetCurrentMethodForAsync() + " Call from within IXTEVEX Core Client. "
                    + $"{httpRequest.Method} {httpRequest.RequestUri}. "
            });
            var response = await HttpClient.SendAsync(httpRequest);
            if (!response.IsSuccessStatusCode)
            {
                throw new HttpRequestException(response.ReasonPhrase);
            }
            var content = await response.Content.ReadAsStringAsync();
            // The list is always parsed as JSON, since List<TResponse> is none of the scalar types
            // ConvertResponse handles.
            return ConvertResponse<List<TResponse>>(content);
        }

        public async Task<TResponse> PatchAsync<TResponse>(IPatch<TResponse> request, params IOTXContent[] contents)
        {
            log.Log(new LogValue()
            {
                logLevelOfMsg = LogLevel.Debug,
                logLevelOfLogger = LogLevel.Info,
                message = stringUtils.GetCurrentMethodForAsync() + " Start from within IXTEVEX Core Client. "
                          + $"{request.GetType()} "
            });
            // The cast selects the raw-string overload, which would otherwise bind back to this
            // method.
            var response = await PatchAsync<TResponse>((IPatch) request, contents);
            return ConvertResponse<TResponse>(response);
        }

        public async Task<string> PatchAsync<TResponse>(IPatch request, params IOTXContent[] contents)
        {
            log.Log(new LogValue()
            {
                logLevelOfMsg = LogLevel.Debug,
                logLevelOfLogger = LogLevel.Info,
                message = stringUtils.GetCurrentMethodForAsync() + " Start from within IXTEVEX Core Client. "
                          + $"{request.GetType()} "
            });
            var httpRequest = await CreateHttpRequest<TResponse>(PATCH, request);
            log.Log(new LogValue()
            {
                logLevelOfMsg = LogLevel.Debug,
                logLevelOfLogger = LogLevel.Info,
                message = stringUtils.GetCurrentMethodForAsync() + " Call from within IXTEVEX Core Client. "
                          + $"{httpRequest.Method} {httpRequest.RequestUri}. "
            });
            // SendAsync serializes this request object as JSON and combines it with any contents,
            // so the body depends on how many contents are passed.
            return await SendAsync<TResponse>(httpRequest, request, contents);
        }

        public async Task<TResponse> PostAsync<TResponse>(IPost<TResponse> request, params IOTXContent[] contents)
        {
            log.Log(new LogValue()
            {
                logLevelOfMsg = LogLevel.Debug,
                logLevelOfLogger = LogLevel.Info,
                message = stringUtils.GetCurrentMethodForAsync() + " Start from within IXTEVEX Core Client. "
                          + $"{request.GetType()} "
            });
            // The cast selects the raw-string overload, which would otherwise bind back to this
            // method.
            var response = await PostAsync<TResponse>((IPost) request, contents);
            return ConvertResponse<TResponse>(response);
        }

        public async Task<string> PostAsync<TResponse>(IPost request, params IOTXContent[] contents)
        {
            log.Log(new LogValue()
            {
                logLevelOfMsg = LogLevel.Debug,
                logLevelOfLogger = LogLevel.Info,
                message = stringUtils.GetCurrentMethodForAsync() + " Start from within IXTEVEX Core Client. "
                          + $"{request.GetType()} "
            });
            var httpRequest = await CreateHttpRequest<TResponse>(HttpMethod.Post, request);
            log.Log(new LogValue()
            {
                logLevelOfMsg = LogLevel.Debug,
                logLevelOfLogger = LogLevel.Info,
                message = stringUtils.GetCurrentMethodForAsync() + " Call from within IXTEVEX Core Client. "
                          + $"{httpRequest.Method} {httpRequest.RequestUri}. "
            });
            // The request object goes out as JSON, alone or as the first multipart part when
            // contents are given.
            return await SendAsync<TResponse>(httpRequest, request, contents);
        }

        public async Task<TResponse> PutAsync<TResponse>(IPut<TResponse> request, params IOTXContent[] contents)
        {
            log.Log(new LogValue()
            {
                logLevelOfMsg = LogLevel.Debug,
                logLevelOfLogger = LogLevel.Info,
                message = stringUtils.GetCurrentMethodForAsync() + " Start from within IXTEVEX Core Client. "
                          + $"{request.GetType()} "
            });
            // The cast selects the raw-string overload, which would otherwise bind back to this
            // method.
            var response = await PutAsync<TResponse>((IPut) request, contents);
            return ConvertResponse<TResponse>(response);
        }

        public async Task<string> PutAsync<TResponse>(IPut request, params IOTXContent[] contents)
        {
            log.Log(new LogValue()
            {
                logLevelOfMsg = LogLevel.Debug,
                logLevelOfLogger = LogLevel.Info,
                message = stringUtils.GetCurrentMethodForAsync() + " Start from within IXTEVEX Core Client. "
                          + $"{request.GetType()} "
            });
            var httpRequest = await CreateHttpRequest<TResponse>(HttpMethod.Put, request);
            log.Log(new LogValue()
            {
                logLevelOfMsg = LogLevel.Debug,
                logLevelOfLogger = LogLevel.Info,
                message = stringUtils.GetCurrentMethodForAsync() + " Call from within IXTEVEX Core Client. "
                          + $"{httpRequest.Method} {httpRequest.RequestUri}. "
            });
            // The request object goes out as JSON, alone or as the first multipart part when
            // contents are given.
            return await SendAsync<TResponse>(httpRequest, request, contents);
        }

        /// <summary>
        /// Always includes the request JSON by passing true to the four-argument overload.
        /// </summary>
        public async Task<string> SendAsync<TResponse>(HttpRequestMessage httpRequest, IRestRequest request, params IOTXContent[] contents)
        {
            log.Log(new LogValue()
            {
                logLevelOfMsg = LogLevel.Debug,
                logLevelOfLogger = LogLevel.Info,
                message = stringUtils.GetCurrentMethodForAsync() + " Start from within IXTEVEX Core Client. "
                          + $"{httpRequest.Method} {httpRequest.RequestUri}. "
            });
            return await SendAsync<TResponse>(httpRequest, request, true, contents);
        }

        /// <summary>
        /// Attaches a body to an already built message, sends it and returns the reply body as
        /// text. With includeRequestJson, zero contents give a plain JSON body and one or more give
        /// multipart form data with the JSON first. Without it, exactly one content is sent raw as
        /// the whole body, and any other count becomes multipart form data of the contents alone.
        /// </summary>
        public async Task<string> SendAsync<TResponse>(HttpRequestMessage httpRequest, IRestRequest request, bool includeRequestJson = true, params IOTXContent[] contents)
        {
            log.Log(new LogValue()
            {
                logLevelOfMsg = LogLevel.Debug,
                logLevelOfLogger = LogLevel.Info,
                message = stringUtils.GetCurrentMethodForAsync() + " Start from within IXTEVEX Core Client. "
                          + $"{httpRequest.Method} {httpRequest.RequestUri}. "
            });

            // Both wrappers are disposed when the method leaves, which is after the reply body has
            // been read into a string, so the returned text is unaffected.
            using (var multipartContents = new MultipartFormDataContent())
            {
                // The whole request object is serialized, including properties already placed into
                // the address by InjectProperties.
                using (var stringContent = new StringContent(JsonConvert.SerializeObject(request), Encoding.UTF8,
                    "application/json"))
                {
                    if (includeRequestJson)
                    {
                        if (contents.Length == 0)
                        {
                            httpRequest.Content = stringContent; // application/json
                        }
                        else
                        {
                            // The JSON part is added without a name, so it has no form field name
                            // of its own.
                            multipartContents.Add(stringContent);
                            foreach (var content in contents)
                            {
                                // Parts with null content are skipped rather than added.
                                if (content.Content != null)
                                {
                                    // Name plus file name gives a file part, for example Name
                                    // "doc" and FileName "a.pdf"; name alone gives a plain form
                                    // field; neither gives an unnamed part. Blank or whitespace
                                    // values count as missing.
                                    if (!string.IsNullOrWhiteSpace(content.Name) &&
                                        !string.IsNullOrWhiteSpace(content.FileName))
                                    {
                                        multipartContents.Add(content.Content, content.Name, content.FileName);
                                    }
                                    else if (!string.IsNullOrWhiteSpace(content.Name))
                                    {
                                        multipartContents.Add(content.Content, content.Name);
                                    }
                                    else
                                    {
                                        multipartContents.Add(content.Content);
                                    }
                                }
                            }

                            httpRequest.Content = multipartContents; // multipart/form-data
                        }
                    }
                    else
                    {
                        // A single content becomes the body as is, not wrapped in multipart, and
                        // its Name and FileName are ignored.
                        if (contents.Length == 1)
                        {
                            httpRequest.Content = contents[0].Content;
                        }
                        else
                        {
                            // This branch also runs for zero contents, in which case the body is
                            // an empty multipart form.
                            foreach (var content in contents)
                            {
                                if (content.Content != null)
                                {
                                    if (!string.IsNullOrWhiteSpace(content.Name) &&
                                        !string.IsNullOrWhiteSpace(content.FileName))
                                    {
                                        multipartContents.Add(content.Content, content.Name, content.FileName);
                                    }
                                    else if (!string.IsNullOrWhiteSpace(content.Name))
                                    {
                                        multipartContents.Add(content.Content, content.Name);
                                    }
                                    else
                                    {
                                        multipartContents.Add(content.Content);
                                    }
                                }
                            }

                            httpRequest.Content = multipartContents;
                        }
                    }

                    log.Log(new LogValue()
                    {
                        logLevelOfMsg = LogLevel.Debug,
                        logLevelOfLogger = LogLevel.Info,
                        message = stringUtils.GetCurrentMethodForAsync() + " Send Request from within IXTEVEX Core Client "
                                  + $"{httpRequest.Method} {httpRequest.RequestUri}. "
                    });
                    var response = await HttpClient.SendAsync(httpRequest);

                    // Failure is logged with the reason phrase before the exception is raised; the
                    // error body is not read.
                    if (!response.IsSuccessStatusCode)
                    {
                        log.Log(new LogValue()
                        {
                            logLevelOfMsg = LogLevel.Debug,
                            logLevelOfLogger = LogLevel.Info,
                            message = stringUtils.GetCurrentMethodForAsync() + " Error Rec'd from within IXTEVEX Core Client. "
                                      + $"{httpRequest.Method} {httpRequest.RequestUri}. " + response.ReasonPhrase
                        });
                        throw new HttpRequestException(response.ReasonPhrase);
                    }
                    var httpRespone = await response.Content.ReadAsStringAsync();
                    log.Log(new LogValue()
                    {
                        logLevelOfMsg = LogLevel.Debug,
                        logLevelOfLogger = LogLevel.Info,
                        message = stringUtils.GetCurrentMethodForAsync() + " Response Rec'd from within IXTEVEX Core Client " + $"{httpRequest.Method} {httpRequest.RequestUri}. "
                    });
                    return httpRespone;
                }
            }
        }

        protected static string InjectProperties(IRestRequest request, RequestRouteAttribute route)
        {
            var uri = route.Uri;

            // Only public properties are returned by this reflection call, so non-public ones
            // never fill a placeholder.
            var properties = request.GetType().GetProperties();
            foreach (var property in properties)
            {
                var parameter = "{" + property.Name.ToLower() + "}";

                // Only properties whose type is public and whose placeholder appears in the
                // template are substituted. Every occurrence of the placeholder is replaced. A
                // null property value is substituted as an empty string.
                if (property.PropertyType.IsPublic && uri.Contains(parameter))
                {
                    var value = property.GetValue(request);
                    // EscapeDataString also escapes reserved characters such as '/', '?', '&' and '#',
                    // so a value containing them keeps the path and query shape of the
                    // address.
                    uri = uri.Replace(parameter, Uri.EscapeDataString(Convert.ToString(value)));
                }
            }

            return uri;
        }

        /// <summary>
        /// This turns a raw reply body into TResponse. The listed scalar types are parsed with
        /// Convert; double, decimal and DateTime use the invariant culture, so a body such as
        /// "3.5" does not depend on the machine's locale. A quoted JSON string is unquoted when
        /// TResponse is string. Any
        /// other type is read as JSON.
        /// </summary>
        protected virtual TResponse ConvertResponse<TResponse>(string response)
        {
            var type = typeof(TResponse);

            if (type == typeof(string))
            {
                // A reply such as "\"abc\"" is JSON-decoded to abc; any other body, including one
                // with no quotes, is returned unchanged.
                if (response != null && response.StartsWith("\""))
                {
                    return (TResponse)(object)JsonConvert.DeserializeObject<string>(response);
                }
                return (TResponse)(object)response;
            }
            // The integer conversions use the current culture's number format; an empty body
            // throws FormatException and a value outside the target range throws
            // OverflowException.
            if (type == typeof(long))
            {
                return (TResponse)(object)Convert.ToInt64(response);
            }
            if (type == typeof(int))
            {
                return (TResponse)(object)Convert.ToInt32(response);
            }
            if (type == typeof(short))
            {
                return (TResponse)(object)Convert.ToInt16(response);
            }
            if (type == typeof(ulong))
            {
                return (TResponse)(object)Convert.ToUInt64(response);
            }
            if (type == typeof(uint))
            {
                return (TResponse)(object)Convert.ToUInt32(response);
            }
            if (type == typeof(ushort))
            {
                return (TResponse)(object)Convert.ToUInt16(response);
            }
            if (type == typeof(double))
            {
                return (TResponse)(object)Convert.ToDouble(response, CultureInfo.InvariantCulture);
            }
            if (type == typeof(decimal))
            {
                return (TResponse)(object)Convert.ToDecimal(response, CultureInfo.InvariantCulture);
            }
            if (type == typeof(bool))
            {
                // Only "True" or "False" in any casing, with surrounding whitespace allowed, are
                // accepted; "1" or "0" throws FormatException.
                return (TResponse)(object)Convert.ToBoolean(response);
            }
            if (type == typeof(byte))
            {
                return (TResponse)(object)Convert.ToByte(response);
            }
            if (type == typeof(sbyte))
            {
                return (TResponse)(object)Convert.ToSByte(response);
            }
            if (type == typeof(DateTime))
            {
                return (TResponse)(object)Convert.ToDateTime(response, CultureInfo.InvariantCulture);
            }

            // Every type not matched above, including decimal-like wrappers, lists and objects,
            // goes through JsonConvert; a body of "null" yields the default value.
            return JsonConvert.DeserializeObject<TResponse>(response);
        }

        /// <summary>
        /// Chooses the Accept type from TResponse: primitives such as int, bool and double, plus
        /// DateTime, ask for text/plain; everything else, including string and decimal, which are
        /// not primitive, asks for application/json.
        /// </summary>
        protected virtual void GetHeaders<TResponse>(HttpRequestHeaders headers)
        {
            string mediaType = string.Empty;

            var responseType = typeof(TResponse);
            if (responseType.IsPrimitive || responseType == typeof(DateTime))
            {
                mediaType = "text/plain";
            }
            else
            {
                mediaType = "application/json";
            }

            // Adds to the Accept list instead of replacing it; each message is new, so one value
            // is added per request.
            headers.Accept.Add(new MediaTypeWithQualityHeaderValue(mediaType));
        }

        /// <summary>
        /// Builds a message with the routed address and the Accept header but no body; callers
        /// attach a body afterwards if needed.
        /// </summary>
        public virtual async Task<HttpRequestMessage> CreateHttpRequest<TResponse>(HttpMethod method, IRestRequest request)
        {
            var httpRequest = new HttpRequestMessage(method, await GetUri(request));
            GetHeaders<TResponse>(httpRequest.Headers);
            return httpRequest;
        }

        /// <summary>
        /// Resolves the address from a route attribute on the request's own class, else from the
        /// first interface carrying one; if several interfaces carry it, the pick follows
        /// GetInterfaces order, which is not a defined order.
        /// </summary>
        protected virtual async Task<Uri> GetUri(IRestRequest request)
        {
            var route = request.GetType().GetCustomAttribute<RequestRouteAttribute>();
            if (route == null)
            {
                var interfaceRequest =
                    request.GetType().GetInterfaces().Where(x => x.GetCustomAttribute<RequestRouteAttribute>() != null)
                        .FirstOrDefault();
                if(interfaceRequest == null)
                {
                    // A request with no route attribute on its class or any interface cannot be
                    // sent.
                    throw new InvalidOperationException("Could not locate resource uri.");
                }
                route = interfaceRequest.GetCustomAttribute<RequestRouteAttribute>();
            }

            var uri = InjectProperties(request, route);
            // The Uri constructor needs an absolute address, so a filled template such as
            // "orders/5" throws UriFormatException here. The task is already complete when
            // returned.
            return await Task.FromResult(new Uri(uri));
        }

        /// <summary>
        /// Releases the shared client; calls made through this service afterwards fail with
        /// ObjectDisposedException.
        /// </summary>
        public void Dispose()
        {
            httpClient.Dispose();
        }
    }
}
