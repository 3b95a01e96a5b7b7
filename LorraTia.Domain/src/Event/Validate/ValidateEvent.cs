using System;
using System.Collections.Generic;
using LorraTia.Common;
using LorraTia.Common.Models;
using LorraTia.Domain.Common;
using LorraTia.Domain.Contact.Validate;
using LorraTia.Domain.Event.Model;
using LorraTia.Domain.LawCode.Validate;
using LorraTia.Domain.Matter.Validate;
using LorraTia.Domain.User.Model;
using LorraTia.Domain.User.Validate;

namespace LorraTia.Domain.Event.Validate
{
    /// <summary>
    /// Validates event models before they are stored. Every check runs even after a failure, so
    /// jsResponse gathers all the errors together, and the bool is the combined result.
    /// </summary>
    public class ValidateEvent : IValidateEvent
    {
        /// <summary>
        /// Domain validation for the inbound EventModel for all Save functions
        /// </summary>
        /// <param name="uvm"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        public bool ValidateEventSave<T>(UserViewModel uvm, EventModel model, JSResponse<T> jsResponse)
        {
            // return a false if anything in this validation function fails
            bool valid = true;

            IValidateMatter validateMatter = new ValidateMatter();
            IValidateContact validateContact = new ValidateContact();
            IValidateLawCode validateCodes = new ValidateLawCode();

            // caseNum supplied, validate caseNum
            if (!validateMatter.CaseNumExists(uvm, model.caseNum, jsResponse)) valid = false;
            // ignore who contacts missing, they will be auto-created later.
            if (!validateContact.ContactExists(uvm, model.contactNum, jsResponse)) valid = false;

            // matterUid supplied, validate matterUid
            if (!validateMatter.MatterExistsByUid(uvm, model.matterUid, jsResponse)) valid = false;

            // contactUid supplied, validate contactUid
            if (!validateContact.ContactExistsByUid(uvm, model.contactUid, jsResponse)) valid = false;

            // priority supplied, validate priority
            if (!validateCodes.LawCodeExists(uvm, "PRIORITY", model.priority, jsResponse, "priority")) valid = false;

            // type supplied, validate type
            if (!validateCodes.LawCodeExists(uvm, "TYPE", model.type, jsResponse, "type")) valid = false;

            // split the list
            string[] listWho = string.IsNullOrWhiteSpace(model.who) ? new[] {""} : model.who.Split(',');


            // who supplied, validate who (this is a list, not just one. Who list supplied, validate each who in list)... may be none...?).
            foreach (var whoIndex in listWho)
            {
                if (!validateCodes.LawCodeExists(uvm, "WHO", whoIndex, jsResponse, "who")) valid = false;
            }

            // what supplied, validate what
            if (!validateCodes.LawCodeExists(uvm, "WHAT", model.title, jsResponse, "what"))
                valid = false;

            // where supplied, validate where
            if (!validateCodes.LawCodeExists(uvm, "WHERE", model.where, jsResponse, "where")) valid = false;

            // status required, validate status
            if (!validateCodes.LawCodeSupplied(uvm, "STATUS", model.status, jsResponse, "")) valid = false;

            // calcTimeType for event is validated for correct time type by "IValidateTimeType.TimeTypeSuppliedAndValid"
            // ensure that it has been supplied, if it has been, ensure that calcTimeType is a valid supplied law event code
            ValidateTimeType validateCalcTimeType = new ValidateTimeType();
            if (!validateCalcTimeType.TimeTypeSuppliedAndValid(uvm, model.calcTimeType, jsResponse)) valid = false;

            // ensure duration has been supplied
            if (!ValidateDuration(uvm, model.duration, jsResponse)) valid = false;

            // ensure privateAccessOperator has been supplied when privateAccess == true
            if (!ValidatePrivateAccessOperator(uvm, model.privateAccessOperator, model.privateAccess, jsResponse)) valid = false;

            // calcBillStatus supplied, validate calcBillStatus is a valid Event bill status
            ValidateBillingStatusType validateBillingStatusType = new ValidateBillingStatusType();
            if (!validateBillingStatusType.BillingStatusTypeValid_Event(uvm, model.billStatus, jsResponse)) valid = false;

            return valid;
        }

