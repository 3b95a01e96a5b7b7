/*
 * Validates law codes by looking them up through a law code manager by code type and code.
 * Failures go into the response's error map and are logged as warnings for the user.
 * LawCodeSuppliedAndExists chains the checks so that each runs only if the earlier ones pass.
 * ValidateLawCodeSave runs the two presence checks independently, so both can fail. The error key
 * and message live in instance fields that the methods overwrite.
 */
using LorraTia.Common;
using LorraTia.Common.Models;
using LorraTia.Domain.LawCode.Model;
using LorraTia.Domain.LawCode.Service;
using LorraTia.Domain.User.Model;
using System;
using System.Collections.Generic;

namespace LorraTia.Domain.LawCode.Validate
{
    public class ValidateLawCode : IValidateLawCode
    {
        IManageLawCodes manageLawCodes = new ManageLawCodes();

        LorraTia.Common.Logger log = LorraTia.Common.Logger.Instance;

        /// <summary>
        /// Default error key. LawCodeExists and LawCodeSupplied replace it with the description,
        /// and the new value stays on the instance for later calls, including LawCodeTypeSupplied.
        /// </summary>
        string field = "lawCodeNum";
        string message = "";

        /// <summary>
        /// Returns true only when a code is found for the type and code. A blank code with no match
        /// gets the "blank not allowed" message; any other miss gets "not found".
        /// </summary>
        public bool LawCodeExists<T>(UserViewModel uvm, string CodeType, string Code, JSResponse<T> jsResponse, string lawCodeDesc = "") {
            LawCodeModel lawCode = manageLawCodes.GetLawCodeByCodeTypeAndCode(uvm, CodeType, Code);
            
            // A blank description defaults to "Law Code", so the next line always sets the error
            // key to the description.
            if (String.IsNullOrWhiteSpace(lawCodeDesc)) lawCodeDesc = "Law Code";

            if (!String.IsNullOrWhiteSpace(lawCodeDesc)) field = lawCodeDesc;

            if (lawCode == null && string.IsNullOrWhiteSpace(Code)) {
                jsResponse.success = false;
                message = lawCodeDesc + " Validation Error. A blank " + lawCodeDesc + " is not allowed. ";
                // Add is used here rather than the indexer, so the key must not already hold an
                // error or Add throws ArgumentException.
                jsResponse.error.Add(field, new List<string>() { message });
                log.Log(new LogValue { logLevelOfMsg = LogLevel.WARN, logLevelOfLogger = uvm.logLevel, message = message, username = uvm.user.webUserID });
                return false;
            }

            if (lawCode == null) {
                jsResponse.success = false;
                message = lawCodeDesc + " Validation Error. No " + lawCodeDesc + " was found with the submitted ID. ";
                jsResponse.error.Add(field, new List<string>() { message });
                log.Log(new LogValue { logLevelOfMsg = LogLevel.WARN, logLevelOfLogger = uvm.logLevel, message = message, username = uvm.user.webUserID });
                return false;
            }

            return true;

        }

        /// <summary>
        /// Only a blank code is looked up, and it still passes if a code stored under that blank
        /// value exists for the type. A non-blank code returns true without any lookup.
        /// </summary>
        public bool LawCodeSupplied<T>(UserViewModel uvm, string CodeType, string Code, JSResponse<T> jsResponse, string lawCodeDesc = "") {
            if (String.IsNullOrWhiteSpace(Code)) {
                LawCodeModel lawCode = manageLawCodes.GetLawCodeByCodeTypeAndCode(uvm, CodeType, Code);

                if (lawCode == null) {
                    jsResponse.success = false;
                    if (String.IsNullOrWhiteSpace(lawCodeDesc)) lawCodeDesc = "Law Code";
                    if (!String.IsNullOrWhiteSpace(lawCodeDesc)) field = lawCodeDesc;
                    message = lawCodeDesc + " Validation Error. " + lawCodeDesc + " is required and was not supplied. ";
                    // The indexer replaces any existing error under the key instead of throwing.
                    jsResponse.error[field] = new List<string>() { message };
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.WARN, logLevelOfLogger = uvm.logLevel, message = message, username = uvm.user.webUserID });
                    return false;
                }
            }
            return true;
        }

        public bool LawCodeTypeSupplied<T>(UserViewModel uvm, string CodeType, JSResponse<T> jsResponse) {


            if (String.IsNullOrWhiteSpace(CodeType)) {
                jsResponse.success = false;
                message = "Law Code Type Validation Error. Law Code Type is required and was not supplied. ";
                jsResponse.error[field] = new List<string>() { message };
                log.Log(new LogValue { logLevelOfMsg = LogLevel.WARN, logLevelOfLogger = uvm.logLevel, message = message, username = uvm.user.webUserID });
                return false;
            }
            return true;
        }

        /// <summary>
        /// The &amp;&amp; short-circuits: the type check runs only after the code check passes, and
        /// the lookup only after both pass. So at most one of these checks records an error per
        /// call.
        /// </summary>
        public bool LawCodeSuppliedAndExists<T>(UserViewModel uvm, string CodeType, string Code, JSResponse<T> jsResponse) {
            
            //check for valid law code 
            if (LawCodeSupplied(uvm, CodeType, Code, jsResponse) == true && LawCodeTypeSupplied(uvm, CodeType, jsResponse) == true) {
                //if found return true
                if (LawCodeExists(uvm, CodeType, Code, jsResponse) == true) {
                    return true;
                }
            }
            //otherwise return false
            return false;
        }

        public bool ValidateLawCodeSave<T>(UserViewModel uvm, LawCodeModel model, JSResponse<T> jsResponse) {
            bool isValid = true;
            // Both checks run on a fresh instance, so error-key changes made by earlier calls on
            // this instance don't apply. The second check runs even when the first fails.
            var validateLawCode = new ValidateLawCode();
            //required fields test
            if (!(validateLawCode.LawCodeSupplied<T>(uvm,model.codeType, model.code, jsResponse))) isValid = false;
            if (!(validateLawCode.LawCodeTypeSupplied<T>(uvm, model.codeType, jsResponse))) isValid = false;

            return isValid;
        }

    }
}
