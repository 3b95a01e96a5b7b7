using System;
using System.Collections.Generic;
using LorraTia.Domain.ActivityCode.Model;
using LorraTia.Domain.ActivityCode.Service;
using LorraTia.Common.Models;
using LorraTia.Domain.User.Service;
using LorraTia.Domain.User.Model;
using LorraTia.Common;
using LorraTia.DataAccessLayer.Models;

namespace LorraTia.Domain.ActivityCode.Validate
{
    //this class will validate sent data model and return a result
    public class ValidateActivityCode : IValidateActivityCode
    {
        private IManageActivityCodes manageActivityCodes = new ManageActivityCodes();
        private Logger log = Logger.Instance;
        private string field = "activityCodeNum";
        private string message = "";

        /// <summary>
        /// Returns false and adds an entry under "activityCodeNum" when no record matches. The
        /// lookup upper-cases both the column and the value.
        /// </summary>
        public bool ActivityCodeExists<T>(UserViewModel uvm, string activityCodeNum, JSResponse<T> jsResponse)
        {
            ActivityCodeModel activityCodeRec = manageActivityCodes.GetActivityCodeByUid(uvm, activityCodeNum);
            if (activityCodeRec == null)
            {
                jsResponse.success = false;
                message = "Activity Code Validation Error. No Activity Code was found with the submitted ID. ";
                // Dictionary.Add throws if this key is already present. Calling this after
                // ActivityCodeSupplied has failed on the same jsResponse would throw instead of
                // adding a second message.
                jsResponse.error.Add(field, new List<string>() { message });
                log.Log(new LogValue() { logLevelOfMsg = LogLevel.ERROR, logLevelOfLogger = uvm.logLevel, message = message, username = uvm.user.webUserID });

                return false;
            }

            return true;
        }

        /*
        Utility Routine. This can be used in a case where an action will load/update a
        single activity code but we don't need the activity code record.
        */
        public bool ActivityCodeSupplied<T>(UserViewModel uvm, string activityCodeNum, JSResponse<T> jsResponse)
        {
            if (String.IsNullOrWhiteSpace(activityCodeNum))
            {
                jsResponse.success = false;
                message = "Activity Code Validation Error. Activity Code is required and was not supplied. ";
                jsResponse.error.Add(field, new List<string>() { message });
                log.Log(new LogValue() { logLevelOfMsg = LogLevel.ERROR, logLevelOfLogger = uvm.logLevel, message = message, username = uvm.user.webUserID });

                return false;
            }
            return true;
        }

        /*
        Utility Routine. This can be used in a case where an action will load/update a
        single activity code.
        */
        public bool ActivityCodeSuppliedAndExists<T>(UserViewModel uvm, string activityCodeNum, JSResponse<T> jsResponse)
        {
            // Order matters: the existence check runs only when a code was supplied, so a blank
            // code never reaches the query and only one error is added under the same key.
            if (ActivityCodeSupplied(uvm, activityCodeNum, jsResponse))
                if (ActivityCodeExists(uvm, activityCodeNum, jsResponse))
                    return true;

            return false;
        }

    }

}
