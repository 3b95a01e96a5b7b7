/*
 * Guards user-option saves by requiring a non-blank name and value. A failed check sets
 * jsResponse.success to false, puts one message under userOptionNum, logs it at DEBUG3 and returns
 * false so the caller can stop.
 */
using LorraTia.Common;
using LorraTia.Common.Models;
using LorraTia.Domain.Setting.Service;
using LorraTia.Domain.User.Model;
using System.Collections.Generic;

namespace LorraTia.Domain.UserOption.Validate
{
    public class ValidateUserOption : IValidateUserOption
    {
        IManageUserOption manageUserOptionModel = new ManageUserOption();
        Logger log = Logger.Instance;
        string field = "userOptionNum";
        string message = "";

        /// <summary>
        /// Example: the value " " is whitespace-only, so the check fails and returns false. Any
        /// other non-empty text passes without touching jsResponse or the logger.
        /// </summary>
        public bool UserOptionValueSupplied<T>(UserViewModel uvm, string value, JSResponse<T> jsResponse)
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
        /// A blank name fails the same way. Because the key is shared with the value check, running
        /// both on bad input leaves only this later message in the error list.
        /// </summary>
        public bool UserOptionNameSupplied<T>(UserViewModel uvm, string name, JSResponse<T> jsResponse)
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
