/*
 * Checks the fields of a law email before it is saved and reports each failure back through the
 * caller's JSResponse. Every check follows one pattern: on failure it sets success to false,
 * stores a one-item message list under a field key in jsResponse.error, logs the message at error
 * level with the user's log level and web user ID, and returns false. ValidateLawEmailSave and
 * ValidateLawEmailSave_Oladdin combine several checks without stopping at the first failure, so
 * one call can collect errors for several fields. Existence checks are passed on to the email,
 * matter, contact and user validators or services.
 */
using System;
using System.Collections.Generic;
using LorraTia.Common;

namespace LorraTia.Domain.LawEmail.Validate
{
    using LorraTia.Domain.User.Model;
    using LorraTia.Domain.Common;
    using LorraTia.Domain.Matter.Validate;
    using LorraTia.Domain.Contact.Validate;
    using LorraTia.Domain.User.Validate;
    using LorraTia.Domain.LawEmail.Model;
    using System.Collections.Generic;
    using LorraTia.Domain.LawEmail.Service;
    using LorraTia.Common.Models;

    public class ValidateLawEmail : IValidateLawEmail
    {
        /// <summary>
        /// Used only to look up an email by its uid in LawEmailExists.
        /// </summary>
        private IManageLawEmails manageLawEmails = new ManageLawEmails();
        private Logger log = Logger.Instance;

        /// <summary>
        /// Default error key for the email checks. Methods that declare their own local field
        /// shadow it.
        /// </summary>
        private string field = "lawEmailNum";
        /// <summary>
        /// Holds the text of the most recent failure. Each check overwrites it before storing and
        /// logging it.
        /// </summary>
        private string message = "";

        /// <summary>
        /// Fails when the lookup for lawEmailNum returns null. Unlike the other checks, it stores
        /// the error with Add rather than by index.
        /// </summary>
        public bool LawEmailExists<T>(UserViewModel uvm, string lawEmailNum, JSResponse<T> jsResponse)
        {
            LawEmailModel lawEmail = manageLawEmails.GetLawEmailByUid(uvm, lawEmailNum);

            if (lawEmail == null)
            {
                jsResponse.success = false;
                message = "Law Note Validation Error. No Law Note was found with the submitted ID. ";
                jsResponse.error.Add(field, new List<string>() { message });
                log.Log(new LogValue() { logLevelOfMsg = LogLevel.Error, logLevelOfLogger = uvm.logLevel, message = message, username = uvm.user.webUserID });
                return false;
            }
            else return true;
        }

        /// <summary>
        /// Null, empty and whitespace-only codes all fail, for example '  '.
        /// </summary>
        public bool LawEmailSupplied<T>(UserViewModel uvm, string Code, JSResponse<T> jsResponse)
        {
            if (string.IsNullOrWhiteSpace(Code))
            {
                jsResponse.success = false;
                message = "Law Note Validation Error. Law Note is required and was not supplied. ";
                jsResponse.error[field] = new List<string>() { message };
                log.Log(new LogValue() { logLevelOfMsg = LogLevel.Error, logLevelOfLogger = uvm.logLevel, message = message, username = uvm.user.webUserID });
                return false;
            }
            else return true;
        }

