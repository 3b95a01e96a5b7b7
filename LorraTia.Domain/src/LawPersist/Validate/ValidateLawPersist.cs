/*
 * Checks that a persisted setting's name or value is present before it is used. On failure it
 * marks the shared JSON response unsuccessful, stores the message under the lawPersistNum key and
 * logs it at DEBUG3 using the user's own log level.
 */
using LorraTia.Common;
using LorraTia.Common.Models;
using LorraTia.Domain.Setting.Service;
using LorraTia.Domain.User.Model;
using System.Collections.Generic;

namespace LorraTia.Domain.LawPersist.Validate
{
    public class ValidateLawPersist : IValidateLawPersist
    {
        IManageLawPersist manageLawPersistModel = new ManageLawPersist();
        Logger log = Logger.Instance;
        string field = "lawPersistNum";
        string message = "";

        /// <summary>
        /// Null, empty and whitespace-only values such as "  " all fail. uvm and uvm.user are read
        /// only on that failure path, so they must be non-null whenever the value is blank.
        /// </summary>
        public bool LawPersistValueSupplied<T>(UserViewModel uvm, string value, JSResponse<T> jsResponse)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                jsResponse.success = false;
                message = "User Option Validation Error. A Setting Value is required and was not supplied. ";
                jsResponse.error[field] = new List<string> { message };
                log.Log(new LogValue
                {
                    logLevelOfMsg = LogLevel.DEBUG3,
                    logLevelOfLogger = uvm.logLevel,
                    message = message,
                    username = uvm.user.webUserID
                });
                return false;
            }
            return true;
        }
        public bool LawPersistNameSupplied<T>(UserViewModel uvm, string name, JSResponse<T> jsResponse)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                jsResponse.success = false;
                message = "User Option Validation Error. A Setting Name is required and was not supplied. ";
                // Both checks write under the same key and assign a fresh one-item list, so when
                // both fail, the later failure's message replaces the earlier one instead of
                // adding to it.
                jsResponse.error[field] = new List<string> { message };
                log.Log(new LogValue
                {
                    logLevelOfMsg = LogLevel.DEBUG3,
                    logLevelOfLogger = uvm.logLevel,
                    message = message,
                    username = uvm.user.webUserID
                });
                return false;
            }
            return true;
        }
    }
}