        /// <summary>
        /// Domain validation for the inbound EventModel for all Update functions
        /// </summary>
        /// <param name="uvm"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        public bool ValidateEventSave_Update<T>(UserViewModel uvm, EventModel model, JSResponse<T> jsResponse)
        {
            // return a false if anything in this validation function fails
            bool valid = true;

            IValidateMatter validateMatter = new ValidateMatter();
            IValidateContact validateContact = new ValidateContact();
            IValidateLawCode validateCodes = new ValidateLawCode();

            // caseNum supplied, validate caseNum
            if (!validateMatter.CaseNumExists(uvm, model.caseNum, jsResponse)) valid = false;
            // ignore who contacts missing, they will be auto-created later.
            if (!validateContact.ContactExists(uvm, model.contactNum, jsResponse)) valid = false;

            // matterUid supplied, validate matterUid
            if (!validateMatter.MatterExistsByUid(uvm, model.matterUid, jsResponse)) valid = false;

            // contactUid supplied, validate contactUid
            if (!validateContact.ContactExistsByUid(uvm, model.contactUid, jsResponse)) valid = false;

            // priority supplied, validate priority
            if (!validateCodes.LawCodeExists(uvm, "PRIORITY", model.priority, jsResponse, "priority"))
                valid = false;

            // type supplied, validate type
            if (!validateCodes.LawCodeExists(uvm, "TYPE", model.type, jsResponse, "type")) valid = false;

            // split the list
            string[] listWho = string.IsNullOrWhiteSpace(model.who) ? new[] {""} : model.who.Split(',');


            // who supplied, validate who (this is a list, not just one. Who list supplied, validate each who in list)).
            foreach (var whoIndex in listWho)
            {
                if (!validateCodes.LawCodeExists(uvm, "WHO", whoIndex, jsResponse, "who"))
                    valid = false;
            }

            // what supplied, validate what
            if (!validateCodes.LawCodeExists(uvm, "WHAT", model.title, jsResponse, "what"))
                valid = false;

            // where supplied, validate where
            if (!validateCodes.LawCodeExists(uvm, "WHERE", model.where, jsResponse, "where"))
                valid = false;

            // status required, validate status
            if (!validateCodes.LawCodeSupplied(uvm, "STATUS", model.status, jsResponse, "")) valid = false;

            // calcTimeType for event is validated for correct time type by "IValidateTimeType.TimeTypeSuppliedAndValid"
            // ensure that it has been supplied, if it has been, ensure that calcTimeType is a valid supplied law event code
            ValidateTimeType validateCalcTimeType = new ValidateTimeType();
            if (!validateCalcTimeType.TimeTypeSuppliedAndValid(uvm, model.calcTimeType, jsResponse)) valid = false;

            // ensure duration has been supplied
            if (!ValidateDuration(uvm, model.duration, jsResponse)) valid = false;

            // ensure privateAccessOperator has been supplied when privateAccess == true
            if (!ValidatePrivateAccessOperator(uvm, model.privateAccessOperator, model.privateAccess, jsResponse)) valid = false;

            // calcBillStatus supplied, validate calcBillStatus is a valid Event bill status
            ValidateBillingStatusType validateBillingStatusType = new ValidateBillingStatusType();
            if (!validateBillingStatusType.BillingStatusTypeValid_Event(uvm, model.billStatus, jsResponse)) valid = false;

            return valid;
        }

