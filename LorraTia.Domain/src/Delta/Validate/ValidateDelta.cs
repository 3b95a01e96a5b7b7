using LorraTia.Common;
using LorraTia.Common.Models;
using LorraTia.Domain.Delta.Service;
using LorraTia.Domain.User.Model;
using System;
using System.Collections.Generic;

namespace LorraTia.Domain.Delta.Validate
{
    //this class will validate sent data model and return a result
    public class ValidateDelta : IValidateDelta
    {
        private IManageDeltas manageDeltas = new ManageDeltas();
        private Logger log = Logger.Instance;
        private string field = "delta";
        private string message = "";

        /*
        Verifies if the supplied delta domain exists.
        An applicable message is returned in the supplied jsResponse.
       */
        public bool DeltaExists<T>(UserViewModel uvm, string deltaDomain, JSResponse<T> jsResponse)
        {
            if (deltaDomain != "matters" &&
                deltaDomain != "timetickets" &&
                deltaDomain != "notes" &&
                deltaDomain != "events" && 
                deltaDomain != "contacts" && 
                deltaDomain != "phone" && 
                deltaDomain != "tasks" &&
                deltaDomain != "xref" &&
                deltaDomain != "lawcodes" &&
                deltaDomain != "lawgroups")
            {
                jsResponse.success = false;
                message = "Domain Validation Error. The domain " + deltaDomain + " is not a valid delta endpoint. ";
                // Dictionary.Add throws if the "delta" key is already present in the response's
                // errors.
                jsResponse.error.Add(field, new List<string>() { message });
                log.Log(new LogValue() { logLevelOfMsg = LogLevel.ERROR, logLevelOfLogger = uvm.logLevel, message = message, username = uvm.user.webUserID });

                return false;
            }

            return true;
        }

        /*
        Verifies that a number or code (as string) for a delta was supplied
        to the API.  An applicable message is returned in the supplied jsResponse.
        Utility Routine.  This can be used in a case where an action will load/update a
        single delta but we don't need the delta record.
         */
        public bool DeltaSupplied<T>(UserViewModel uvm, string deltaNum, JSResponse<T> jsResponse)
        {
            if (String.IsNullOrWhiteSpace(deltaNum))
            {
                jsResponse.success = false;
                message = "Domain Validation Error. Domain is required and was not supplied. ";
                jsResponse.error.Add(field, new List<string>() { message });
                log.Log(new LogValue() { logLevelOfMsg = LogLevel.ERROR, logLevelOfLogger = uvm.logLevel, message = message, username = uvm.user.webUserID });

                return false;
            }
            return true;
        }

        /*
        Verifies that a number or code (as string) for a delta exists and
        and was supplied as supplied to the API.  An applicable message is returned in the supplied jsResponse.
        Utility Routine.  This can be used in a case where an action will load/update a
        single delta.
        */
        public bool DeltaSuppliedAndExists<T>(UserViewModel uvm, string deltaNum, JSResponse<T> jsResponse)
        {
            // The supplied check must run first so a blank value gets the "required" message, not
            // the "not a valid endpoint" one. Both write to the "delta" key, so at most one of
            // them adds an error.
            if (DeltaSupplied(uvm, deltaNum, jsResponse))
                if (DeltaExists(uvm, deltaNum, jsResponse))
                    return true;

            return false;
        }

        /* Verifies that begin and end dates are in valid timestamp notation
        as supplied to the API.  An applicable message is returned in the supplied jsResponse.
        Utility Routine.  This can be used in a case where an action will load/update a
        single delta.
        */
        public bool DeltaDatesAreValid<T>(UserViewModel uvm, string beginDate, string endDate, JSResponse<T> jsResponse, 
            out DateTime dtmBeginDate, out DateTime dtmEndDate)
        {
            String strBeginValidateMsg;
            String strEndValidateMsg;

            dtmBeginDate = DateUtils.ConvertTimestampMilliSec(beginDate, out strBeginValidateMsg);
            dtmEndDate = DateUtils.ConvertTimestampMilliSec(endDate, out strEndValidateMsg);

            bool valid = true;

            if (!String.IsNullOrWhiteSpace(strBeginValidateMsg))  //date not valid
            {
                jsResponse.success = false;
                // Separate keys for begin and end keep the two Add calls from clashing in
                // jsResponse.error.
                String field = "deltaBeginDate";
                message = "Begin Date Validation Error. " + strBeginValidateMsg;
                jsResponse.error.Add(field, new List<string>() { message });
                log.Log(new LogValue() { logLevelOfMsg = LogLevel.ERROR, logLevelOfLogger = uvm.logLevel, message = message, username = uvm.user.webUserID });

                valid = false;
            }

            if (!String.IsNullOrWhiteSpace(strEndValidateMsg))  //date not valid
            {
                jsResponse.success = false;
                String field = "deltaEndDate";
                message = "End Date Validation Error. " + strEndValidateMsg;
                jsResponse.error.Add(field, new List<string>() { message });
                log.Log(new LogValue() { logLevelOfMsg = LogLevel.ERROR, logLevelOfLogger = uvm.logLevel, message = message, username = uvm.user.webUserID });

                valid = false;
            }

            return valid;            
        }

    }

}
