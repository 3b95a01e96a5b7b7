using System;
using System.Collections.Generic;
using LorraTia.Common;
using LorraTia.Common.Models;
using LorraTia.Domain.User.Model;
using LorraTia.Domain.LawCode.Validate;
using LorraTia.Domain.MatterToContactxRef.Model;
using LorraTia.Domain.Matter.Validate;
using LorraTia.Domain.Matter.Service;
using LorraTia.Domain.Matter.Model;
using LorraTia.Domain.MatterToContactxRef.Service;
using LorraTia.Domain.Contact.Validate;

namespace LorraTia.Domain.MatterToContactxRef.Validate {
    /// <summary>
    /// Every check writes its message into jsResponse and also returns false, so one response can
    /// carry several errors.
    /// </summary>
    public class ValidateMatterToContactxRef :   IValidateMatterToContactxRef {
        /// <summary>
        /// Created here and not taken from outside, so this class always uses the concrete
        /// ManageMatterToContactxRefs.
        /// </summary>
        private IManageMatterToContactxRefs manageMatterToContactxRef = new ManageMatterToContactxRefs();
        private Logger log = Logger.Instance;
        private string field = "MatterToContactxRefNum";
        /// <summary>
        /// Instance field shared by every check; each failing check overwrites it before use, so it
        /// only holds the latest message.
        /// </summary>
        private string message = "";

        #region Validate Save
        /// <summary>
        /// Helper to validate that the model should be saved, called from within service.
        /// </summary>
        public bool ValidateMatterToContactxRefSave<T>(UserViewModel uvm, MatterToContactxRefModel model, JSResponse<T> jsResponse) {
            // Checks do not stop at the first failure; all of them run so the caller gets every
            // error at once.
            var passedValidation = true;

            {
                ValidateLawCode vlc = new ValidateLawCode();
                if (!vlc.LawCodeSuppliedAndExists(uvm, "ATTACHTYPE", model.type, jsResponse)) passedValidation = false;
            };
            {
                IValidateMatter vm = new ValidateMatter();
                if (!vm.MatterExistsByUid(uvm, model.matteruid, jsResponse)) passedValidation = false;
            };
            {
                IValidateContact vc = new ValidateContact();
                if (!vc.ContactExistsByUid(uvm, model.contactuid, jsResponse)) passedValidation = false;
            };
            // Runs after the existence checks, so an empty uid can report both "does not exist"
            // and "must be supplied".
            if (!ValidateContactAndMatterMustExist(uvm, model.contactuid, model.matteruid, jsResponse)) passedValidation = false;
            // A null model.type is not treated as Bill-To by this check; the law code check
            // reports it.
            if (!ValidateChangesToBILLTO(uvm, model, jsResponse)) passedValidation = false;

            return passedValidation;
        }

        /// <summary>
        /// Helper to validate - cannot save a record where the xref type is BILLTO
        /// </summary>
        public bool ValidateChangesToBILLTO<T>(UserViewModel uvm, MatterToContactxRefModel model, JSResponse<T> jsResponse) {
            string errorKey = "xref";
            // Case and surrounding spaces are ignored, so " billto " is refused as well.
            if ((model.type ?? "").ToUpper().Trim() == "BILLTO") {
                jsResponse.success = false;
                message = "Matter To Contact Cross-Reference Validation Error. Access denied to Bill-To record. ";
                // Both failures use the key "xref", so the later error replaces the earlier text
                // under that key.
                jsResponse.error[errorKey] = new List<string> { message };
                log.Log(new LogValue() { logLevelOfMsg = LogLevel.ERROR, logLevelOfLogger = uvm.logLevel, message =
                message, username =uvm.user.webUserID});
                return false;
            }
            return true;
        }

        /// <summary>
        /// Helper to validate - cannot save a record where contact uid is empty or matter uid is empty.  Both must be supplied
        /// </summary>
        public bool ValidateContactAndMatterMustExist<T>(UserViewModel uvm, string contactUid, string matteruid, JSResponse<T> jsResponse) {
            string errorKey = "xref";

            // Whitespace-only uids count as missing.
            if (String.IsNullOrWhiteSpace(contactUid) || String.IsNullOrWhiteSpace(matteruid)) {
                jsResponse.success = false;
                message = "Matter To Contact Cross-Reference Validation Error. Both a Matter and a Contact must be supplied. ";
                jsResponse.error[errorKey] = new List<string> { message };
                log.Log(new LogValue() { logLevelOfMsg = LogLevel.ERROR, logLevelOfLogger = uvm.logLevel, message =
                message, username =uvm.user.webUserID});
                return false;
            }
            return true;
        }
        #endregion

        #region Validate Save_Update
        /// <summary>
        /// Helper to validate that the model should be saved, called from within service.
        /// </summary>
        public bool ValidateMatterToContactxRefSave_Update<T>(UserViewModel uvm, MatterToContactxRefModel model, MatterToContactxRefModel old, JSResponse<T> jsResponse) {

            bool passedValidation = ValidateMatterToContactxRefSave(uvm, model, jsResponse);
            // The stored record is checked as well, so an existing Bill-To link cannot be changed
            // into another type; the new model has already been checked by the save validation.
            if (!ValidateChangesToBILLTO(uvm, old, jsResponse)) passedValidation = false;
            return passedValidation;
        }
        #endregion

        #region Validate Save_Delete
        /// <summary>
        /// Helper to validate that the model should be deleted, called from within service.
        /// </summary>
        public bool ValidateMatterToContactxRefSave_Delete<T>(UserViewModel uvm, MatterToContactxRefModel model, JSResponse<T> jsResponse) {
            var passedValidation = true;

            // Delete only blocks Bill-To links; it does not check that the matter or contact
            // exist.
            if (!ValidateChangesToBILLTO(uvm, model, jsResponse)) passedValidation = false;
            return passedValidation;
        }
        
        #endregion
    }
}