        /// <summary>
        /// Domain validation for the inbound EventModel for all PatchUpdate functions
        /// </summary>
        /// <param name="uvm"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        public bool ValidateEventSave_PatchUpdate<T>(UserViewModel uvm, EventModel model, JSResponse<T> jsResponse)
        {
            // return a false if anything in this validation function fails
            bool valid = true;

            IValidateMatter validateMatter = new ValidateMatter();
            IValidateContact validateContact = new ValidateContact();
            IValidateLawCode validateCodes = new ValidateLawCode();

            // caseNum supplied? validate caseNum
            if (model.caseNum != null)
                if (!validateMatter.CaseNumExists(uvm, model.caseNum, jsResponse)) valid = false;

            // contactNum supplied, validate contactNum
            // ignore who contacts missing, they will be auto-created later.
            if (model.contactNum != null)
                if (!validateContact.ContactExists(uvm, model.contactNum, jsResponse)) valid = false;

            // matterUid supplied, validate matterUid
            if (model.matterUid != null)
            {
                if (!validateMatter.MatterExistsByUid(uvm, model.matterUid, jsResponse)) valid = false;
            }

            // contactUid supplied, validate contactUid
            if (model.contactUid != null)
            {
                if (!validateContact.ContactExistsByUid(uvm, model.contactUid, jsResponse)) valid = false;
            }

            // priority supplied, validate priority
            if (model.priority != null)
                if (!validateCodes.LawCodeExists(uvm, "PRIORITY", model.priority, jsResponse, "priority"))
                    valid = false;

            // type supplied, validate type
            if (model.type != null)
                if (!validateCodes.LawCodeExists(uvm, "TYPE", model.type, jsResponse, "type")) valid = false;

            // who supplied, validate who (this is a list, not just one. Who list supplied, validate each who in list)).
            if (model.who != null)
            {
                string[] listWho = model.who.Split(',');
                foreach (var whoIndex in listWho)
                {
                    if (!validateCodes.LawCodeExists(uvm, "WHO", whoIndex, jsResponse, "who"))
                        valid = false;
                }
            }

            // what supplied, validate what
            if (model.title != null)
                if (!validateCodes.LawCodeExists(uvm, "WHAT", model.title, jsResponse, "what"))
                    valid = false;

            // where supplied, validate where
            if (model.where != null)
                if (!validateCodes.LawCodeExists(uvm, "WHERE", model.where, jsResponse, "where"))
                    valid = false;

            // status required, validate status
            if (model.status != null)
                if (!validateCodes.LawCodeSupplied(uvm, "STATUS", model.status, jsResponse, ""))
                    valid = false;

            // calcTimeType for event is validated for correct time type by "IValidateTimeType.TimeTypeSuppliedAndValid"
            // ensure that it has been supplied, if it has been, ensure that calcTimeType is a valid supplied law event code
            if (model.calcTimeType != null)
            {
                ValidateTimeType validateCalcTimeType = new ValidateTimeType();
                if (!validateCalcTimeType.TimeTypeSuppliedAndValid(uvm, model.calcTimeType, jsResponse)) valid = false;
            }

            // ensure duration has been upplied
            if (model.duration != null)
                if (!ValidateDuration(uvm, model.duration, jsResponse)) valid = false;

            // privateAccessOperator supplied and privateAccess == true, validate privateAccessOperator
            // || if privateAccessOperator == true && privateAccessOperator not supplied = throw "You must fill out the Access field when access is set to private"
            if (model.privateAccess != null)
                if (!ValidatePrivateAccessOperator(uvm, model.privateAccessOperator, model.privateAccess, jsResponse))
                    valid = false;

            // calcBillStatus supplied, validate calcBillStatus is a valid Event bill status
            if (model.billStatus != null)
            {
                ValidateBillingStatusType validateBillingStatusType = new ValidateBillingStatusType();
                if (!validateBillingStatusType.BillingStatusTypeValid_Event(uvm, model.billStatus, jsResponse)) valid = false;
            }


            return valid;
        }

