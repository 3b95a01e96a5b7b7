/*
 * Validates setting records with two required-text checks and also exposes a whole-model save
 * check. A failed text check marks the shared JSON response unsuccessful, stores its message under
 * lawSysIniNum and logs it at DEBUG3 using the caller's log level.
 */
using LorraTia.Common;
using LorraTia.Common.Models;
using LorraTia.Domain.Setting.Model;
using LorraTia.Domain.Setting.Service;
using LorraTia.Domain.User.Model;
using System.Collections.Generic;

namespace LorraTia.Domain.LawSysIni.Validate
{
    public class ValidateLawSysIni : IValidateLawSysIni
    {
        IManageLawSysIni manageLawSysIniModel = new ManageLawSysIni();
        Logger log = Logger.Instance;
        string field = "lawSysIniNum";
        string message = "";

        //Information Based Rules
        public bool ValidateLawSysIniSave<T>(UserViewModel uvm, LawSysIniModel model, JSResponse<T> jsResponse)
        {
            return true;
        }

        //Contract Based Rules
        public bool LawSysIniValueSupplied<T>(UserViewModel uvm, string value, JSResponse<T> jsResponse)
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

        /// <summary>
        /// Shares the lawSysIniNum error key with the value check. Because each failure assigns a
        /// new one-item list, only the last failing check's message stays in jsResponse.error.
        /// </summary>
        public bool LawSysIniNameSupplied<T>(UserViewModel uvm, string name, JSResponse<T> jsResponse)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                jsResponse.success = false;
                message = "User Option Validation Error. A Setting Name is required and was not supplied. ";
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
