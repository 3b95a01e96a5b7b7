/*
 * Turns any exception into an ErrorResponse JSON string for callers such as GetToken. A
 * WebException yields the server's own error body when that body parses; otherwise it yields the
 * HTTP status and description. Other exceptions, and web failures with no reply at all, become
 * status 500.
 */
using LantaDor.Common;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Net;

namespace LantaDor.Helpers
{
    public static class ExceptionHelper
    {
        public static string HandleException(Exception e, string displayMessage = null)
        {
            if (e is WebException)
            {
                WebException we = e as WebException;

                // Failures such as timeouts or refused connections have no reply, so there is no
                // HTTP status to report.
                if (we.Response == null)
                {
                    return JsonConvert.SerializeObject(new ErrorResponse
                    {
                        StatusCode = 500,
                        Message = we.Message,
                        DisplayMessage = we.Message
                    });
                }

                using (StreamReader reader = new StreamReader(we.Response.GetResponseStream()))
                {
                    try
                    {
                        // An empty body deserializes to null and a non-JSON body throws; both
                        // cases fall back to the HTTP status line.
                        ErrorResponse apxError = JsonConvert.DeserializeObject<ErrorResponse>(reader.ReadToEnd());

                        // Re-serializing renames incoming "status" and "error" keys to HttpStatus
                        // and Message.
                        if (apxError != null)
                            return JsonConvert.SerializeObject(apxError);
                        else
                            return CreateErrorResponse(we, displayMessage, reader.ReadToEnd());
                    }
                    catch (Exception)
                    {
                        return CreateErrorResponse(we, displayMessage);
                    }

                }
            }
            else
                return JsonConvert.SerializeObject(new ErrorResponse
                {
                    StatusCode = 500,
                    Message = e.Message,
                    DisplayMessage = displayMessage != null ? displayMessage : "An unexpected error occurred. " + e.Message

                });

        }

        private static string CreateErrorResponse(WebException we, string displayMessage = null, string message = null)
        {

            var resp = ((HttpWebResponse)we.Response);
            return JsonConvert.SerializeObject(new ErrorResponse
            {
                StatusCode = (int)resp.StatusCode,
                Message = resp.StatusDescription,
                DisplayMessage = displayMessage != null ? displayMessage : ""
            });


        }

    }
}
