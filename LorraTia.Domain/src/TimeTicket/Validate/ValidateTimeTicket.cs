/*
 * Checks a time ticket before saving and reports every problem through the caller's JSResponse.
 * ValidateTimeTicketSave treats each field as required, while ValidateTimeTicketSave_PatchUpdate
 * checks only non-null fields and reads null as not sent. Neither stops at the first failure; when
 * a helper in this class fails, it sets success to false, stores a message under its field name in
 * the response's error collection and logs it at error level. Related records go to the Matter,
 * TimeKeeper, Contact, ActivityCode and TimeTicketCategory validators. A system setting switches
 * the activity-code check on or off, and the matter's task-based billing flag decides whether the
 * task code is checked or cleared.
 */
using LorraTia.Common;
using LorraTia.Common.Models;
using LorraTia.Domain.User.Model;
using System;
using System.Collections.Generic;

namespace LorraTia.Domain.TimeTicket.Validate
{
    public class ValidateTimeTicket: IValidateTimeTicket
    {
        private Logger log = Logger.Instance;
        String field = "lawNoteNum";
        /// <summary>
        /// Shared scratch text for the helper methods, each of which overwrites it before use.
        /// </summary>
        private string message = "";

        /// <summary>
        /// This method takes in a model to be validated and then checks it 
        /// </summary>
        /// <typeparam name="T">
        /// This is the data type for the model that it returns in the jsResponse.
        /// </typeparam>
        public Boolean ValidateTimeTicketSave<T>(UserViewModel uvm, Model.TimeTicketModel model, JSResponse<T> jsResponse)
        {
            // result starts true and is only ever set to false, so every check below still runs
            // after an earlier one fails, and the response collects all errors at once.
            Boolean result = true;
            Matter.Validate.IValidateMatterExt validateMatter = new Matter.Validate.ValidateMatterExt();
            ActivityCode.Validate.IValidateActivityCode validateActivityCode = new ActivityCode.Validate.ValidateActivityCode();
            TimeKeeper.Validate.IValidateTimeKeeper validateTimeKeeper = new TimeKeeper.Validate.ValidateTimeKeeper();
            TimeTicketCategory.Validate.IValidateTimeTicketCategory validateTimeTicketCategory = new TimeTicketCategory.Validate.ValidateTimeTicketCategory();
            Contact.Validate.IValidateContact validateContact = new Contact.Validate.ValidateContact();

            Setting.Service.IManageSettingViewModels manageSetting = new Setting.Service.ManageSettingViewModels();
            // Only an explicit true enables the activity-code check; a null or false setting skips
            // it.
            Boolean? forceAC = manageSetting.GetSettingViewModel(uvm).settingsSystemSetup.forceActivityCodes;

            Matter.Service.IManageMattersExt mext = new Matter.Service.ManageMattersExt();
            // This lookup runs before matterNum is validated. When no matter record is found, ?.
            // yields null, which the task-code step treats like false, so the task code is
            // cleared.
            Boolean? taskBillingEnabled = mext.GetMattersExtByUid(uvm, model.matterNum)?.taskBasedBilling;

            //Matter validation
            if (!validateMatter.MatterSuppliedAndExists<T>(uvm, model.matterNum, jsResponse))
                result = false;

            //TimeKeeper validation
            if (!validateTimeKeeper.TimeKeeperSuppliedAndExists<T>(uvm, model.timeKeeper, jsResponse, true))
                result = false;

            //Contact validation
            if (!validateContact.ContactSuppliedAndExists<T>(uvm, model.clientNum, jsResponse))
                result = false;

            //ActivityCode validation (only if the system setting is on)
            if (forceAC == true)
                if (!validateActivityCode.ActivityCodeSuppliedAndExists<T>(uvm, model.activityCode, jsResponse))
                    result = false;

            //TimeTicketCategory validation (only if task billing is enabled for the matter)
            if (taskBillingEnabled == true)
            {
                // A task code is required, and must exist, only when the matter's flag is exactly
                // true.
                if (!validateTimeTicketCategory.TimeTicketCategorySuppliedAndExists<T>(uvm, model.taskCode, jsResponse))
                    result = false;
            }
            else
            {
                // This writes into the caller's model object, so after return the caller holds the
                // cleared task code whatever it sent.
                model.taskCode = ""; // taskCode is an empty string when taskBillingEnabled is false.
            }

            //Time Ticket model validation
            if (!ValidateDuration<T>(uvm, model.hours, jsResponse))
                result = false;

            // Full saves require nonBillableHours, so an empty or whitespace value fails, even
            // though zero or a negative amount above -9900 would pass.
            if (!ValidateNonBillableHours<T>(uvm, model.nonBillableHours, jsResponse))
                result = false;

            // Only presence is checked here: any number, including 0 or a negative one, passes.
            if (!ValidateflatRateAmount<T>(uvm, model.flatRateAmount, jsResponse))
                result = false;

            if (!ValidatetaxStatus<T>(uvm, model.taxStatus, jsResponse))
                result = false;

            // A blank master matter number passes; only a non-blank one is looked up.
            if (!ValidateMasterMatterNumExists<T>(uvm, model.masterMatterNum, jsResponse))
                result = false;

            //Billing Type validation
            Common.ValidateBillingType vbt = new Common.ValidateBillingType();
            if (!vbt.BillingTypeSuppliedAndValid(uvm, model.type, jsResponse))
                result = false;

            Common.ValidateAbDBType vadbt = new Common.ValidateAbDBType();
            if (!vadbt.AbDBTypeValid(uvm, model.abdb_uid, jsResponse))
                result = false;

            return result;
        }

