/*
 * Validates a user given by app operator code. Failures go into the response's error dictionary
 * under the "userNum" key and are logged. UserSuppliedAndExists runs the presence check first and
 * the existence lookup only when it passes, so a blank code never reaches the database.
 */
using LorraTia.Common;
using LorraTia.Common.Models;
using LorraTia.Domain.User.Model;
using LorraTia.Domain.User.Service;
using System;
using System.Collections.Generic;
using System.Security.Claims;

namespace LorraTia.Domain.User.Validate
{
    public class ValidateUser: IValidateUser
    {
        IManageUsers manageUsers = new ManageUsers();
        private Logger log = Logger.Instance;
        private string field = "userNum";
        /// <summary>
        /// Holds the last message written; each failing check overwrites it.
        /// </summary>
        private string message = "";

        public bool UserExists<T>(UserViewModel uvm, string appOperator, JSResponse<T> jsResponse)
        {
            // The codes "@CP" and "@OP" pass without a lookup.
            if (appOperator != "@CP" && appOperator != "@OP")
            {
                UserModel user = manageUsers.GetUserByAppOperator(uvm, appOperator);

                if (user == null)
                {
                    jsResponse.success = false;
                    message = "User Validation Error. No User was found with the submitted ID. ";
                    // Add throws ArgumentException if "userNum" already has an entry.
                    // UserSuppliedAndExists avoids this, since UserSupplied writes the key only
                    // when it fails, and then this check is skipped.
                    jsResponse.error.Add(field, new List<string>() { message });
                    log.Log(new LogValue() { logLevelOfMsg = LogLevel.ERROR, logLevelOfLogger = uvm.logLevel, message = message, username = uvm.user.webUserID });

                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Restriction rule: a user has to be provided.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="jsResponse"></param>
        /// <param name="uvm"></param>
        /// <param name="appOperator"></param>
        /// <returns></returns>
        public bool UserSupplied<T>(UserViewModel uvm, string appOperator, JSResponse<T> jsResponse)
        {
            if (String.IsNullOrWhiteSpace(appOperator))
            {
                jsResponse.success = false;
                message = "User Validation Error. User is required and was not supplied. ";
                // The indexer replaces any earlier "userNum" messages instead of adding to them.
                jsResponse.error[field] = new List<string>() { message };
                log.Log(new LogValue() { logLevelOfMsg = LogLevel.ERROR, logLevelOfLogger = uvm.logLevel, message = message, username = uvm.user.webUserID });

                return false;
            }

            return true;
        }

        public bool UserSuppliedAndExists<T>(UserViewModel uvm, string Code, JSResponse<T> jsResponse)
        {
            if (UserSupplied(uvm, Code, jsResponse))
            {
                if (UserExists(uvm, Code, jsResponse))
                {
                    return true; 
                }
            }
            return false;
        }
    }
}
