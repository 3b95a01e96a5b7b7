using LorraTia.Common;
using LorraTia.Common.Models;
using LorraTia.Domain.Common;
using LorraTia.Domain.Contact.Validate;
using LorraTia.Domain.LawCode.Validate;
using LorraTia.Domain.LawNote.Model;
using LorraTia.Domain.LawNote.Service;
using LorraTia.Domain.Matter.Validate;
using LorraTia.Domain.User.Model;
using LorraTia.Domain.User.Validate;
using System;


namespace LorraTia.Domain.LawNote.Validate
{
    /// <summary>
    /// This class is used to validate dependencies in related tables and data integrity requirements
    /// </summary>
    public class ValidateLawNote: IValidateLawNote
    {
        /// <summary>
        /// The response, the log and this shared message field are filled in by every check. One
        /// instance used by several requests at once would mix up their messages.
        /// </summary>
        private IManageLawNotes manageLawNotes = new ManageLawNotes();

        private Logger log = Logger.Instance;
        /// <summary>
        /// Default error key for the existence checks. Methods with their own field local write
        /// under that key instead.
        /// </summary>
        private string field = "lawNoteNum";
        private string message = "";

        /// <summary>
        /// Determines if the Law Note that is to be used in the process is found on the Law Note table.
        /// </summary>
        /// <typeparam name="T">Used in this case as an LawNoteModel</typeparam>
        /// <param name="uvm">User object context of action</param>
        /// <param name="lawNoteNum">Law Note ID that is to be verified</param>
        /// <param name="jsResponse">Standard object returned to client.</param>
        /// <returns>True if the LawNoteUid exists, False otherwise.</returns>
        public bool LawNoteExists<T>(UserViewModel uvm, string lawNoteNum, JSResponse<T> jsResponse)
        {
            LawNoteModel lawNote = manageLawNotes.GetLawNoteByUid(uvm, lawNoteNum);

            if (lawNote == null)
            {
                jsResponse.success = false;
                message = "Law Note Validation Error. No Law Note was found with the submitted ID. ";
                // Add, not the indexer as used elsewhere. If this key already holds an entry, the
                // outcome depends on how jsResponse.error handles duplicate keys.
                jsResponse.error.Add(field, new System.Collections.Generic.List<string> { message });
                log.Log(new LorraTia.Common.Models.LogValue { logLevelOfMsg = LogLevel.ERROR, logLevelOfLogger = uvm.logLevel, message = message, username = uvm.user.webUserID });
                return false;
            }
            else return true;
        }


        /// <summary>
        /// Determines if the Law Note Number has been supplied and is not null.
        /// </summary>
        /// <typeparam name="T">Used in this case as an LawNoteModel</typeparam>
        /// <param name="uvm">User object context of action</param>
        /// <param name="Code">The Law Note ID</param>
        /// <param name="jsResponse">Standard object returned to client.</param>
        /// <returns>true when valid, false otherwise.</returns>
        public bool LawNoteSupplied<T>(UserViewModel uvm, string Code, JSResponse<T> jsResponse)
        {
            if (String.IsNullOrWhiteSpace(Code))
            {
                jsResponse.success = false;
                message = "Law Note Validation Error. Law Note is required and was not supplied. ";
                jsResponse.error[field] = new System.Collections.Generic.List<string> { message };
                log.Log(new LorraTia.Common.Models.LogValue { logLevelOfMsg = LogLevel.ERROR, logLevelOfLogger = uvm.logLevel, message = message, username = uvm.user.webUserID });
                return false;
            }
            else return true;
        }

        /// <summary>
        /// Validates that a Law Note Number has been supplied that is in use in the Law Note table.
        /// </summary>
        /// <typeparam name="T">Used in this case as an LawNoteModel</typeparam>
        /// <param name="uvm">User object context of action</param>
        /// <param name="Code">The Law Note ID to be verified</param>
        /// <param name="jsResponse">Standard object returned to client.</param>
        /// <returns>true if Law Note as supplied exists in DB, false otherwise.</returns>
        public bool LawNoteSuppliedAndExists<T>(UserViewModel uvm, string Code, JSResponse<T> jsResponse)
        {
            // The order matters: the lookup runs only for a non-blank id, and at most one of the
            // two errors is recorded under "lawNoteNum".
            if (this.LawNoteSupplied<T>(uvm, Code, jsResponse))
            {
                if (this.LawNoteExists<T>(uvm, Code, jsResponse))
                {
                    return true;
                }
            }
            return false;

        }