        /// <summary>
        /// This method takes in a model to be validated and then checks it 
        /// </summary>
        /// <typeparam name="T">
        /// This is the data type for the model that it returns in the jsResponse.
        /// </typeparam>
        public Boolean ValidateTimeTicketSave_PatchUpdate<T>(UserViewModel uvm, Model.TimeTicketModel model, JSResponse<T> jsResponse)
        {
            // Follows the same flow as the full save, but a null property means the update leaves
            // it out, and its check is skipped. A value that is sent but empty is still checked:
            // hours sent as an empty string passes the null test and then fails ValidateDuration's
            // required check.
            Boolean result = true;
            Matter.Validate.IValidateMatterExt validateMatter = new Matter.Validate.ValidateMatterExt();
            ActivityCode.Validate.IValidateActivityCode validateActivityCode = new ActivityCode.Validate.ValidateActivityCode();
            TimeKeeper.Validate.IValidateTimeKeeper validateTimeKeeper = new TimeKeeper.Validate.ValidateTimeKeeper();
            TimeTicketCategory.Validate.IValidateTimeTicketCategory validateTimeTicketCategory = new TimeTicketCategory.Validate.ValidateTimeTicketCategory();
            Contact.Validate.IValidateContact validateContact = new Contact.Validate.ValidateContact();

            Setting.Service.IManageSettingViewModels manageSetting = new Setting.Service.ManageSettingViewModels();
            Boolean? forceAC = manageSetting.GetSettingViewModel(uvm).settingsSystemSetup.forceActivityCodes;

            Matter.Service.IManageMattersExt mext = new Matter.Service.ManageMattersExt();
            // When the update leaves out matterNum, this lookup runs with null. That gives a null
            // flag, and the task code below is then left as sent.
            Boolean? taskBillingEnabled = mext.GetMattersExtByUid(uvm, model.matterNum)?.taskBasedBilling;

            //Matter validation
            if (model.matterNum != null)
                if (!validateMatter.MatterSuppliedAndExists<T>(uvm, model.matterNum, jsResponse))
                    result = false;

            //TimeKeeper validation
            if (model.timeKeeper != null)
                if (!validateTimeKeeper.TimeKeeperSuppliedAndExists<T>(uvm, model.timeKeeper, jsResponse, true))
                    result = false;

            //Contact validation
            if (model.clientNum != null)
                if (!validateContact.ContactSuppliedAndExists<T>(uvm, model.clientNum, jsResponse))
                    result = false;

            //ActivityCode validation (only if the system setting is on)
            if (forceAC == true)
                if (model.activityCode != null)
                    if (!validateActivityCode.ActivityCodeSuppliedAndExists<T>(uvm, model.activityCode, jsResponse))
                        result = false;

            //TimeTicketCategory validation (only if task billing is enabled for the matter)
            if (taskBillingEnabled == true)
            {
                // When task billing is on, a task code is validated only if one was sent; an
                // omitted code stays null.
                if (model.taskCode != null)
                    if (!validateTimeTicketCategory.TimeTicketCategorySuppliedAndExists<T>(uvm, model.taskCode, jsResponse))
                        result = false;
            }
            else if (model.matterNum != null)
            {
                // Example: matterNum is sent and its matter has taskBasedBilling false or has no
                // record; the task code the caller sent is replaced with an empty string in the
                // caller's model.
                model.taskCode = ""; // taskCode is an empty string when taskBillingEnabled is false.
            }

            //Time Ticket model validation
            if (model.hours != null)
                if (!ValidateDuration<T>(uvm, model.hours, jsResponse))
                    result = false;

            if (model.nonBillableHours != null)
                if (!ValidateNonBillableHours<T>(uvm, model.nonBillableHours, jsResponse))
                    result = false;

            // Because of this HasValue guard, the helper's null branch cannot fire here, so any
            // sent amount passes.
            if (model.flatRateAmount.HasValue)
                if (!ValidateflatRateAmount<T>(uvm, model.flatRateAmount, jsResponse))
                    result = false;

            // A sent tax status must still be exactly Y or N; an empty string fails the helper's
            // required check.
            if (model.taxStatus != null)
                if (!ValidatetaxStatus<T>(uvm, model.taxStatus, jsResponse))
                    result = false;

            // An empty master matter number passes both this null test and the helper, which
            // accepts blank values without a lookup.
            if (model.masterMatterNum != null)
                if (!ValidateMasterMatterNumExists<T>(uvm, model.masterMatterNum, jsResponse))
                    result = false;

            //Billing Type validation
            if (model.type != null)
            {
                Common.ValidateBillingType vbt = new Common.ValidateBillingType();
                if (!vbt.BillingTypeSuppliedAndValid(uvm, model.type, jsResponse))
                    result = false;
            }

            if (model.abdb_uid != null)
            {
                Common.ValidateAbDBType vadbt = new Common.ValidateAbDBType();
                if (!vadbt.AbDBTypeValid(uvm, model.abdb_uid, jsResponse))
                    result = false;
            }

            return result;
        }

