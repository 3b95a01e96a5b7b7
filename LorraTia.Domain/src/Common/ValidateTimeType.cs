/*
 * Validates a time type value for a request. Any failure is recorded in the response's error map
 * under "time" and logged as a warning at the user's log level.
 */
using LorraTia.Common;
using LorraTia.Common.Models;
using LorraTia.Domain.User.Model;
using System;
using System.Collections.Generic;

namespace LorraTia.Domain.Common
{
    public class ValidateTimeType
    {
        public bool TimeTypeSuppliedAndValid<T>(UserViewModel uvm, string calcTimeType, JSResponse<T> jsResponse) {
            LorraTia.Common.Logger log = LorraTia.Common.Logger.Instance;

            string field = "time";
            string message = "";

            // Null, empty or whitespace-only values fail as missing before the allowed-value check
            // runs.
            if (string.IsNullOrWhiteSpace(calcTimeType)) {
                jsResponse.success = false;
                message = "Time Type Validation Error. Time Type is required and was not supplied. ";
                jsResponse.error[field] = new List<string>() { message };
                log.Log(new LogValue { logLevelOfMsg = LogLevel.WARN, logLevelOfLogger = uvm.logLevel, message = message, username = uvm.user.webUserID });
                return false;
            }
            // The comparison is exact and case-sensitive, so only "TEXT", "NULL" or "TIME" pass;
            // "time" or " TIME" fail. The indexer assignment replaces any earlier error under
            // "time".
            if (calcTimeType != "TEXT" && calcTimeType != "NULL" && calcTimeType != "TIME") {
                jsResponse.success = false;
                message = "Time Type Validation Error. The Time Type supplied is not a valid value. ";
                jsResponse.error[field] = new List<string>() { message };
                log.Log(new LogValue { logLevelOfMsg = LogLevel.WARN, logLevelOfLogger = uvm.logLevel, message = message, username = uvm.user.webUserID });
                return false;
            }
            return true;

        }
    }
}