        /// <summary>
        /// Validates a law note that is to be saved
        /// </summary>
        /// <typeparam name="T">Used in this case as an LawNoteModel</typeparam>
        /// <param name="uvm">User object context of action</param>
        /// <param name="model">The Law Note Model to be used in the action</param>
        /// <param name="jsResponse">Standard object returned to client.</param>
        /// <returns>true if the Law Note sent from the client is valid, false in any other situation.</returns>
        public bool ValidateLawNoteSave<T>(UserViewModel uvm, LawNoteModel model,  JSResponse<T> jsResponse)
        {
            // Every check below runs even after one fails, so the client gets all field errors in
            // one response instead of one per round trip.
            bool isValid = true;

            // validate Time Type
            ValidateTimeType validateTimeType = new ValidateTimeType();
            if (!validateTimeType.TimeTypeSuppliedAndValid<T>(uvm, model.calcTimeType, jsResponse)) isValid = false;

            // validate Time
            if (!this.ValidateTime<T>(uvm, model.time, model.calcTimeType, jsResponse)) isValid = false;

            // validate Duration
            if (!this.ValidateDuration<T>(uvm, model.duration, jsResponse)) isValid = false;

            // validate BillStatus
            ValidateBillingStatusType validateBillingStatusType = new ValidateBillingStatusType();
            if (!validateBillingStatusType.BillingStatusTypeValid<T>(uvm, model.billStatus, jsResponse)) isValid = false;

            // validate Type - NOTETYPE and must exist
            ValidateLawCode validateLawCode = new ValidateLawCode();
            if (!validateLawCode.LawCodeSuppliedAndExists<T>(uvm, "NOTETYPE", model.type, jsResponse)) isValid = false;

            // validate Access and privateAccess
            if (!this.ValidatePrivateAccessOperator<T>(uvm, model.access, model.privateAccess, jsResponse)) isValid = false;

            // validate Operator - User must exist
            if (!this.ValidateOperator<T>(uvm, model.appOperator, jsResponse)) isValid = false;

            // validate Result (Called, LeftMsg, NoAnswer, TalkedGfe)
            ValidateCallResultType validateCallResultType = new ValidateCallResultType();
            if (!validateCallResultType.CallResultTypeValid<T>(uvm, model.result, jsResponse)) isValid = false;

            // validate MatterUid
            IValidateMatter validateMatter = new ValidateMatter();
            // A null or blank matterUid is passed through here too; whether that counts as missing
            // is up to MatterExistsByUid. The either-or rule below is the check that demands one
            // of the two.
            if (!validateMatter.MatterExistsByUid<T>(uvm, model.matterUid, jsResponse)) isValid = false;

            // validate ContactUid and ContactFullname
            IValidateContact validateContact = new ValidateContact();
            if (!validateContact.ContactExistsByUid<T>(uvm, model.contactUid, jsResponse)) isValid = false;

            // Validate that either contactUid or matterUid are filled in (unless it is an M).
            if (((Application)uvm.application).ClientId != App.M.ClientId)
            {
                if (!this.ValidateContactOrMatterMustExist<T>(uvm, model.contactUid, model.matterUid, jsResponse)) isValid = false;
            }

            return isValid;
        }