        /// <summary>
        /// Accepts hours from 0 inclusive up to 99000 exclusive, and returns at the first failed
        /// test, so at most one message is written under hours per call.
        /// </summary>
        public Boolean ValidateDuration<T>(UserViewModel uvm, String hours, JSResponse<T> jsResponse)
        {
            // Example: 0 and 98999.99 pass; 99000 fails the upper test because it uses >=, and
            // -0.25 fails the lower test.
            decimal maxDuration = (decimal)99000.0;
            decimal minDuration = (decimal)0.0;

            String field = "hours";
            decimal durationDec;

            // Null, empty and whitespace-only strings are all reported as not supplied rather than
            // as unparsable.
            if (String.IsNullOrWhiteSpace(hours))
            {
                jsResponse.success = false;
                message = "Time Ticket Validation Error. Hours is required and was not supplied. ";
                jsResponse.error[field] = new List<String> { message };
                log.Log(new LogValue
                {
                    logLevelOfMsg = LorraTia.Common.LogLevel.error,
                    logLevelOfLogger = uvm.logLevel,
                    message = message,
                    username = uvm.user.webUserID
                });

                return false;
            }

            // decimal.TryParse without a culture argument uses the current culture and allows
            // thousands separators, so under an en-US culture 1,000 parses as 1000 and passes.
            if (!decimal.TryParse(hours, out durationDec))
            {
                jsResponse.success = false;
                message = "Time Ticket Validation Error. Hours cannot be converted into a valid number. ";
                jsResponse.error[field] = new List<String> { message };
                log.Log(new LogValue
                {
                    logLevelOfMsg = LorraTia.Common.LogLevel.error,
                    logLevelOfLogger = uvm.logLevel,
                    message = message,
                    username = uvm.user.webUserID
                });

                return false;
            }

            if (durationDec < minDuration)
            {
                jsResponse.success = false;
                message = String.Format("Time Ticket Validation Error. Hours must be between {0} and {1}. ", minDuration, maxDuration);
                jsResponse.error[field] = new List<String> { message };
                log.Log(new LogValue
                {
                    logLevelOfMsg = LorraTia.Common.LogLevel.error,
                    logLevelOfLogger = uvm.logLevel,
                    message = message,
                    username = uvm.user.webUserID
                });

                return false;
            }

            if (durationDec >= maxDuration)
            {
                jsResponse.success = false;
                message = String.Format("Time Ticket Validation Error. Hours must be between {0} and {1}. ", minDuration, maxDuration);
                jsResponse.error[field] = new List<String> { message };
                log.Log(new LogValue
                {
                    logLevelOfMsg = LorraTia.Common.LogLevel.error,
                    logLevelOfLogger = uvm.logLevel,
                    message = message,
                    username = uvm.user.webUserID
                });

                return false;
            }

            return true;
        }

