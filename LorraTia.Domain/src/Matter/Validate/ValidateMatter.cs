/*
 * Validates matter input before it is saved. Each failing check sets success to false on the
 * caller's JSResponse, adds a message under a field key and logs it at error level for the current
 * web user. Small checks test that a case number or matter name is present, that a case number or
 * UID exists, or that a case number is not yet taken. The save validators run several of these
 * checks plus law code and court lookups, and combine the results. One check rewrites the model's
 * case number into a free value by appending a counter, so insert validation can change the model
 * it validates.
 */
using LorraTia.Common;
using LorraTia.Common.Models;
using LorraTia.Domain.Contact.Service;
using LorraTia.Domain.LawCode.Validate;
using LorraTia.Domain.LawCourt.Validate;
using LorraTia.Domain.Matter.Model;
using LorraTia.Domain.Matter.Service;
using LorraTia.Domain.User.Model;
using LorraTia.Domain.User.Service;
using LorraTia.Domain.User.Validate;
using System.Collections.Generic;

namespace LorraTia.Domain.Matter.Validate
{
    public class ValidateMatter : IValidateMatter
    {
        /// <summary>
        /// Looks up matters by case number and UID for the existence checks.
        /// </summary>
        private IManageMatters manageMatters = new ManageMatters();
        /// <summary>
        /// Settings source read for AutoIncrementValidator, which selects the case number suffix
        /// style.
        /// </summary>
        private AppSettingsStore store = AppSettingsStore.Instance;
        private Logger log = Logger.Instance;

        /// <summary>
        /// Default error key used by most checks; MatterSupplied and ValidatePrivateAccessOperator
        /// shadow it with their own local keys.
        /// </summary>
        private string field = "matterNum";
        /// <summary>
        /// Holds the most recent error text. Each failing check overwrites it before writing it to
        /// the response and the log, so an instance carries this value between calls.
        /// </summary>
        private string message = "";

        /// <summary>
        /// Blank input counts as valid here, leaving the presence check to CaseNumSupplied. The
        /// error is added only when the lookup returns null.
        /// </summary>
        public bool CaseNumExists<T>(UserViewModel uvm, string caseNum, JSResponse<T> jsResponse)
        {
            if (string.IsNullOrWhiteSpace(caseNum))
            {
                return true;
            }

            List<MatterModel> matterList = manageMatters.GetMattersByCaseNum(uvm, caseNum);
            if (matterList == null)
            {
                jsResponse.success = false;
                message = "Matter Validation Error. No Matter was found with the submitted Case Number. ";
                jsResponse.error.Add(field, new List<string> { message });

                log.Log(new LogValue
                {
                    logLevelOfMsg = LogLevel.ERROR,
                    logLevelOfLogger = uvm.logLevel,
                    message = message,
                    username = uvm.user.webUserID
                });

                return false;
            }

            return true;
        }
		
		/// <summary>
		/// As in CaseNumExists, a blank uid passes without a lookup; only a non-blank uid that
		/// returns no matter fails.
		/// </summary>
		public bool MatterExistsByUid<T>(UserViewModel uvm, string uid, JSResponse<T> jsResponse)
        {
            if (!string.IsNullOrWhiteSpace(uid))
            {
                MatterModel matterList = manageMatters.GetMatterByUID(uvm, uid);
                if (matterList == null)
                {
                    jsResponse.success = false;
                    message = "Matter Validation Error. No Matter was found with the submitted ID. ";
                    jsResponse.error.Add(field, new List<string> { message });

                    log.Log(new LogValue
                    {
                        logLevelOfMsg = LogLevel.ERROR,
                        logLevelOfLogger = uvm.logLevel,
                        message = message,
                        username = uvm.user.webUserID
                    });

                    return false;
                }
            }
            return true;
        }

        public bool CaseNumSupplied<T>(UserViewModel uvm, string caseNum, JSResponse<T> jsResponse)
        {           
            if (string.IsNullOrWhiteSpace(caseNum))
            {
                jsResponse.success = false;
                message = "Matter Validation Error. Case Number is required and was not supplied. ";
                jsResponse.error.Add(field, new List<string> { message });

                log.Log(new LogValue
                {
                    logLevelOfMsg = LogLevel.ERROR,
                    logLevelOfLogger = uvm.logLevel,
                    message = message,
                    username = uvm.user.webUserID
                });

                return false;
            }

            return true;
        }

