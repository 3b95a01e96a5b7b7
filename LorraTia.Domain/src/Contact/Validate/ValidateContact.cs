/*
 * Checks contact input before a save and records each failure as a client-facing error on the
 * caller's JSResponse. Each failure sets success to false and is logged with the user's web ID.
 * Single checks return bool, and the insert, update and patch validators combine them with
 * law-code, user and boolean checks, gathering every failure rather than stopping at the first.
 * Most checks key their error by the shared field value and write the shared message field before
 * logging it. The insert path can also rewrite the model's contact number so that it does not
 * clash with an existing one.
 */
#region

using System.Collections.Generic;
using LorraTia.Common;
using LorraTia.Common.Models;
using LorraTia.DataAccessLayer.Commands;
using LorraTia.Domain.Common;
using LorraTia.Domain.Contact.Model;
using LorraTia.Domain.Contact.Service;
using LorraTia.Domain.LawCode.Service;
using LorraTia.Domain.LawCode.Validate;
using LorraTia.Domain.Matter.Validate;
using LorraTia.Domain.User.Model;
using LorraTia.Domain.User.Service;
using LorraTia.Domain.User.Validate;

#endregion

namespace LorraTia.Domain.Contact.Validate
{
    public class ValidateContact : IValidateContact
    {
        /// <summary>
        /// A blank or whitespace number counts as existing and returns true, so this rejects only a
        /// number that was given but matches no contact; pair it with ContactSupplied when the
        /// number is required.
        /// </summary>
        public bool ContactExists<T>(UserViewModel uvm, string clientNum, JSResponse<T> jsResponse)
        {
            if (string.IsNullOrWhiteSpace(clientNum))
            {
                return true;
            }

            // A null list and an empty list are both treated as no match.
            List<ContactModel> models = manageContacts.GetContactByContactNum(uvm, clientNum);
            if (models == null || models.Count == 0)
            {
                jsResponse.success = false;
                message = "Client Validation Error. No Client was found with the submitted ID. ";
                jsResponse.error.Add(field, new List<string> { message });
                log.Log(new LogValue
                {
                    logLevelOfMsg = LogLevel.ClientFacingError,
                    logLevelOfLogger = uvm.logLevel,
                    message = message,
                    username = uvm.user.webUserID
                });
                return false;
            }
            return true;
        }