        /// <summary>
        /// Works like ValidateDuration but allows negative values, and both ends of the range are
        /// exclusive.
        /// </summary>
        public Boolean ValidateNonBillableHours<T>(UserViewModel uvm, String hours, JSResponse<T> jsResponse)
        {
            decimal maxDuration = (decimal)99000.0;
            // Example: -9900 fails because the lower test uses <=, -9899.5 and 0 pass, and 99000
            // fails.
            decimal minDuration = (decimal)-9900.0;

            String field = "nonBillableHours";
            decimal durationDec;

            // A missing value fails here, so a caller that wants this field to be optional must
            // skip the call, as the patch path does for null.
            if (String.IsNullOrWhiteSpace(hours))
            {
                jsResponse.success = false;
                message = "Time Ticket Validation Error. Non-Billable Hours is required and was not supplied. ";
                jsResponse.error[field] = new List<String> { message };
                log.Log(new LogValue
                {
                    logLevelOfMsg = LorraTia.Common.LogLevel.error,
                    logLevelOfLogger = uvm.logLevel,
                    message = message,
                    username = uvm.user.webUserID
                });

                return false;
            }

            if (!decimal.TryParse(hours, out durationDec))
            {
                jsResponse.success = false;
                message = "Time Ticket Validation Error. Non-Billable Hours cannot be converted into a valid number. ";
                jsResponse.error[field] = new List<String> { message };
                log.Log(new LogValue
                {
                    logLevelOfMsg = LorraTia.Common.LogLevel.error,
                    logLevelOfLogger = uvm.logLevel,
                    message = message,
                    username = uvm.user.webUserID
                });

                return false;
            }

            if (durationDec <= minDuration)
            {
                jsResponse.success = false;
                message = String.Format("Time Ticket Validation Error. Non-Billable Hours must be between {0} and {1}. ", minDuration, maxDuration);
                jsResponse.error[field] = new List<String> { message };
                log.Log(new LogValue
                {
                    logLevelOfMsg = LorraTia.Common.LogLevel.error,
                    logLevelOfLogger = uvm.logLevel,
                    message = message,
                    username = uvm.user.webUserID
                });

                return false;
            }

            if (durationDec >= maxDuration)
            {
                jsResponse.success = false;
                message = String.Format("Time Ticket Validation Error. Non-Billable Hours must be between {0} and {1}. ", minDuration, maxDuration);
                jsResponse.error[field] = new List<String> { message };
                log.Log(new LogValue
                {
                    logLevelOfMsg = LorraTia.Common.LogLevel.error,
                    logLevelOfLogger = uvm.logLevel,
                    message = message,
                    username = uvm.user.webUserID
                });

                return false;
            }

            return true;
        }