        public bool MatterSupplied<T>(UserViewModel uvm, string matter, JSResponse<T> jsResponse)
        {
            string field = "matter";
            if (string.IsNullOrWhiteSpace(matter))
            {
                jsResponse.success = false;
                message = "Matter Validation Error. Matter Name is required and was not supplied. ";
                jsResponse.error.Add(field, new List<string> { message });
                
                log.Log(new LogValue
                {
                    logLevelOfMsg = LogLevel.ERROR,
                    logLevelOfLogger = uvm.logLevel,
                    message = message,
                    username = uvm.user.webUserID
                });

                return false;
            }
            return true;
        }

        /// <summary>
        /// Stops at the first failure: a blank case number yields only the missing-number error,
        /// and no lookup is made.
        /// </summary>
        public bool CaseNumSuppliedAndExists<T>(UserViewModel uvm, string caseNum, JSResponse<T> jsResponse) {
            if (this.CaseNumSupplied(uvm, caseNum, jsResponse))
            {
                if(this.CaseNumExists(uvm, caseNum, jsResponse))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Checks uniqueness with the restricted lookup, so a case number held by a matter the user
        /// cannot see is not reported here. The isUnique response is scratch and its errors are
        /// discarded. A non-null result means the number is taken.
        /// </summary>
        public bool CaseNumSuppliedAndIsUnique<T>(UserViewModel uvm, string matterNum, JSResponse<T> jsResponse)
        {
            IManageMatterClientPortalViewModel matterClientPortal = new ManageMatterClientPortalViewModel();
            if (string.IsNullOrWhiteSpace(matterNum))
            {
                jsResponse.success = false;
                message = "Matter Validation Error. Case Number is required and was not supplied. ";
                jsResponse.error.Add(field, new List<string> { message });

                log.Log(new LogValue
                {
                    logLevelOfMsg = LogLevel.ERROR,
                    logLevelOfLogger = uvm.logLevel,
                    message = message,
                    username = uvm.user.webUserID
                });

                return false;
            }

            var isUnique = new JSResponse<Dictionary<string,string>>();
            var result = matterClientPortal.GetMatterClientPortalViewModelByCasenum(uvm, matterNum, isUnique);
            if (result != null)
            {
                jsResponse.success = false;
                message = "Matter Validation Error. Case Number is already in use. ";
                jsResponse.error.Add(field, new List<string> { message });

                log.Log(new LogValue
                {
                    logLevelOfMsg = LogLevel.ERROR,
                    logLevelOfLogger = uvm.logLevel,
                    message = message,
                    username = uvm.user.webUserID
                });

                return false;
            }

            return true;
        }


        /// <summary>
        /// Truncates the case number to at most 15 characters and probes for a free number with the
        /// unrestricted lookup, so matters hidden from the user still count. The first free
        /// candidate is written back to model.caseNum. Example with the decimal style: if ABC and
        /// ABC.1 are taken, the probes are ABC, ABC.1 and ABC.2, and model.caseNum becomes ABC.2.
        /// The method returns false only for a blank number; otherwise it stays in the loop until a
        /// lookup returns null.
        /// </summary>
        public bool CaseNumSuppliedAndForcedToBeUnique<T>(UserViewModel uvm, MatterModel model, JSResponse<T> jsResponse)
        {
            const int CASE_NUM_LENGTH_IN_CHARACTERS = 15;
            // Working example: "ABC" gives a segment of 3, while a 20-character number gives a
            // segment of 15. A null caseNum is treated as blank and rejected by the check below.
            int segmentLength = (model.caseNum ?? "").Length < CASE_NUM_LENGTH_IN_CHARACTERS ? (model.caseNum ?? "").Length : CASE_NUM_LENGTH_IN_CHARACTERS;
            // Both copies start from the same truncated value. The decimal style always rebuilds
            // from originalCaseNum, while the ALAutoInc style builds each new candidate from the
            // previous one.
            string originalCaseNum = (model.caseNum ?? "").Substring(0, segmentLength); //first 15-chars
            string incrementingCaseNum = (model.caseNum ?? "").Substring(0, segmentLength);// first 15-chars

            IManageMatterClientPortalViewModel matterClientPortal = new ManageMatterClientPortalViewModel();
            if (string.IsNullOrWhiteSpace(originalCaseNum))
            {
                jsResponse.success = false;
                message = "Matter Validation Error. Case Number is required and was not supplied. ";
                jsResponse.error.Add(field, new List<string> { message });

                log.Log(new LogValue
                {
                    logLevelOfMsg = LogLevel.ERROR,
                    logLevelOfLogger = uvm.logLevel,
                    message = message,
                    username = uvm.user.webUserID
                });

                return false;
            }

            // incrementor starts at 1 and rises on each pass, giving the suffixes .1, .2 and so
            // on. result is seeded non-null so the loop body runs at least once.
            var incrementor = 1;
            var result = new Dictionary<string, string>();
            while (result != null)
            {
                var isUnique = new JSResponse<Dictionary<string, string>>();
                //Query and ignore any restrictions placed on the user. for Unique check
                result = matterClientPortal.GetMatterClientPortalViewModelByCasenum_NoRestrictions(uvm, incrementingCaseNum, isUnique);
                if (result == null)
                {
                    model.caseNum = incrementingCaseNum;
                        break;
                }
                //We exceed 15 character 
                if (segmentLength + incrementor.ToString().Length >= CASE_NUM_LENGTH_IN_CHARACTERS)
                {
                    // Once the kept prefix plus the suffix digits would reach 15, the prefix is
                    // shortened so the candidate still fits. With a 15-character number and
                    // incrementor 1, the decimal style keeps 13 characters, giving 13 + '.' + '1'
                    // = 15; at incrementor 10 it keeps 12. The ALAutoInc style reserves no place
                    // for a point. segmentLength never grows back.
                    if (store.GetSetting("AutoIncrementValidator") == "ALAutoInc")
                        segmentLength = CASE_NUM_LENGTH_IN_CHARACTERS - incrementor.ToString().Length; //make sure the autoincrement can occupy that 15th slot
                    else
                        segmentLength = CASE_NUM_LENGTH_IN_CHARACTERS - incrementor.ToString().Length - 1 ; //make room for decimal point
                }
                // The suffix style comes from the "AutoIncrementValidator" setting. Any value other
                // than "ALAutoInc" uses the decimal suffix.
                if (store.GetSetting("AutoIncrementValidator") == "ALAutoInc")
                    incrementingCaseNum = ZalsaLixConvertedFunctions.AutoIncrementingIdentifierEx(incrementingCaseNum.Substring(0, segmentLength));
                else
                    incrementingCaseNum = originalCaseNum.Substring(0,segmentLength).Trim() + "." + incrementor;
                // Raised after the candidate is built, so the next pass tests the candidate just
                // built and the following candidate uses the next number.
                incrementor++;
            }
            return true;
        }
        /// <summary>
        /// Runs every check without short-circuiting, so all failures accumulate in jsResponse. The
        /// case number check can replace model.caseNum with a free value. Attorney is checked
        /// against law code type WHO and case code against CASECODE.
        /// </summary>
        public bool ValidateMatterSave_Insert<T>(UserViewModel uvm, MatterModel model, JSResponse<T> jsResponse)
        {
            IValidateLawCode validateLawCode = new ValidateLawCode();
            IValidateLawCourt validateLawCourt = new ValidateLawCourt();
            bool result = true;

            if (!validateLawCode.LawCodeExists(uvm, "WHO", model.attorney, jsResponse, lawCodeDesc: "Attorney"))
                result = false;
            if (!validateLawCode.LawCodeExists(uvm, "CASECODE", model.caseCode, jsResponse, lawCodeDesc: "Case Code")) result = false;
            if (!this.CaseNumSuppliedAndForcedToBeUnique(uvm, model, jsResponse))
                result = false;

            if (!this.MatterSupplied(uvm, model.matter, jsResponse))
                result = false;

            if (!this.ValidatePrivateAccessOperator(uvm, model.access, model.privateAccess, jsResponse)) result = false; 
            if (!validateLawCourt.LawCourtExists(uvm, model.court, jsResponse)) result = false;
            return result;            
        }
        
        /// <summary>
        /// Unlike insert, the case number only has to be present, not unique, and the court is not
        /// checked.
        /// </summary>
        public bool ValidateMatterSave_Update<T>(UserViewModel uvm, MatterModel model, JSResponse<T> jsResponse)
        {
            IValidateLawCode validateLawCode = new ValidateLawCode();
            bool result = true;

            if (!validateLawCode.LawCodeExists(uvm, "WHO", model.attorney, jsResponse, lawCodeDesc: "Attorney")) result = false;
            if (!validateLawCode.LawCodeExists(uvm, "CASECODE", model.caseCode, jsResponse, lawCodeDesc: "Case Code")) result = false;
            if (!this.CaseNumSupplied(uvm, model.caseNum, jsResponse)) result = false;
            if (!this.MatterSupplied(uvm, model.matter, jsResponse)) result = false;
            if (!this.ValidatePrivateAccessOperator(uvm, model.access, model.privateAccess, jsResponse)) result = false;            

            return result;
        }

        /// <summary>
        /// Only the fields sent on the patch are checked: a null field is skipped, while an empty
        /// caseNum or matter still reaches its presence check and fails. The private access
        /// operator is checked only when privateAccess itself is sent.
        /// </summary>
        public bool ValidateMatterSave_PatchUpdate<T>(UserViewModel uvm, MatterModel model, JSResponse<T> jsResponse)
        {
            IValidateLawCode validateLawCode = new ValidateLawCode();
            bool result = true;
            if (model.attorney != null) if (!validateLawCode.LawCodeExists(uvm, "WHO", model.attorney, jsResponse, lawCodeDesc: "Attorney")) result = false;
            if (model.caseCode != null) if (!validateLawCode.LawCodeExists(uvm, "CASECODE", model.caseCode, jsResponse, lawCodeDesc: "Case Code")) result = false;
            if (model.caseNum != null) if (!this.CaseNumSupplied(uvm, model.caseNum, jsResponse)) result = false;
            if (model.matter != null) if (!this.MatterSupplied(uvm, model.matter, jsResponse)) result = false;
            if (model.privateAccess != null) if (!this.ValidatePrivateAccessOperator(uvm, model.access, model.privateAccess, jsResponse)) result = false;           

            return result;
        }

        /// <summary>
        /// UserExists is given a separate scratch response, so its own errors never reach the
        /// caller. Only this method's messages are written, under the privateAccessOperator key.
        /// </summary>
        public bool ValidatePrivateAccessOperator<T>(UserViewModel uvm, string privateAccessOperator, bool? privateAccess, JSResponse<T> jsResponse)
        {
            string field = "privateAccessOperator";
            var result = new JSResponse<T>();

            // When privateAccess is true and the operator is blank, the error is raised only if
            // UserExists returns false for that blank value.
            if (privateAccess == true && string.IsNullOrWhiteSpace(privateAccessOperator))
            {
                IValidateUser validateUser = new ValidateUser();

                if(!validateUser.UserExists(uvm, privateAccessOperator, result))
                {
                    jsResponse.success = false;
                    message = "Law Note Validation Error. The Access field cannot be blank when Private Access is set to true. ";
                    jsResponse.error[field] = new List<string> { message };

                    log.Log(new LogValue
                    {
                        logLevelOfMsg = LogLevel.ERROR,
                        logLevelOfLogger = uvm.logLevel,
                        message = message,
                        username = uvm.user.webUserID
                    });

                    return false; // if private access is set to true, then privateAccessOperator cannot be blank
                }
            }
            
            // Any non-blank operator must name an existing user, whether or not private access is
            // on.
            if (!string.IsNullOrWhiteSpace(privateAccessOperator))
            {
                IValidateUser validateUser = new ValidateUser();
                if (!validateUser.UserExists(uvm, privateAccessOperator, result)) {
                    jsResponse.success = false;
                    message = "Law Note Validation Error. Operator listed as having Private Access does not exist. ";
                    jsResponse.error[field] = new List<string> { message };
                    
                    log.Log(new LogValue
                    {
                        logLevelOfMsg = LogLevel.ERROR,
                        logLevelOfLogger = uvm.logLevel,
                        message = message,
                        username = uvm.user.webUserID
                    });
                    
                    return false;                   
                }
            }

            return true;
        }
    }
}
