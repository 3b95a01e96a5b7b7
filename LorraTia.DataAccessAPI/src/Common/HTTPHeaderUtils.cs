/*
 * Copies headers from an incoming request onto an outgoing HttpClient. getHeaderValue reads a
 * header's first value, or an empty string when the header is missing. The three ProcessHeaders
 * variants use it to forward APISessionId and a bearer token, and to turn the request's
 * Content-Type into an Accept header. Each variant writes into the client's DefaultRequestHeaders,
 * so the values apply to every later call on that client, and repeated calls append more values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web;
using Newtonsoft.Json.Linq;

namespace LorraTia.DataAccessAPI.Common
{
    public static class HTTPHeaderUtils
    {
        public static string getHeaderValue(HttpRequestHeaders hdr, string headerName)
        {
            if (hdr.Contains(headerName))
            {
                IEnumerable<String> valueList;
                hdr.TryGetValues(headerName, out valueList);
                return valueList.FirstOrDefault();
            }

            return "";
        }

        public static bool ProcessHeaders(HttpClient client, HttpRequestMessage httpReqMsg)
        {
            var apiSessionId = HTTPHeaderUtils.getHeaderValue(httpReqMsg.Headers, "APISessionId");
            // An empty string means the header was missing, matching getHeaderValue's default.
            if (apiSessionId != "")
            {
                client.DefaultRequestHeaders.Add("APISessionId", apiSessionId);
            }
            string authHeader = HTTPHeaderUtils.getHeaderValue(httpReqMsg.Headers, "Authorization");
            if (authHeader != "")
            {
                // Both casings of the prefix are removed wherever they occur, so "Bearer abc"
                // becomes "abc" and is sent again as "Bearer abc".
                authHeader = authHeader.Replace("Bearer ", "");
                authHeader = authHeader.Replace("bearer ", "");
                client.DefaultRequestHeaders.Authorization =
                    new AuthenticationHeaderValue("Bearer", authHeader);
            }

            // Only the media type is copied and parameters are dropped, so "application/json;
            // charset=utf-8" becomes Accept "application/json".
            MediaTypeHeaderValue requestContentType = httpReqMsg.Content.Headers.ContentType;
            if (requestContentType != null)
            {
                client.DefaultRequestHeaders.Accept.Add(
                    new MediaTypeWithQualityHeaderValue(requestContentType.MediaType));
            }

            return true;
        }

        public static bool ProcessHeaders_Upload(HttpClient client, HttpRequestMessage httpReqMsg)
        {
            var apiSessionId = HTTPHeaderUtils.getHeaderValue(httpReqMsg.Headers, "APISessionId");
            // Unlike ProcessHeaders, nothing is checked here, so a missing header still sets an
            // empty session id and an empty token.
            string authHeader = HTTPHeaderUtils.getHeaderValue(httpReqMsg.Headers, "Authorization");
            authHeader = authHeader.Replace("Bearer ", "");
            authHeader = authHeader.Replace("bearer ", "");
            client.DefaultRequestHeaders.Authorization =
                new AuthenticationHeaderValue("Bearer", authHeader);
            client.DefaultRequestHeaders.Add("APISessionId", apiSessionId);
            return true;
        }

        public static bool ProcessHeaders_TokenRequest(HttpClient client, HttpRequestMessage httpReqMsg)
        {
            // Token requests copy only the Accept header and leave the session and authorization
            // headers untouched.
            MediaTypeHeaderValue requestContentType = httpReqMsg.Content.Headers.ContentType;
            if (requestContentType != null)
            {
                client.DefaultRequestHeaders.Accept.Add(
                    new MediaTypeWithQualityHeaderValue(requestContentType.MediaType));
            }
            return true;
        }
    }
}