        /// <summary>
        /// Checks for valid/specific item in Patch Law Note Update.
        /// </summary>
        /// <typeparam name="T">Used in this case as an Law Note Model</typeparam>
        /// <param name="uvm">User object context of action</param>
        /// <param name="model">The Law Note Model to be used in the action</param>
        /// <param name="jsResponse">Standard object returned to client.</param>
        /// <returns>true if the Law Note sent from the client is valid, false in any other situation.</returns>
        public bool ValidateLawNoteSave_PatchUpdate<T>(UserViewModel uvm, LawNoteModel model, JSResponse<T> jsResponse)
        {
            // A patch checks only the fields the client sent. A null member means "leave
            // unchanged", not "clear", so it is skipped rather than reported as required.
            bool isValid = true;

            // validate Time Type
            if (model.calcTimeType != null)
            {
                ValidateTimeType validateTimeType = new ValidateTimeType();
                if (!validateTimeType.TimeTypeSuppliedAndValid<T>(uvm, model.calcTimeType, jsResponse)) isValid = false;
            }

            // validate Time
            if (model.time != null)
                if (!this.ValidateTime<T>(uvm, model.time, model.calcTimeType, jsResponse)) isValid = false;

            // validate Duration
            if (model.duration != null)
                if (!this.ValidateDuration<T>(uvm, model.duration, jsResponse)) isValid = false;

            // validate BillStatus
            if (model.billStatus != null)
            {
                ValidateBillingStatusType validateBillingStatusType = new ValidateBillingStatusType();
                if (!validateBillingStatusType.BillingStatusTypeValid<T>(uvm, model.billStatus, jsResponse)) isValid = false;
            }

            // validate Type - NOTETYPE and must exist
            if (model.type != null)
            {
                ValidateLawCode validateLawCode = new ValidateLawCode();
                if (!validateLawCode.LawCodeSuppliedAndExists<T>(uvm, "NOTETYPE", model.type, jsResponse)) isValid = false;
            }

            // validate Access and privateAccess
            if (model.access != null)
                if (!this.ValidatePrivateAccessOperator<T>(uvm, model.access, model.privateAccess, jsResponse)) isValid = false;

            // validate Operator - User must exist
            if (model.appOperator != null)
                if (!this.ValidateOperator<T>(uvm, model.appOperator, jsResponse)) isValid = false;

            // validate Result (Called, LeftMsg, NoAnswer, TalkedGfe)
            if (model.result != null)
            {
                ValidateCallResultType validateCallResultType = new ValidateCallResultType();
                if (!validateCallResultType.CallResultTypeValid<T>(uvm, model.result, jsResponse)) isValid = false;
            }

            // validate MatterUid
            if (model.matterUid != null)
            {
                IValidateMatter validateMatter = new ValidateMatter();
                if (!validateMatter.MatterExistsByUid<T>(uvm, model.matterUid, jsResponse)) isValid = false;
            }

            // validate ContactUid and ContactFullname
            if (model.contactUid != null)
            {
                IValidateContact validateContact = new ValidateContact();
                if (!validateContact.ContactExistsByUid<T>(uvm, model.contactUid, jsResponse)) isValid = false;
            }

            // The contact-or-matter rule from the full save is not applied to a patch. A patch
            // that sends neither uid passes on that point.
            return isValid;
        }


        /// <summary>
        /// Determines if duration is valid
        /// </summary>
        /// <typeparam name="T">Used in this case as an Law Note Model</typeparam>
        /// <param name="uvm">User object context of action</param>
        /// <param name="duration">The duration to check</param>
        /// <param name="jsResponse">Standard object returned to client.</param>
        /// <returns>true if the duration is valid, false in any other situation</returns> 
        public bool ValidateDuration<T>(UserViewModel uvm, decimal? duration, JSResponse<T> jsResponse)
        {
            // Inclusive range: 0 and 99.99 pass, -0.01 and 100 fail. The unit is not fixed here.
            decimal max = 99.99m;
            decimal min = 0m;
            string field = "duration";

            // Unlike time, duration has no exemption. A full save with no duration always fails.
            if (duration == null)
            {
                jsResponse.success = false;
                message = "Law Note Validation Error. Duration is required and was not supplied. ";
                jsResponse.error[field] = new System.Collections.Generic.List<string> { message };
                log.Log(new LorraTia.Common.Models.LogValue { logLevelOfMsg = LogLevel.ERROR, logLevelOfLogger = uvm.logLevel, message = message, username = uvm.user.webUserID });
                return false;
            }

            if (duration < min)
            {
                jsResponse.success = false;
                message = String.Format("Law Note Validation Error. Duration must be between {0} and {1}. ", min, max);
                jsResponse.error[field] = new System.Collections.Generic.List<string> { message };
                log.Log(new LorraTia.Common.Models.LogValue { logLevelOfMsg = LogLevel.ERROR, logLevelOfLogger = uvm.logLevel, message = message, username = uvm.user.webUserID });
                return false;
            }

            if (duration > max)
            {
                jsResponse.success = false;
                message = String.Format("Law Note Validation Error. Duration must be between {0} and {1}. ", min, max);
                jsResponse.error[field] = new System.Collections.Generic.List<string> { message };
                log.Log(new LorraTia.Common.Models.LogValue { logLevelOfMsg = LogLevel.ERROR, logLevelOfLogger = uvm.logLevel, message = message, username = uvm.user.webUserID });
                return false;
            }

            return true;
        }