        /// <summary>
        /// The lookup runs only once the code is known to be non-blank, so a blank code produces
        /// only the 'not supplied' error.
        /// </summary>
        public bool LawEmailSuppliedAndExists<T>(UserViewModel uvm, string Code, JSResponse<T> jsResponse)
        {
            if (LawEmailSupplied(uvm, Code, jsResponse))
            {
                if (LawEmailExists(uvm, Code, jsResponse))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Runs every check in turn and ANDs the results, so a failing check does not stop the ones
        /// after it. Checks that write to the same error key by index replace the earlier message.
        /// </summary>
        public bool ValidateLawEmailSave<T>(UserViewModel uvm, LawEmailModel model, JSResponse<T> jsResponse)
        {
            bool valid = true;

            ValidateTimeType timeCalc = new ValidateTimeType();
            // The time type is checked first, and ValidateTime below uses the same calcTimeType
            // value.
            if (!(timeCalc.TimeTypeSuppliedAndValid(uvm, model.calcTimeType, jsResponse))) valid = false;

            if (!(ValidateTime(uvm, model.time, model.calcTimeType, jsResponse))) valid = false;

            if (!(ValidateContactOrMatterMustExist(uvm, model.contactUid, model.matterUid, jsResponse))) valid = false;

            IValidateMatter vMatter = new ValidateMatter();
            // Matter and contact existence are checked here in addition to the rule that at least
            // one of them is supplied.
            if (!(vMatter.MatterExistsByUid(uvm, model.matterUid, jsResponse))) valid = false;

            IValidateContact vContact = new ValidateContact();
            if (!(vContact.ContactExistsByUid(uvm, model.contactUid, jsResponse))) valid = false;

            if (!(ValidateDuration(uvm, model.duration, jsResponse))) valid = false;

            if (!(ValidatePrivateAccessOperator(uvm, model.privateAccessOperator, model.isPrivateAccess, jsResponse))) valid = false;

            return valid;
        }

        /// <summary>
        /// Same as ValidateLawEmailSave, but without the matter and contact existence checks and
        /// the private access check.
        /// </summary>
        public bool ValidateLawEmailSave_Oladdin<T>(UserViewModel uvm, LawEmailModel model, JSResponse<T> jsResponse)
        {
            bool valid = true;

            ValidateTimeType timeCalc = new ValidateTimeType();
            if (!(timeCalc.TimeTypeSuppliedAndValid(uvm, model.calcTimeType, jsResponse))) valid = false;

            if (!(ValidateTime(uvm, model.time, model.calcTimeType, jsResponse))) valid = false;

            if (!(ValidateContactOrMatterMustExist(uvm, model.contactUid, model.matterUid, jsResponse))) valid = false;

            if (!(ValidateDuration(uvm, model.duration, jsResponse))) valid = false;

            return valid;
        }

        /// <summary>
        /// Uses the IsValidEmail extension. The error goes under the field name the caller passes,
        /// not under the class default.
        /// </summary>
        public bool ValidateEmailAddressFormat<T>(UserViewModel uvm, string emailAddress, string field, JSResponse<T> jsResponse)
        {
            if (!emailAddress.IsValidEmail())
            {
                jsResponse.success = false;
                message = "Email Validation Error. Email Address supplied is invalid. ";
                jsResponse.error[field] = new List<string>() { message };
                log.Log(new LogValue() { logLevelOfMsg = LogLevel.Error, logLevelOfLogger = uvm.logLevel, message = message, username = uvm.user.webUserID });
                return false;
            }
            return true;
        }
        /// <summary>
        /// Passes when either uid is non-blank. It fails, under the 'contact' key, only when both
        /// are null, empty or whitespace.
        /// </summary>
        public bool ValidateContactOrMatterMustExist<T>(UserViewModel uvm, string contactUid, string matteruid, JSResponse<T> jsResponse)
        {
            string field = "contact";

            JSResponse<T> jsResponseLocal = new JSResponse<T>();
            if (string.IsNullOrWhiteSpace(contactUid) && string.IsNullOrWhiteSpace(matteruid))
            {
                jsResponse.success = false;
                message = "Email Validation Error. Either a Matter or a Contact must be supplied. ";
                jsResponse.error[field] = new List<string>() { message };

                log.Log(new LogValue() { logLevelOfMsg = LogLevel.Error, logLevelOfLogger = uvm.logLevel, message = message, username = uvm.user.webUserID });

                return false;
            }
            else return true;
        }

        /// <summary>
        /// There are three cases. A null time is allowed only when calcTimeType is 'NULL'. With
        /// type 'TIME', the time must parse as a decimal from 0 to 1439. Any other type with a
        /// non-null time passes.
        /// </summary>
        public bool ValidateTime<T>(UserViewModel uvm, string time, string calcTimeType, JSResponse<T> jsResponse)
        {
            string field = "time";
            // 1439 is the last minute of a day (24 × 60 − 1), so '1439' passes and '1440' fails.
            decimal decimalMax = 1439;
            decimal decimalMin = 0;

            // Deal with Time = null && calcTimeType != NULL
            if (time == null && calcTimeType != "NULL")
            {
                jsResponse.success = false;
                message = "Email Validation Error. Time is required and was not supplied. ";
                jsResponse.error[field] = new List<string>() { message };
                log.Log(new LogValue() { logLevelOfMsg = LogLevel.Error, logLevelOfLogger = uvm.logLevel, message = message, username = uvm.user.webUserID });
                return false;
            }

            decimal t;
            // is calcTimeType = time && time cannot be converted to decimal
            if (calcTimeType == "TIME" && !Decimal.TryParse(time, out t))
            {
                jsResponse.success = false;
                message = "Email Validation Error. Time supplied cannot be converted to a decimal value. ";
                jsResponse.error[field] = new List<string>() { message };
                log.Log(new LogValue() { logLevelOfMsg = LogLevel.Error, logLevelOfLogger = uvm.logLevel, message = message, username = uvm.user.webUserID });
                return false;
            }

            // If calcTimeType == time 
            if (calcTimeType == "TIME" && Decimal.TryParse(time, out t))
            {
                if (t < decimalMin)
                {
                    jsResponse.success = false;
                    message = "Email Validation Error. Time must be between " + decimalMin + " and " + decimalMax + ". ";
                    jsResponse.error[field] = new List<string>() { message };
                    log.Log(new LogValue() { logLevelOfMsg = LogLevel.Error, logLevelOfLogger = uvm.logLevel, message = message, username = uvm.user.webUserID });
                    return false;
                }
                if (t > decimalMax)
                {
                    jsResponse.success = false;
                    message = "Email Validation Error. Time must be between " + decimalMin + " and " + decimalMax + ". ";
                    jsResponse.error[field] = new List<string>() { message };
                    log.Log(new LogValue() { logLevelOfMsg = LogLevel.Error, logLevelOfLogger = uvm.logLevel, message = message, username = uvm.user.webUserID });
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Duration is required and must lie between 0 and 99.99 inclusive. For example, 99.99
        /// passes, 100 fails, and null fails as not supplied.
        /// </summary>
        public bool ValidateDuration<T>(UserViewModel uvm, decimal? duration, JSResponse<T> jsResponse)
        {
            decimal decimalMax = 99.99m;
            decimal decimalMin = 0m;
            string field = "duration";

            if (!(duration.HasValue)) // is null
            {
                jsResponse.success = false;
                message = "Law Note Validation Error. Duration is required and was not supplied. ";
                jsResponse.error[field] = new List<string>() { message };
                log.Log(new LogValue() { logLevelOfMsg = LogLevel.Error, logLevelOfLogger = uvm.logLevel, message = message, username = uvm.user.webUserID });
                return false;
            }
            {
                if (duration < decimalMin)
                {
                    jsResponse.success = false;
                    message = "Law Note Validation Error. Duration must be between " + decimalMin + " and " + decimalMax + ". ";
                    jsResponse.error[field] = new List<string>() { message };
                    log.Log(new LogValue() { logLevelOfMsg = LogLevel.Error, logLevelOfLogger = uvm.logLevel, message = message, username = uvm.user.webUserID });
                    return false;
                }
                if (duration > decimalMax)
                {
                    jsResponse.success = false;
                    message = "Law Note Validation Error. Duration must be between " + decimalMin + " and " + decimalMax + ". ";
                    jsResponse.error[field] = new List<string>() { message };
                    log.Log(new LogValue() { logLevelOfMsg = LogLevel.Error, logLevelOfLogger = uvm.logLevel, message = message, username = uvm.user.webUserID });
                    return false;
                }
            }

            return true;

        }

        /// <summary>
        /// Two checks run in order, and each returns on failure. The user lookups write into a
        /// throwaway jsResponseLocal, so only the message set here reaches the caller.
        /// </summary>
        public bool ValidatePrivateAccessOperator<T>(UserViewModel uvm, string privateAccessOperator, bool? privateAccess, JSResponse<T> jsResponse)
        {
            string field = "privateAccessOperator";

            JSResponse<T> jsResponseLocal = new JSResponse<T>();
            // Runs only when private access is true and the operator is blank. It reports the
            // blank Access error when the user lookup for that blank value fails.
            if (privateAccess == true && string.IsNullOrWhiteSpace(privateAccessOperator))
            {
                IValidateUser vUser = new ValidateUser();
                if (!(vUser.UserExists(uvm, privateAccessOperator, jsResponseLocal)))
                {
                    jsResponse.success = false;
                    message = "Law Note Validation Error. The Access field cannot be blank when Private Access is set to true. ";
                    jsResponse.error[field] = new List<string>() { message };
                    log.Log(new LogValue() { logLevelOfMsg = LogLevel.Error, logLevelOfLogger = uvm.logLevel, message = message, username = uvm.user.webUserID });
                    return false;
                }
            }

            // Any non-blank operator must name an existing user, whether or not private access is
            // set.
            if (!(string.IsNullOrWhiteSpace(privateAccessOperator)))
            {
                IValidateUser vUser = new ValidateUser();
                if (!(vUser.UserExists(uvm, privateAccessOperator, jsResponseLocal)))
                {
                    jsResponse.success = false;
                    message = "Law Note Validation Error. Operator listed as having Private Access does not exist. ";
                    jsResponse.error[field] = new List<string>() { message };
                    log.Log(new LogValue() { logLevelOfMsg = LogLevel.Error, logLevelOfLogger = uvm.logLevel, message = message, username = uvm.user.webUserID });
                    return false;
                }
            }
            return true;
        }
    }
}
