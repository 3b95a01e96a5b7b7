/*
 * Checks user client input before it is saved and reports each failure in three ways: it sets the
 * response's success flag to false, stores the message under the response's error key and writes
 * an error log entry tagged with the caller's log level and web user ID. The supplied/exists
 * checks guard a single string value, the save check covers the email and the linked contact, and
 * the password check covers length and restricted characters. The `message` field is instance
 * state shared by all methods, and the password checks append to it rather than replace it.
 */
using LorraTia.Common;
using LorraTia.Common.Models;
using LorraTia.Domain.Common;
using LorraTia.Domain.Contact.Validate;
using LorraTia.Domain.Matter.Service;
using LorraTia.Domain.User.Model;
using LorraTia.Domain.UserClient.Model;
using LorraTia.Domain.UserClient.Service;

namespace LorraTia.Domain.UserClient.Validate
{
    /// <summary>
    /// Validates a userClient record against a set of rules before saving/inserting/updating/deleting
    /// </summary>
    public class ValidateUserClient:IValidateUserClient
    {
        private IManageUserClients manageUserClients = new ManageUserClients();
        private Logger log = Logger.Instance;
        /// <summary>
        /// Every failure is stored under this single error key, so each later failure replaces the
        /// list written by an earlier one.
        /// </summary>
        private string field = "userClientNum";
        /// <summary>
        /// Persists across calls on the same instance, so text left by one method can carry into
        /// the password messages that append to it.
        /// </summary>
        private string message = "";

        public bool UserClientExists<T>(UserViewModel uvm, string appOperator, JSResponse<T> jsResponse)
        {
            return true;
        }

        /// <summary>
        /// A null, empty or whitespace-only value fails; any other text passes without further
        /// checks here.
        /// </summary>
        public bool UserClientSupplied<T>(UserViewModel uvm, string appOperator, JSResponse<T> jsResponse)
        {
            //check if the UserClient is null 
            if (string.IsNullOrWhiteSpace(appOperator))
            {
                jsResponse.success = false;
                message = "UserClient Validation Error. UserClient is required and was not supplied. ";
                jsResponse.error[field] = new System.Collections.Generic.List<string> { message };
                log.Log(new LogValue { logLevelOfMsg = LogLevel.ERROR, logLevelOfLogger = uvm.logLevel, message = message, username = uvm.user.webUserID });

                return false;
            }

            return true;
        }


        public bool UserClientSuppliedAndExists<T>(UserViewModel uvm, string Code, JSResponse<T> jsResponse)
        {
            //check if the UserClient is null and that the User exists
            if (UserClientSupplied(uvm, Code, jsResponse))
            {
                // Reached only when the supplied check passed; UserClientExists returns true for
                // any input, so the combined result equals the supplied check.
                if (UserClientExists(uvm, Code, jsResponse))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Validations for UserClient Save
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="uvm"></param>
        /// <param name="model"></param>
        /// <param name="jsResponse"></param>
        /// <returns></returns>
        public bool ValidateUserClientSave<T>(UserViewModel uvm, UserClientModel model, JSResponse<T> jsResponse)
        {
            bool retval = true;

            // A missing email does not return early, so the contact check still runs and either
            // failure makes the result false.
            if (string.IsNullOrWhiteSpace(model.email))
            {
                jsResponse.success = false;
                message = "UserClient Validation Error. An email address is required and was not supplied. ";
                jsResponse.error[field] = new System.Collections.Generic.List<string> { message };
                log.Log(new LogValue { logLevelOfMsg = LogLevel.ERROR, logLevelOfLogger = uvm.logLevel, message = message, username = uvm.user.webUserID });
                retval = false;
            }

            IValidateContact validateContact = new ValidateContact();
            if (!validateContact.ContactExistsByUid(uvm, model.contactUid, jsResponse)) retval = false;


            return retval;
        }


        public bool ValidatePassword<T>(UserViewModel uvm, UserClientModel model, JSResponse<T> jsResponse)
        {
            bool retval = true;

            // Returns at once, so the length and character checks below never run on a null
            // password.
            if (string.IsNullOrWhiteSpace(model.webPassword))
            {
                jsResponse.success = false;
                // Appends rather than assigns, so the stored message also holds any text this
                // instance recorded earlier.
                message += "UserClient Validation Error. A password is required and was not supplied. ";
                jsResponse.error[field] = new System.Collections.Generic.List<string> { message };
                log.Log(new LogValue { logLevelOfMsg = LogLevel.ERROR, logLevelOfLogger = uvm.logLevel, message = message, username = uvm.user.webUserID });
                return false;
            }

            //Password must be at least 5 chracaters long
            if (model.webPassword.Length < 5)
            {
                jsResponse.success = false;
                message += "UserClient Validation Error. The password must be at least 5 characters. ";
                jsResponse.error[field] = new System.Collections.Generic.List<string> { message };
                log.Log(new LogValue { logLevelOfMsg = LogLevel.ERROR, logLevelOfLogger = uvm.logLevel, message = message, username = uvm.user.webUserID });
                retval = false;
            }

            //Password must be 20 characters or less
            if (model.webPassword.Length > 20)
            {
                jsResponse.success = false;
                message += "UserClient Validation Error. The password must be at less than 20 characters.  ";
                jsResponse.error[field] = new System.Collections.Generic.List<string> { message };
                log.Log(new LogValue { logLevelOfMsg = LogLevel.ERROR, logLevelOfLogger = uvm.logLevel, message = message, username = uvm.user.webUserID });
                retval = false;
            }

            //Password must not contained restricted values <,>,@,',"
            if ((model.webPassword.Contains("<"))
                || (model.webPassword.Contains(">"))
                || (model.webPassword.Contains("@"))
                || (model.webPassword.Contains("'"))
                || (model.webPassword.Contains("\"")))

            {
                jsResponse.success = false;
                message += "UserClient Validation Error. The password cannot contain the following restricted characters.  <  >  @  '  \"   ";
                jsResponse.error[field] = new System.Collections.Generic.List<string> { message };
                log.Log(new LogValue { logLevelOfMsg = LogLevel.ERROR, logLevelOfLogger = uvm.logLevel, message = message, username = uvm.user.webUserID });
                retval = false;
            }

            return retval;
        }

    }
}
