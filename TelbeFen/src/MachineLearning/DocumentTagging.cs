/*
 * Sends a document file to a tagging web service for COM callers and reports the outcome as a
 * JSON-serialized Response. The public method reads the file into memory, then the private
 * overload posts the raw bytes with the caller's token and wraps the service's reply text in
 * Content. A failure in reading the file or calling the service is logged and returned as a
 * Response with Success false rather than thrown.
 */
using TelbeFen.Common;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Runtime.InteropServices;

namespace TelbeFen.MachineLearning
{
    [ComVisible(true)]
    [Guid("f4c09ba1-d6b1-464a-8b94-63848aeabadf")]
    [ClassInterface(ClassInterfaceType.None)]
    public class DocumentTagging : IDocumentTagging
    {
        public DocumentTagging()
        {
            // SecurityProtocol is process-wide, so creating this object switches later
            // ServicePointManager connections in the whole process to TLS 1.2.
            System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
        }

        public string SendTaggingRequest(string url, string token, string filePath)
        {
            var fileBytes = GetFileBytes(filePath);
            if (fileBytes == null)
            {
                return JsonConvert.SerializeObject(new Common.Response { Success = false, Message = "Unable to open file for tagging." });
            }

            return SendTaggingRequest(url, token, fileBytes);
        }

        private string SendTaggingRequest(string url, string token, byte[] documentData)
        {
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = HttpMethod.Post.ToString().ToUpper();
                request.ContentType = "application/octet-stream";
                // The token is sent unchanged, so any scheme prefix must already be part of it.
                request.Headers["Authorization"] = token;

                using (var stream = request.GetRequestStream())
                {
                    stream.Write(documentData, 0, documentData.Length);
                }

                // A 4xx or 5xx status makes GetResponse throw WebException, so such replies take
                // the failure path below.
                using (var response = (HttpWebResponse)request.GetResponse())
                using (var reader = new StreamReader(response.GetResponseStream()))
                {
                    var result = reader.ReadToEnd();
                    // Content holds the reply as one string, so JSON from the service appears
                    // escaped inside this JSON.
                    return JsonConvert.SerializeObject(new Common.Response { Message = "Document tagging was successful.", Content = result });
                }
            }
            catch (Exception ex)
            {
                Log.RecordError(GetType().Assembly.Location, "Failed to send file for tagging", ex.Message);
                return JsonConvert.SerializeObject(new Common.Response { Success = false, Message = "Failed to send file for tagging." });
            }
        }

        private byte[] GetFileBytes(string filePath)
        {
            try
            {
                // An empty file gives an empty array, not null, and is still sent.
                return File.ReadAllBytes(filePath);
            }
            catch (Exception ex)
            {
                Log.RecordError(GetType().Assembly.Location, $"Unable to read file: '{filePath}'", ex.Message);
                return null;
            }
        }
    }
}
