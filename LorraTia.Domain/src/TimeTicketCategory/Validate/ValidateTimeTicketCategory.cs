using LorraTia.Common;
using LorraTia.Common.Models;
using LorraTia.Domain.User.Model;
using LorraTia.Domain.TimeTicketCategory.Model;
using LorraTia.Domain.TimeTicketCategory.Service;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace LorraTia.Domain.TimeTicketCategory.Validate
{
    /// <summary>
    /// Checks a submitted category code; on failure marks the response unsuccessful, adds an error
    /// under "taskCode" and logs a warning.
    /// </summary>
    public class ValidateTimeTicketCategory : IValidateTimeTicketCategory
    {
        private IManageTimeTicketCategorys manageTimeTicketCategorys = new ManageTimeTicketCategorys();

        Logger log = Logger.Instance;

        string field = "taskCode";
        string message = "";

        /// <summary>
        /// Returns True if the TimeTicketCategory exists
        /// </summary>
        /// <param name="timeTicketCategoryNum"></param> Not guaranteed to be present by this method
        /// <param name="uvm"></param> This method should not reject for the existance that 
        /// <param name="jsResponse"></param>
        /// <returns></returns>
        public bool TimeTicketCategoryExists<T>(UserViewModel uvm, string timeTicketCategoryNum, JSResponse<T> jsResponse)
        {
            // Looks up by category code; null or blank input simply finds nothing.
            TimeTicketCategoryModel timeTicketCategory = manageTimeTicketCategorys.GetTimeTicketCategoryByUid(uvm, timeTicketCategoryNum);

            if (timeTicketCategory == null)
            {
                jsResponse.success = false;
                message = "Task Based Code Validation Error. No Task Based Code was found with the submitted ID. ";
                // error.Add throws if "taskCode" is already present, so only one failing check may
                // run per response.
                jsResponse.error.Add(field, new List<string> { message });
                // Logging needs uvm.user set, since its webUserID is read.
                log.Log(new LogValue
                {
                    logLevelOfMsg = LogLevel.Warning,
                    logLevelOfLogger = uvm.logLevel,
                    message = (message),
                    username = uvm.user.webUserID
                });
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns True if the TimeTicketCategory is supplied
        /// </summary>
        /// <param name="timeTicketCategoryNum"></param> Guaranteed to be present by this method
        /// <param name="uvm"></param> This method should  reject if the TimeTicketCategory was not supplied
        /// <param name="jsResponse"></param>
        /// <returns></returns>
        public bool TimeTicketCategorySupplied<T>(UserViewModel uvm, string timeTicketCategoryNum, JSResponse<T> jsResponse)
        {
            // Null, empty and whitespace-only codes all count as not supplied.
            if (String.IsNullOrWhiteSpace(timeTicketCategoryNum))
            {
                jsResponse.success = false;
                message = "Task Based Code Validation Error. Task Based Code is required and was not supplied. ";
                jsResponse.error.Add(field, new List<string> { message });
                log.Log(new LogValue
                {
                    logLevelOfMsg = LogLevel.Warning,
                    logLevelOfLogger = uvm.logLevel,
                    message = (message),
                    username = uvm.user.webUserID
                });
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns True if TimeTicketCategory is supplied and Exists
        /// </summary>
        /// <param name="timeTicketCategoryNum"></param> 
        /// <param name="uvm"></param> 
        /// <param name="jsResponse"></param>
        /// <returns></returns>
        public bool TimeTicketCategorySuppliedAndExists<T>(UserViewModel uvm, string timeTicketCategoryNum, JSResponse<T> jsResponse)
        {
            // Existence is checked only once the code is supplied, so at most one error is added
            // and the empty-code lookup is skipped.
            if (TimeTicketCategorySupplied<T>(uvm, timeTicketCategoryNum, jsResponse))
            {
                if (TimeTicketCategoryExists<T>(uvm, timeTicketCategoryNum, jsResponse))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