        /// <summary>
        /// Looks the contact up by uid only when one is given; a blank uid passes with no lookup
        /// and no error.
        /// </summary>
        public bool ContactExistsByUid<T>(UserViewModel uvm, string uid, JSResponse<T> jsResponse)
        {
            if (!string.IsNullOrWhiteSpace(uid))
            {
                ContactModel model = manageContacts.GetContactByUid(uvm, uid);
                if (model == null)
                {
                    jsResponse.success = false;
                    message = "Client Validation Error. No Client was found with the submitted ID. ";
                    jsResponse.error.Add(field, new List<string> { message });
                    log.Log(new LogValue
                    {
                        logLevelOfMsg = LogLevel.ClientFacingError,
                        logLevelOfLogger = uvm.logLevel,
                        message = message,
                        username = uvm.user.webUserID
                    });
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Fails only on null, empty or whitespace-only numbers and does no lookup.
        /// </summary>
        public bool ContactSupplied<T>(UserViewModel uvm, string clientNum, JSResponse<T> jsResponse)
        {
            if (string.IsNullOrWhiteSpace(clientNum))
            {
                jsResponse.success = false;
                message = "Client Validation Error. Client Number is required and was not supplied. ";
                jsResponse.error.Add(field, new List<string> { message });
                log.Log(new LogValue
                {
                    logLevelOfMsg = LogLevel.ClientFacingError,
                    logLevelOfLogger = uvm.logLevel,
                    message = message,
                    username = uvm.user.webUserID
                });
                return false;
            }
            return true;
        }

        /// <summary>
        /// The existence check runs only after the number is known to be supplied, so one call adds
        /// at most one of the two errors.
        /// </summary>
        public bool ContactSuppliedAndExists<T>(UserViewModel uvm, string clientNum, JSResponse<T> jsResponse)
        {
            if (this.ContactSupplied(uvm, clientNum, jsResponse))
            {
                if (this.ContactExists(uvm, clientNum, jsResponse))
                {
                    return true;
                }
            }
            return false;
        }

        public bool ContactNameSupplied<T>(UserViewModel uvm, string contactName, JSResponse<T> jsResponse)
        {
            if (string.IsNullOrWhiteSpace(contactName))
            {
                // This uses a local key, so later checks that call error.Add with the class field
                // still use "clientNum".
                string field = "contactName";
                jsResponse.success = false;
                message = "Contact Validation Error. Contact Name is required and was not supplied. ";
                jsResponse.error.Add(field, new List<string> { message });
                log.Log(new LogValue
                {
                    logLevelOfMsg = LogLevel.ClientFacingError,
                    logLevelOfLogger = uvm.logLevel,
                    message = message,
                    username = uvm.user.webUserID
                });
                return false;
            }
            return true;
        }

        /// <summary>
        /// Fails when the number is blank or when any existing contact already has it, each case
        /// with its own message.
        /// </summary>
        public bool ContactNumSuppliedAndIsUnique<T>(UserViewModel uvm, string clientNum, JSResponse<T> jsResponse)
        {
            if (string.IsNullOrWhiteSpace(clientNum))
            {
                jsResponse.success = false;
                message = "Client Validation Error. Client Number is required and was not supplied. ";
                jsResponse.error.Add(field, new List<string> { message });
                log.Log(new LogValue
                {
                    logLevelOfMsg = LogLevel.ClientFacingError,
                    logLevelOfLogger = uvm.logLevel,
                    message = message,
                    username = uvm.user.webUserID
                });
                return false;
            }

            List<ContactModel> models = manageContacts.GetContactByContactNum(uvm, clientNum);
            // A null list is taken to mean the number is free.
            if (models != null && models.Count > 0)
            {
                jsResponse.success = false;
                message = "Client Validation Error. Client Number is already in use. ";
                jsResponse.error.Add(field, new List<string> { message });
                log.Log(new LogValue
                {
                    logLevelOfMsg = LogLevel.ClientFacingError,
                    logLevelOfLogger = uvm.logLevel,
                    message = message,
                    username = uvm.user.webUserID
                });
                return false;
            }
            return true;
        }

        /// <summary>
        /// Rather than rejecting a taken number, this picks a free one and writes it back to
        /// model.contactNum, so the caller's model changes as a side effect. It returns false only
        /// when the number is blank.
        /// </summary>
        public bool ContactNumSuppliedAndForcedToBeUnique<T>(UserViewModel uvm, ContactModel model, JSResponse<T> jsResponse)
        {
           
            int maxCharacters = 12;
            string contactNumSource = model.contactNum ?? "";
            // The base keeps at most the first 12 characters: a 5-character number keeps all 5,
            // and a 20-character one keeps 12.
            int numberOfCharsToUse = (contactNumSource.Length < maxCharacters) ? contactNumSource.Length : maxCharacters;

            string contactNumBase = contactNumSource.Substring(0, numberOfCharsToUse);
            string newContactNum = contactNumSource.Substring(0, numberOfCharsToUse);
            
            // This local instance hides the class field, so the lookups below go through the
            // client-portal service and not through IManageContacts.
            IManageContactClientPortalViewModel manageContacts = new ManageContactClientPortalViewModel();

            // Null became an empty string above, so a null, empty or whitespace-only base fails
            // here before any lookup.
            if (string.IsNullOrWhiteSpace(contactNumBase))
            {
                jsResponse.success = false;
                message = "Contact Validation Error. Contact Number is required and was not supplied. ";
                jsResponse.error.Add(field, new List<string> { message });
                log.Log(new LogValue
                {
                    logLevelOfMsg = LogLevel.ClientFacingError,
                    logLevelOfLogger = uvm.logLevel,
                    message = message,
                    username = uvm.user.webUserID
                });
                return false;
            }

            int cnt = 1;
            Dictionary<string, string> conatctModelResult = new Dictionary<string, string>();
            // The loop starts with a non-null dictionary, so it runs at least once, and it ends
            // only through the break when a candidate number has no match.
            while (conatctModelResult != null)
            {
                // Each lookup gets its own JSResponse, so errors from the lookup never reach the
                // caller's jsResponse.
                JSResponse<Dictionary<string, string>> js = new JSResponse<Dictionary<string, string>>();
                conatctModelResult = manageContacts.GetContactClientPortalViewModelByContactnum_NoRestrictions(uvm, newContactNum, js);
                if (conatctModelResult == null)
                {
                    model.contactNum = newContactNum;
                    break;
                }

                // Shortens the base so that base, dot and counter fit in 12 characters. With a
                // 12-character base, the first retry uses 12 - 1 - 1 = 10 characters plus ".1". At
                // counter 10 it uses 12 - 2 - 1 = 9 characters plus ".10", still 12 characters in
                // all.
                if (numberOfCharsToUse + (cnt.ToString().Length) >= maxCharacters)
                {
                    numberOfCharsToUse = maxCharacters - (cnt.ToString().Length) - 1;
                }
                

                // For base ABC the candidates run ABC, then ABC.1, ABC.2 and so on. Trim removes
                // spaces left at either end of the cut base before the dot is added, so a
                // candidate can be shorter than 12 characters.
                newContactNum = contactNumBase.Substring(0, numberOfCharsToUse).Trim() + "." + cnt.ToString();

                cnt = cnt + 1;
            }

            return true;
        }

        /// <summary>
        /// Every check runs even after one fails, so the response collects all errors in one pass.
        /// The contact class must be supplied and also pass LawCodeExists for CLASS, while state
        /// and attorney are checked only with LawCodeExists against the STATE and WHO types.
        /// </summary>
        public bool ValidateContactSave_Insert<T>(UserViewModel uvm, ContactModel model, JSResponse<T> jsResponse)
        {
            bool passed = true;
            IValidateLawCode validateLawCode = new ValidateLawCode();

            if (!validateLawCode.LawCodeSupplied(uvm, "CLASS", model.contactClass, jsResponse, "Class"))
                passed = false;

            if (!validateLawCode.LawCodeExists(uvm, "CLASS", model.contactClass, jsResponse, "Where Code"))
                passed = false;

            if (!validateLawCode.LawCodeExists(uvm, "STATE", model.state, jsResponse, "State Code"))
                passed = false;

            if (!validateLawCode.LawCodeExists(uvm, "WHO", model.attorney, jsResponse, "Attorney Code"))
                passed = false;

            if (!ValidatePrivateAccessOperator(uvm, model.access, model.privateAccess, jsResponse))
                passed = false;

            if (!ValidateBoolean(uvm, model.active, false, jsResponse, "Active"))
                passed = false;

            // First and last name are joined, so either one alone satisfies the check; both blank
            // or both null fails.
            if (!ContactNameSupplied(uvm, model.firstname + model.lastname, jsResponse))
                passed = false;

            // Runs last and may replace model.contactNum with a free numbered variant; it fails
            // only for a blank number.
            if (!ContactNumSuppliedAndForcedToBeUnique(uvm, model, jsResponse))
                passed = false;

            return passed;
        }
        /// <summary>
        /// Same checks as insert, except that the contact number must be supplied but is not tested
        /// for uniqueness or renamed.
        /// </summary>
        public bool ValidateContactSave_Update<T>(UserViewModel uvm, ContactModel model, JSResponse<T> jsResponse)
        {
            bool passed = true;
            IValidateLawCode validateLawCode = new ValidateLawCode();

            if (!validateLawCode.LawCodeSupplied(uvm, "CLASS", model.contactClass, jsResponse, "Class"))
                passed = false;


            if (!validateLawCode.LawCodeExists(uvm, "CLASS", model.contactClass, jsResponse, "Where Code"))
                passed = false;

            if (!validateLawCode.LawCodeExists(uvm, "STATE", model.state, jsResponse, "Type Code"))
                passed = false;

            if (!validateLawCode.LawCodeExists(uvm, "WHO", model.attorney, jsResponse, "Attorney Code"))
                passed = false;

            if (!ValidatePrivateAccessOperator(uvm, model.access, model.privateAccess, jsResponse))
                passed = false;

            if (!ValidateBoolean(uvm, model.active, false, jsResponse, "Active"))
                passed = false;

            if (!ContactNameSupplied(uvm, model.firstname + model.lastname, jsResponse))
                passed = false;

            if (!ContactSupplied(uvm, model.contactNum, jsResponse))
                passed = false;

            return passed;
        }
        /// <summary>
        /// Validates only the properties present in the patch: each check runs only when its
        /// property is non-null, so a null property is left out rather than treated as missing.
        /// </summary>
        public bool ValidateContactSave_PatchUpdate<T>(UserViewModel uvm, ContactModel model, JSResponse<T> jsResponse)
        {
            bool passed = true;
            IValidateLawCode validateLawCode = new ValidateLawCode();


            if (model.contactClass != null)
            {
                if (!validateLawCode.LawCodeSupplied(uvm, "CLASS", model.contactClass, jsResponse, "Class"))
                    passed = false;

                if (!validateLawCode.LawCodeExists(uvm, "CLASS", model.contactClass, jsResponse, "Class"))
                    passed = false;
            }



            if (model.state != null)
                if (!validateLawCode.LawCodeExists(uvm, "STATE", model.state, jsResponse, "State Type Code"))
                    passed = false;

            if (model.attorney != null)
                if (!validateLawCode.LawCodeExists(uvm, "WHO", model.attorney, jsResponse, "Attorney Code"))
                    passed = false;

            if (model.access != null)
                if (!ValidatePrivateAccessOperator(uvm, model.access, model.privateAccess, jsResponse))
                    passed = false;

            if (model.active != null)
                if (!ValidateBoolean(uvm, model.active, false, jsResponse, "Active"))
                    passed = false;

            // The name check runs if either part is present. A null part joins as empty, so
            // firstname "Ann" with lastname null gives "Ann" and passes, while "" with null fails.
            if (model.firstname != null || model.lastname != null)
                if (!ContactNameSupplied(uvm, model.firstname + model.lastname, jsResponse))
                    passed = false;

            // An empty but non-null contact number reaches ContactSupplied and fails there.
            if (model.contactNum != null)
                if (!ContactSupplied(uvm, model.contactNum, jsResponse))
                    passed = false;

            return passed;
        }
        /// <summary>
        /// Uses its own error key and a separate JSResponse for the user lookups, so UserExists
        /// errors stay out of the caller's response. Errors are set through the indexer, replacing
        /// any earlier message under privateAccessOperator.
        /// </summary>
        public bool ValidatePrivateAccessOperator<T>(UserViewModel uvm, string privateAccessOperator, bool? privateAccess, JSResponse<T> jsResponse)
        {
            string field = "privateAccessOperator";
            JSResponse<T> jsrOperator = new JSResponse<T>();

            // This branch is reached only with a blank operator; it adds the blank-operator error
            // only when UserExists reports no user for that blank value.
            if (privateAccess == true && string.IsNullOrWhiteSpace(privateAccessOperator))
            {
                IValidateUser operatorValid = new ValidateUser();
                if (!operatorValid.UserExists(uvm, privateAccessOperator, jsrOperator))
                {
                    jsResponse.success = false;
                    message = "Contact Validation Error. The Access field cannot be blank when Private Access is set to true. ";
                    jsResponse.error[field] = new List<string> { message };
                    log.Log(new LogValue
                    {
                        logLevelOfMsg = LogLevel.ClientFacingError,
                        logLevelOfLogger = uvm.logLevel,
                        message = message,
                        username = uvm.user.webUserID
                    });
                    return false;
                }
            }

            // A non-blank operator must name an existing user whatever privateAccess says.
            if (!string.IsNullOrWhiteSpace(privateAccessOperator))
            {
                IValidateUser operatorValid = new ValidateUser();
                if (!operatorValid.UserExists(uvm, privateAccessOperator, jsrOperator))
                {
                    jsResponse.success = false;
                    message = "Contact Validation Error. Operator listed as having Private Access does not exist. ";
                    jsResponse.error[field] = new List<string> { message };
                    log.Log(new LogValue
                    {
                        logLevelOfMsg = LogLevel.ClientFacingError,
                        logLevelOfLogger = uvm.logLevel,
                        message = message,
                        username = uvm.user.webUserID
                    });
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// The error key and the message both use fieldName when given, else "boolean"; for
        /// fieldName Active the message reads "Contact Validation Error. Active cannot be null. ".
        /// </summary>
        public bool ValidateBoolean<T>(UserViewModel uvm, bool? value, bool isNullOkay, JSResponse<T> jsResponse, string fieldName = "")
        {
            string field = "boolean";
            if (!string.IsNullOrWhiteSpace(fieldName))
                field = fieldName;
            // When null is allowed nothing is checked, and any value, null included, passes.
            if (isNullOkay)
            {
            }
            else
            {
                if (value == null)
                {
                    jsResponse.success = false;
                    message = "Contact Validation Error. " + field + " cannot be null. ";
                    jsResponse.error[field] = new List<string> { message };
                    log.Log(new LogValue
                    {
                        logLevelOfMsg = LogLevel.ClientFacingError,
                        logLevelOfLogger = uvm.logLevel,
                        message = message,
                        username = uvm.user.webUserID
                    });
                    return false;
                }
            }
            return true;
        }

        //class fields
        IManageContacts manageContacts = new ManageContacts();
        /// <summary>
        /// Shared logger instance; every failure in this class is logged as a client-facing error
        /// at the requesting user's log level.
        /// </summary>
        Logger log = Logger.Instance;
        /// <summary>
        /// These fields are shared state. field is used as the error key by the client-number
        /// checks, so an instance should serve only one validation run.
        /// </summary>
        string field = "clientNum";
        /// <summary>
        /// Holds the most recent failure message, which each failing check overwrites before adding
        /// and logging it.
        /// </summary>
        string message = "";
    }
}