        public Boolean ValidateflatRateAmount<T>(UserViewModel uvm, Double? flatRateAmount, JSResponse<T> jsResponse)
        {
            String field = "flatRateAmount";

            // Only null fails; there is no range or sign check on the amount.
            if (flatRateAmount == null)
            {
                jsResponse.success = false;
                message = "Time Ticket Validation Error. Flat Rate Amount is required and was not supplied. ";
                jsResponse.error[field] = new List<String> { message };
                log.Log(new LogValue
                {
                    logLevelOfMsg = LorraTia.Common.LogLevel.error,
                    logLevelOfLogger = uvm.logLevel,
                    message = message,
                    username = uvm.user.webUserID
                });

                return false;
            }
            
            return true;
        }

        public Boolean ValidatetaxStatus<T>(UserViewModel uvm, String taxStatus, JSResponse<T> jsResponse)
        {
            String field = "taxStatus";

            // Null, empty or whitespace-only values fail as not supplied.
            if (String.IsNullOrWhiteSpace(taxStatus))
            {
                jsResponse.success = false;
                message = "Time Ticket Validation Error. Tax Status is required and was not supplied. ";
                jsResponse.error[field] = new List<String> { message };
                log.Log(new LogValue
                {
                    logLevelOfMsg = LorraTia.Common.LogLevel.error,
                    logLevelOfLogger = uvm.logLevel,
                    message = message,
                    username = uvm.user.webUserID
                });

                return false;
            }

            // The comparison is exact and case-sensitive: y, yes, or Y with a leading space all
            // fail here, because the test above catches only whitespace-only input.
            if (taxStatus != "Y" && taxStatus != "N")
            {
                jsResponse.success = false;
                message = "Time Ticket Validation Error. Tax Status must be Y or N. ";
                jsResponse.error[field] = new List<String> { message };
                log.Log(new LogValue
                {
                    logLevelOfMsg = LorraTia.Common.LogLevel.error,
                    logLevelOfLogger = uvm.logLevel,
                    message = message,
                    username = uvm.user.webUserID
                });

                return false;
            }

            return true;
        }

        /// <summary>
        /// Optional reference check: a blank value passes without a lookup; otherwise the value
        /// must match a matter record found by GetMattersExtByUid.
        /// </summary>
        public Boolean ValidateMasterMatterNumExists<T>(UserViewModel uvm, String masterMatterNum, JSResponse<T> jsResponse)
        {
            // (masterMatterNum) is not required.
            if (String.IsNullOrWhiteSpace(masterMatterNum)) return true;

            Matter.Service.IManageMattersExt manageMatters = new Matter.Service.ManageMattersExt();

            // Declares its own local logger and message, so this method does not overwrite the
            // class's shared message field.
            Logger log = Logger.Instance;

            String field = "masterMatterNum";
            String message = "";

            var result = manageMatters.GetMattersExtByUid(uvm, masterMatterNum);
            // A null lookup result is the only failure; any record returned counts as existing.
            if (result == null)
            {
                jsResponse.success = false;
                message = "Time Ticket Validation Error. No Master Matter Number was found with the submitted ID. ";
                jsResponse.error.Add(field, new List<String> { message });
                log.Log(new LogValue
                {
                    logLevelOfMsg = LorraTia.Common.LogLevel.error,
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