        /// <summary>
        /// Validate the Duration
        /// </summary>
        /// <param name="uvm"></param>
        /// <param name="duration"></param>
        /// <param name="jsResponse"></param>
        /// <returns></returns>
        public bool ValidateDuration<T>(UserViewModel uvm, decimal? duration, JSResponse<T> jsResponse)
        {
            decimal maxDuration = 9999.99M;
            decimal minDuration = 0;

            string paramName = "duration";

            if (duration == null)
            {
                jsResponse.success = false;

                message = "Event Validation Error. Duration is required and was not supplied. ";
                jsResponse.error[paramName] = new List<string> { message };

                log.Log(new LogValue
                {
                    logLevelOfMsg = LogLevel.INFO,
                    logLevelOfLogger = uvm.logLevel,
                    message = message,
                    username = uvm.user.webUserID
                });

                return false;
            }

            // The bounds are inclusive, so 0 and 9999.99 pass while -0.01 and 10000 fail.
            if (duration < minDuration)
            {
                jsResponse.success = false;

                message =
                    $"Event Validation Error. Duration must be between {minDuration} and {maxDuration}. ";
                jsResponse.error[paramName] = new List<string> { message };

                log.Log(new LogValue
                {
                    logLevelOfMsg = LogLevel.INFO,
                    logLevelOfLogger = uvm.logLevel,
                    message = message,
                    username = uvm.user.webUserID
                });
                return false;
            }

            if (duration > maxDuration)
            {
                jsResponse.success = false;

                message =
                    $"Event Validation Error. Duration must be between {minDuration} and {maxDuration}. ";
                jsResponse.error[paramName] = new List<string> { message };

                log.Log(new LogValue
                {
                    logLevelOfMsg = LogLevel.INFO,
                    logLevelOfLogger = uvm.logLevel,
                    message = message,
                    username = uvm.user.webUserID
                });
                return false;
            }

            return true;

        }


        /// <summary>
        /// Validate Private Access
        /// </summary>
        /// <param name="uvm"></param>
        /// <param name="privateAccessOperator"></param>
        /// <param name="privateAccess"></param>
        /// <param name="jsResponse"></param>
        /// <returns></returns>
        public bool ValidatePrivateAccessOperator<T>(UserViewModel uvm, string privateAccessOperator, bool? privateAccess,
            JSResponse<T> jsResponse)
        {


            string paramName = "privateAccessOperator";
            // This receives the errors from UserExists so they do not reach the caller's response.
            JSResponse<T> jsrThrowAway = new JSResponse<T>();


            // privateAccessOperator == true && privateAccessOperator == null = throw "You must fill out the Access field when access is set to private"
            if (privateAccess == true && string.IsNullOrWhiteSpace(privateAccessOperator))
            {
                IValidateUser validateUser = new ValidateUser();
                // Here the operator is always blank, so failure relies on UserExists rejecting a
                // blank user.
                if (!validateUser.UserExists(uvm, privateAccessOperator, jsrThrowAway))
                {
                    jsResponse.success = false;

                    message =
                        "Event Validation Error. The Access field cannot be blank when Private Access is set to true. ";
                    jsResponse.error[paramName] = new List<string> { message };

                    log.Log(new LogValue
                    {
                        logLevelOfMsg = LogLevel.INFO,
                        logLevelOfLogger = uvm.logLevel,
                        message = message,
                        username = uvm.user.webUserID
                    });

                    return false;
                }
            }



            // privateAccessOperator supplied, validate privateAccessOperator
            if (!string.IsNullOrWhiteSpace(privateAccessOperator))
            {
                IValidateUser validateUser = new ValidateUser();
                if (!validateUser.UserExists(uvm, privateAccessOperator, jsrThrowAway))
                {
                    jsResponse.success = false;

                    message =
                        "Event Validation Error. Operator listed as having Private Access does not exist. ";
                    jsResponse.error[paramName] = new List<string> { message };

                    log.Log(new LogValue
                    {
                        logLevelOfMsg = LogLevel.INFO,
                        logLevelOfLogger = uvm.logLevel,
                        message = message,
                        username = uvm.user.webUserID
                    });

                    return false;
                }
            }

            return true;
        }

        private Logger log = Logger.Instance;
        /// <summary>
        /// This is an instance field shared by the methods, so one ValidateEvent should not be used
        /// from several threads at once.
        /// </summary>
        private string message = "";

        
    }
}
