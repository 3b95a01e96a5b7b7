using LorraTia.Common;
using LorraTia.Common.Models;
using LorraTia.Domain.User.Model;
using LorraTia.Domain.TimeTicketType.Model;
using LorraTia.Domain.TimeTicketType.Service;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace LorraTia.Domain.TimeTicketType.Validate
{
    /// <summary>
    /// Checks a submitted time-ticket type code against the fixed type list; failures are reported
    /// under "taskCode".
    /// </summary>
    public class ValidateTimeTicketType : IValidateTimeTicketType
    {
        Logger log = Logger.Instance;
        string field = "taskCode";
        string message = "";

        private IManageTimeTicketTypes manageTimeTicketTypes = new ManageTimeTicketTypes();


        /// <summary>
        /// Returns True if the TimeTicketType exists
        /// </summary>
        /// <param name="timeTicketTypeNum"></param> Not guaranteed to be present by this method
        /// <param name="uvm"></param> This method should not reject for the existance that 
        /// <param name="jsResponse"></param>
        /// <returns></returns>
        public bool TimeTicketTypeExists<T>(UserViewModel uvm, string timeTicketTypeNum, JSResponse<T> jsResponse)
        {
            // Looks up in the fixed list; null or unknown codes return null.
            TimeTicketTypeModel timeTicketType = manageTimeTicketTypes.GetTimeTicketTypeByUid(uvm, timeTicketTypeNum);

            if (timeTicketType == null)
            {
                jsResponse.success = false;
                message = "Task Based Code Validation Error. No Task Based Code was found with the submitted ID. ";
                // error.Add throws if "taskCode" already holds an error, for instance one added by
                // a category check on the same response.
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
        /// Returns True if the TimeTicketType is supplied
        /// </summary>
        /// <param name="timeTicketTypeNum"></param> Guaranteed to be present by this method
        /// <param name="uvm"></param> This method should  reject if the TimeTicketType was not supplied
        /// <param name="jsResponse"></param>
        /// <returns></returns>
        public bool TimeTicketTypeSupplied<T>(UserViewModel uvm, string timeTicketTypeNum, JSResponse<T> jsResponse)
        {
            // Null, empty and whitespace-only codes are all rejected.
            if (String.IsNullOrWhiteSpace(timeTicketTypeNum))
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
        /// Returns True if TimeTicketType is supplied and Exists
        /// </summary>
        /// <param name="timeTicketTypeNum"></param> 
        /// <param name="uvm"></param> 
        /// <param name="jsResponse"></param>
        /// <returns></returns>
        public bool TimeTicketTypeSuppliedAndExists<T>(UserViewModel uvm, string timeTicketTypeNum, JSResponse<T> jsResponse)
        {
            // Stops at the first failure, so only one error entry is added.
            if (TimeTicketTypeSupplied<T>(uvm, timeTicketTypeNum, jsResponse))
            {
                if (TimeTicketTypeExists<T>(uvm, timeTicketTypeNum, jsResponse))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
