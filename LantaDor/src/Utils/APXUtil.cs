/*
 * Sends JSON HTTP requests and returns the response body as a string. GetApxUrl supplies the base
 * URL, which callers pass to CallRest or CallRestAsync together with a relative path, an optional
 * Authorization value and the method. Both send methods build the request the same way. On a
 * response failure they write the error to a temp-folder log and return an empty string;
 * CallRestAsync also returns the error text through its ref parameter.
 */
using System;
using Newtonsoft.Json;
using System.Web;
using System.Net;
using System.IO;
using System.Net.Http;
using System.Dynamic;

namespace LantaDor.Utils
{
    public static class APXUtil
    {       
        #region Public Method

        /// <summary>
        /// Returns the base host only. Callers pass it as APXURL, and CallRest joins it to
        /// relativeUrl with plain string concatenation. The host program's appSettings "ApxUrl"
        /// names it (e.g. 127.0.0.1:5110 for the gateway stand-in).
        /// </summary>
        public static string GetApxUrl()
        {
            // Falls back to a built-in default host when appSettings has no ApxUrl key.
            return System.Configuration.ConfigurationManager.AppSettings["ApxUrl"] ?? "apxtest.example";
        }

        #region  Sync Call Rest

        public static string CallRest(
            object requestParam,
            string relativeUrl,
            string authorization,
            string method, string APXURL)
        {
            string result = string.Empty;

            dynamic header = new ExpandoObject();

            // No slash is inserted, so relativeUrl must begin with one unless APXURL already ends
            // with one.
            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(APXURL + relativeUrl);

            // Only an exact empty string skips the header.
            if (authorization != string.Empty)
            {
                httpWebRequest.Headers.Add("Authorization", authorization);
            }

            httpWebRequest.ContentType = "application/json";
            // Timeout is in milliseconds: 1,000,000 ms is 1,000 seconds, about 16.7 minutes.
            httpWebRequest.Timeout = 1000000;
            httpWebRequest.Accept = "application/json";
            httpWebRequest.Method = method;

            // The comparison is case-sensitive: only exactly "GET" skips the body, and any other
            // string, including "get", writes one.
            if (method != "GET")
            {
                using (var streamWriter = new StreamWriter(httpWebRequest.GetRequestStream()))
                {
                    // The dynamic cast picks the Write overload from the runtime type, so a string
                    // is written verbatim and other objects fall to Write(object), which writes
                    // their ToString() text. Callers therefore pass JSON that is already
                    // serialized. This step runs before the try block, so an error here reaches
                    // the caller rather than the log.
                    streamWriter.Write((dynamic)requestParam);
                    streamWriter.Flush();
                    streamWriter.Close();
                }
            }

            try
            {
                // GetResponse throws a WebException for error status codes as well as for
                // connection failures, so both cases end in the catch block with an empty result.
                var httpResponse = (HttpWebResponse)httpWebRequest.GetResponse();

                using (var streamReader = new StreamReader(httpResponse.GetResponseStream()))
                {
                    result = streamReader.ReadToEnd();
                }
            }
            catch (Exception ex)
            {
                string ErrorMessage = "";
                ErrorMessage = ex.Message + " (Thrown by: " + ex.TargetSite + ")";
                ErrorMessage += "Error Connecting to the PayNow servers:.  Error: " + ex.Message + " (Thrown by: " + ex.TargetSite + ")";
                // WriteAllText replaces the file, so only the most recent failure is kept.
                File.WriteAllText(Path.GetTempPath() + "\\LantaDor-Error.log", ErrorMessage + Environment.NewLine + ex.StackTrace);
            }

            return result;
        }

        #endregion

        #region Async Call Rest

        public static string CallRestAsync(
          object requestParam,
          string relativeUrl,
          string authorization,
          string method, string APXURL, ref string ErrorMessage)
        {
            // Cleared first, so an empty ErrorMessage after the call means no response failure was
            // caught.
            ErrorMessage = "";
            string result = string.Empty;

            dynamic header = new ExpandoObject();

            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(APXURL + relativeUrl);

            if (authorization != string.Empty)
            {
                httpWebRequest.Headers.Add("Authorization", authorization);
            }

            httpWebRequest.ContentType = "application/json";
            httpWebRequest.Timeout = 1000000;
            httpWebRequest.Accept = "application/json";
            httpWebRequest.Method = method;

            if (method != "GET")
            {
                using (var streamWriter = new StreamWriter(httpWebRequest.GetRequestStream()))
                {
                    streamWriter.Write((dynamic)requestParam);
                    streamWriter.Flush();
                    streamWriter.Close();
                }
            }

            try
            {
                var httpResponse = (HttpWebResponse)httpWebRequest.GetResponse();

                using (var streamReader = new StreamReader(httpResponse.GetResponseStream()))
                {
                    result = streamReader.ReadToEnd();
                }
            }
            catch (Exception ex)
            {
                ErrorMessage = ex.Message + " (Thrown by: " + ex.TargetSite + ")";
                ErrorMessage += "Error Connecting to the PayNow servers:.  Error: " + ex.Message + " (Thrown by: " + ex.TargetSite + ")";
                File.WriteAllText(Path.GetTempPath() + "\\LantaDor-Error.log", ErrorMessage + Environment.NewLine + ex.StackTrace);
            }

            return result;
        }

        #endregion

        #endregion
    }
}
