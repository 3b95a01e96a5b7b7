/*
 * Turns a failed API response body into either a log entry or an exception. A 401 or 403 status
 * always throws AuthorizationException, whatever throwException says. Other failures are logged or
 * thrown depending on that flag.
 */
using System;
using LantaDor.Common;
using Newtonsoft.Json;

namespace APX_Service.Utils
{
    public static class ApxUtils
    {
        public static void HandleApiCallFailure(this string responseStr, string message, ILog log, bool throwException = false)
        {
            // A body that deserializes to null carries no details, so only the message is logged
            // or thrown. A body that isn't valid JSON makes this call throw.
            var errorResponse = JsonConvert.DeserializeObject<ErrorResponse>(responseStr);
            if (errorResponse == null)
            {
                if (!throwException)
                {
                    log.Error(message, "");
                }
                else
                {
                    throw new Exception(message, new Exception(""));
                }                     
            }
            else
            {
                if (errorResponse.StatusCode == 401 ||
                    errorResponse.StatusCode == 403)
                {
                    throw new Objects.AuthorizationException("Authorization failed.", new Exception(message));
                }

                if (!throwException)
                {
                    log.Error(message, errorResponse.Message);
                }
                else
                {
                    throw new Exception(message, new Exception(errorResponse.Message));
                }
            }
        }
    }
}
