/*
 * Wraps an NLog logger behind ILog. Error with an exception appends the message of that exception
 * and of every inner exception. Error with details joins the message and the details with " : ".
 */
using System;
using NLog;

namespace APX_Service.Utils
{
    public class Log : ILog
    {
        private readonly ILogger log = LogManager.GetCurrentClassLogger();

        public void Info(string message)
        {
            log.Info(message);
        }

        public void Error(string message, Exception exception = null)
        {
            if (exception != null)
            {
                log.Error(GetExceptionMessages(message, exception) ?? "");
            }
            else
            {
                log.Error(message);
            }
        }

        public void Error(string message, string details)
        {
            log.Error(message + " : " + details);
        }

        private string GetExceptionMessages(string message, Exception exception)
        {
            if (exception == null)
            {
                return message;
            }

            // The recursion walks the InnerException chain. For example, message "Failed" with
            // exception "A" whose inner exception is "B" gives "Failed : A : B".
            return message += " : " + GetExceptionMessages(exception.Message, exception.InnerException);
        }
    }
}
