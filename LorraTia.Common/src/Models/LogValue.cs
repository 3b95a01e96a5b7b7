/*
 * Carries one log entry: user, text, optional exception, the entry's level and the logger's level.
 * These default to "unknown", INFO and ERROR.
 */
using System;

namespace LorraTia.Common.Models
{
    public class LogValue {

      public String username;
      public String message;
      public Exception ex;

      public LogLevel logLevelOfMsg;
      public LogLevel logLevelOfLogger;
      public LogValue()
      {
        username = "unknown";
        logLevelOfMsg = LogLevel.INFO;
        logLevelOfLogger = LogLevel.ERROR;
      }

    }
}