        /// <summary>
        /// Determines if time is valid
        /// </summary>
        /// <typeparam name="T">Used in this case as an Law Note Model</typeparam>
        /// <param name="uvm">User object context of action</param>
        /// <param name="time">The time to check</param>
        /// <param name="calcTimeType">The time type of the Law Note</param>
        /// <param name="jsResponse">Standard object returned to client.</param>
        /// <returns>true if the time is valid, false in any other situation</returns> 
        public bool ValidateTime<T>(UserViewModel uvm, string time, string calcTimeType, JSResponse<T> jsResponse)
        {
            string field = "time";
            // Time is minutes past midnight: 24 * 60 - 1 = 1439, so 0 (00:00) through 1439 (23:59)
            // pass. 1440 fails.
            decimal max = 24m * 60m - 1m;
            decimal min = 0m;


            // A missing time is allowed only when the time type is the literal "NULL". Any other
            // type, including "TEXT" and null, needs a time.
            if (time == null  &&  calcTimeType != "NULL" )
            {
                jsResponse.success = false;
                message = "Law Note Validation Error. Time is required and was not supplied. ";
                jsResponse.error[field] = new System.Collections.Generic.List<string> { message };
                log.Log(new LorraTia.Common.Models.LogValue { logLevelOfMsg = LogLevel.ERROR, logLevelOfLogger = uvm.logLevel, message = message, username = uvm.user.webUserID });
                return false;
            }

            // Only a "TIME" note needs a number; a "TEXT" note may hold any string.
            // decimal.TryParse follows the current culture, so "12,5" and "12.5" may not both
            // parse.
            if (calcTimeType  == "TIME"  &&  !decimal.TryParse(time, out _))
            {
                jsResponse.success = false;
                message = "Law Note Validation Error. Time supplied cannot be converted to a decimal value. ";
                jsResponse.error[field] = new System.Collections.Generic.List<string> { message };
                log.Log(new LorraTia.Common.Models.LogValue { logLevelOfMsg = LogLevel.ERROR, logLevelOfLogger = uvm.logLevel, message = message, username = uvm.user.webUserID });
                return false;
            }

            // Fractions such as 90.5 pass the range check even though the portal side reads time
            // with Int32.TryParse and shows such a value as TEXT.
            if (calcTimeType == "TIME"  &&  decimal.TryParse(time, out _))
            { 
                decimal time_dec = Decimal.Parse(time);
                if (time_dec < min)
                {
                    jsResponse.success = false;
                    message = String.Format("Law Note Validation Error. Time must be between {0} and {1}. ", min, max);
                    jsResponse.error[field] = new System.Collections.Generic.List<string> { message };
                    log.Log(new LorraTia.Common.Models.LogValue { logLevelOfMsg = LogLevel.ERROR, logLevelOfLogger = uvm.logLevel, message = message, username = uvm.user.webUserID });
                    return false;
                }

                if (time_dec > max)
                {
                    jsResponse.success = false;
                    message = String.Format("Law Note Validation Error. Time must be between {0} and {1}. ", min, max);
                    jsResponse.error[field] = new System.Collections.Generic.List<string> { message };
                    log.Log(new LorraTia.Common.Models.LogValue { logLevelOfMsg = LogLevel.ERROR, logLevelOfLogger = uvm.logLevel, message = message, username = uvm.user.webUserID });
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Determines if PrivateAccessOperator is valid
        /// </summary>
        /// <typeparam name="T">Used in this case as an Law Note Model</typeparam>
        /// <param name="uvm">User object context of action</param>
        /// <param name="privateAccessOperator">User ID to check.</param>
        /// <param name="privateAccess">Private Access bool.</param>
        /// <param name="jsResponse">Standard object returned to client.</param>
        /// <returns>true if the private access operator is valid, false in any other situation</returns>
        public bool ValidatePrivateAccessOperator<T>(UserViewModel uvm, string privateAccessOperator, bool? privateAccess, JSResponse<T> jsResponse)
        {
            string field = "privateAccessOperator";
            // A throwaway response for the user lookup, so its own errors do not reach the client.
            // Only the message written below is returned.
            JSResponse<T> jsResp = new JSResponse<T>();

            // Reached only when privateAccess is true and the operator is blank. The lookup is
            // then given that blank value.
            if (privateAccess == true  &&  String.IsNullOrWhiteSpace(privateAccessOperator))
            {
                IValidateUser validateUser = new ValidateUser();
                if (!validateUser.UserExists<T>(uvm, privateAccessOperator, jsResp))
                {
                    jsResponse.success = false;
                    message = "Law Note Validation Error. The Access field cannot be blank when Private Access is set to true. ";
                    jsResponse.error[field] = new System.Collections.Generic.List<string> { message };
                    log.Log(new LorraTia.Common.Models.LogValue { logLevelOfMsg = LogLevel.ERROR, logLevelOfLogger = uvm.logLevel, message = message, username = uvm.user.webUserID });
                    return false;
                }
            }

            // A non-blank operator must name an existing user whether or not privateAccess is set.
            if (!String.IsNullOrWhiteSpace(privateAccessOperator))
            {
                IValidateUser validateUser = new ValidateUser();
                if (!validateUser.UserExists<T>(uvm, privateAccessOperator, jsResp))
                {
                    jsResponse.success = false;
                    message = "Law Note Validation Error. Operator listed as having Private Access does not exist. ";
                    jsResponse.error[field] = new System.Collections.Generic.List<string> { message };
                    log.Log(new LorraTia.Common.Models.LogValue { logLevelOfMsg = LogLevel.ERROR, logLevelOfLogger = uvm.logLevel, message = message, username = uvm.user.webUserID });
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Determines if Operator is valid
        /// </summary>
        /// <typeparam name="T">Used in this case as an Law Note Model</typeparam>
        /// <param name="uvm">User object context of action</param>
        /// <param name="appOperator">User ID to check.</param>
        /// <param name="jsResponse">Standard object returned to client.</param>
        /// <returns>true if the operator is valid, false in any other situation</returns>
        public bool ValidateOperator<T>(UserViewModel uvm, string appOperator, JSResponse<T> jsResponse)
        {
            // Operator errors share the "privateAccessOperator" key with the access check. In a
            // full save, whichever of the two runs later replaces the other's message.
            string field = "privateAccessOperator";
            JSResponse<T> jsResp = new JSResponse<T>();

            // A blank operator is looked up, and the "cannot be blank" message is recorded only if
            // that lookup fails.
            if (String.IsNullOrWhiteSpace(appOperator))
            {
                IValidateUser validateUser = new ValidateUser();
                if (!validateUser.UserExists<T>(uvm, appOperator, jsResp))
                {
                    jsResponse.success = false;
                    message = "Law Note Validation Error. Operator cannot be blank. ";
                    jsResponse.error[field] = new System.Collections.Generic.List<string> { message };
                    log.Log(new LorraTia.Common.Models.LogValue { logLevelOfMsg = LogLevel.ERROR, logLevelOfLogger = uvm.logLevel, message = message, username = uvm.user.webUserID });
                    return false;
                }
            }

            if (!String.IsNullOrWhiteSpace(appOperator))
            {
                IValidateUser validateUser = new ValidateUser();
                if (!validateUser.UserExists<T>(uvm, appOperator, jsResp))
                {
                    jsResponse.success = false;
                    message = "Law Note Validation Error. Operator supplied does not exist. ";
                    jsResponse.error[field] = new System.Collections.Generic.List<string> { message };
                    log.Log(new LorraTia.Common.Models.LogValue { logLevelOfMsg = LogLevel.ERROR, logLevelOfLogger = uvm.logLevel, message = message, username = uvm.user.webUserID });
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Determines if either Contact or Matter is valid, or both
        /// </summary>
        /// <typeparam name="T">Used in this case as an Law Note Model</typeparam>
        /// <param name="uvm">User object context of action</param>
        /// <param name="contactUid">The Contact uid</param>
        /// <param name="matteruid">The Matter uid</param>
        /// <param name="jsResponse">Standard object returned to client.</param>
        /// <returns>true if a Contact or a Matter is supplied, false in any other situation</returns>
        public bool ValidateContactOrMatterMustExist<T>(UserViewModel uvm, string contactUid, string matteruid, JSResponse<T> jsResponse)
        {
            string field = "contact";

            // Whitespace-only uids count as missing here, so "  " for both ids is rejected.
            if (String.IsNullOrWhiteSpace(contactUid) && String.IsNullOrWhiteSpace(matteruid))
            {
                jsResponse.success = false;
                message = "Law Note Validation Error. Either a Matter or a Contact must be supplied. ";
                jsResponse.error[field] = new System.Collections.Generic.List<string> { message };
                log.Log(new LorraTia.Common.Models.LogValue { logLevelOfMsg = LogLevel.ERROR, logLevelOfLogger = uvm.logLevel, message = message, username = uvm.user.webUserID });
                return false;
            }
            else return true;
        }

    }
}
