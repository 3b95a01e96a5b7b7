/*
 * Wraps HttpWebRequest for JSON calls. CreateWebRequest sets the method, headers and timeout, and
 * for POST or PUT it already writes the body; GetWebResponse then sends the request and returns
 * the reply text. Non-success statuses surface as WebException, which callers hand to
 * ExceptionHelper.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;

namespace LantaDor.Helpers
{
    public static class ApiHelper
    {
        public static HttpWebRequest CreateWebRequest(HttpMethod method, string url, string token = null, string body = null)
        {
            // This is a process-wide setting, reassigned on every call, that limits later
            // connections to TLS 1.2.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = method.Method.ToUpper();
            request.ContentType = @"application/json";
            // Five minutes, in milliseconds.
            request.Timeout = 300000;
            
            if(token != null)
                request.Headers["Authorization"] = @"Bearer " + token;

            // A body given with any other method is not written.
            if (body != null && (method == HttpMethod.Post || method == HttpMethod.Put))
            {
                byte[] data = Encoding.UTF8.GetBytes(body);
                request.ContentLength = data.LongLength;
                using (var stream = request.GetRequestStream())
                {
                    stream.Write(data, 0, data.Length);
                    stream.Flush();
                    stream.Close();
                }
            }
            return request;
        }
        public static string GetWebResponse(HttpWebRequest webRequest)
        {
            using (HttpWebResponse response = (HttpWebResponse)webRequest.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
            {
                return reader.ReadToEnd();
            }
        }

       
    }

    public class BetterUri : Uri
    {
        public BetterUri(string uri) : base(uri) { }

        /// <summary>
        /// Returns the escaped absolute form instead of the unescaped display string that Uri
        /// gives.
        /// </summary>
        public override string ToString()
        {
            return AbsoluteUri;
        }
    }
}
