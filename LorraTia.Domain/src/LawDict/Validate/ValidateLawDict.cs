/*
 * Validates field names and submitted custom-field values against law dictionary metadata for a
 * table. Every failed check marks the caller's JSResponse as unsuccessful, adds a message to its
 * error map and logs the message at ERROR level. Checks keep running after a failure, so one call
 * can report several problems. The single-field checks file their errors under "lawDictId"; the
 * user-defined field checks file theirs under "userDefinedFieldCheck".
 * LawDictUserDefinedFieldsAreValid4 does the fullest pass: it reads the dynamic model into
 * name/value pairs, checks each value's type and length, then hands any validation rule to
 * IsValidated.
 */
using LorraTia.Common;
using LorraTia.Common.Models;
using LorraTia.Domain.Contact.Validate;
using LorraTia.Domain.CustomTable.Service;
using LorraTia.Domain.LawCode.Validate;
using LorraTia.Domain.LawDict.Model;
using LorraTia.Domain.LawDict.Service;
using LorraTia.Domain.Matter.Validate;
using LorraTia.Domain.User.Model;
using LorraTia.Domain.Zip.Validate;

using System;
using System.Collections.Generic;
using System.Linq;

namespace LorraTia.Domain.LawDict.Validate
{
    public class ValidateLawDict : IValidateLawDict
    {
        /// <summary>
        /// Every dictionary lookup goes through this manager, and each ValidateLawDict instance
        /// creates its own.
        /// </summary>
        private IManageLawDicts manageLawDicts = new ManageLawDicts();
        private Logger log = Logger.Instance;

        /// <summary>
        /// The error key used by LawDictExists and LawDictSupplied. The user-defined field checks
        /// use "userDefinedFieldCheck" instead.
        /// </summary>
        private string field = "lawDictId";
        /// <summary>
        /// Holds the text of the most recent failure. Each failing branch overwrites it before
        /// adding it to the response and the log, so it carries no meaning between calls.
        /// </summary>
        private string message = "";

        /// <summary>
        /// Takes a table name and a field name and determine whether that field exists in the law dictionary.
        /// </summary>
        /// <param name="uvm"></param>
        /// <param name="tableName"></param>
        /// <param name="fieldName"></param>
        /// <param name="jsResponse"></param>
        /// <returns></returns>
        public bool LawDictExists<T>(UserViewModel uvm, string tableName, string fieldName, JSResponse<T> jsResponse)
        {
            // Looks up the single entry for this table and field. A null result is the only sign
            // of a miss that is checked.
            LawDictModel dict = manageLawDicts.GetLawDictByTableAndField(uvm, tableName, fieldName);
            if (dict == null)
            {
                // On a miss, the message goes both into the response under "lawDictId" and into
                // the log. The log entry carries the user's own log level next to the message's
                // ERROR level.
                jsResponse.success = false;
                message = "Law Dictionary Validation Error. No field was found with the submitted ID. ";
                jsResponse.error.Add(field, new List<string> { message });
                log.Log(new LogValue { logLevelOfMsg = LogLevel.ERROR, logLevelOfLogger = uvm.logLevel, message = message, username = uvm.user.webUserID });
                return false;
            }
            return true;
        }
        /// <summary>
        /// Takes a fieldName and determines whether it's blank or not.
        /// </summary>
        /// <param name="uvm"></param>
        /// <param name="fieldName"></param>
        /// <param name="jsResponse"></param>
        /// <returns></returns>
        public bool LawDictSupplied<T>(UserViewModel uvm, string fieldName, JSResponse<T> jsResponse)
        {
            // A null, empty or whitespace-only name all fail, for example "   ".
            if (String.IsNullOrWhiteSpace(fieldName))
            {
                jsResponse.success = false;
                message = "Law Dictionary Validation Error. Field Id is required and was not supplied. ";
                jsResponse.error.Add(field, new List<string> { message });
                log.Log(new LogValue { logLevelOfMsg = LogLevel.ERROR, logLevelOfLogger = uvm.logLevel, message = message, username = uvm.user.webUserID });
                return false;
            }
            return true;
        }
        /// <summary>
        /// Takes the tableName and fieldName.  First checks to see whether the fieldName is supplied.  If so, sees whether it exists in the law dictionary.
        /// </summary>
        /// <param name="uvm"></param>
        /// <param name="tableName"></param>
        /// <param name="fieldName"></param>
        /// <param name="jsResponse"></param>
        /// <returns></returns>
        public bool LawDictSuppliedAndExists<T>(UserViewModel uvm, string tableName, string fieldName, JSResponse<T> jsResponse)
        {
            // The existence lookup runs only after the name is known to be supplied, so a blank
            // name yields one error and no dictionary call. Either check has already written its
            // own error, so this method only has to return false.
            if (LawDictSupplied(uvm, fieldName, jsResponse))
            {
                if (LawDictExists(uvm, tableName, fieldName, jsResponse))
                {
                    return true;
                }
            }
            return false;
        }

        public bool LawDictUserDefinedFieldsAreValid<T>(UserViewModel uvm, string tableName, List<string> fieldNames, JSResponse<T> jsResponse)
        {
            // Starts true and is only ever set to false, so one missing field fails the whole
            // call. The loop still continues, so every missing field gets its own message.
            bool blnSuccess = true;
            // Fetches all user-defined fields of the table in one call, then matches each
            // submitted name in memory.
            List<LawDictModel> dict = manageLawDicts.GetLawDictByTableAndFieldListforUserDefinedFields(uvm, tableName);
            string lawDictFieldName;
            foreach (string fld in fieldNames)
            {
                // Both sides are upper-cased, so "u_code" matches "U_CODE". The dictionary's own
                // spelling is selected, and a match whose stored name is blank counts as not
                // found, just like no match.
                lawDictFieldName = dict.Where(x => x.fieldName.ToUpper() == fld.ToUpper()).Select(x => x.fieldName).FirstOrDefault();
                if (String.IsNullOrWhiteSpace(lawDictFieldName))
                {
                    blnSuccess = false;
                    jsResponse.success = false;
                    message = $"Law Dictionary Validation Error. The custom field {fld} was not found. ";
                    // Creates the list on the first failure, so later failures append to the same
                    // key instead of adding the key again.
                    if (!jsResponse.error.ContainsKey("userDefinedFieldCheck"))
                        jsResponse.error.Add("userDefinedFieldCheck", new List<string>());
                    jsResponse.error["userDefinedFieldCheck"].Add(message);
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.ERROR, logLevelOfLogger = uvm.logLevel, message = message, username = uvm.user.webUserID });
                }
            }
            return blnSuccess;
        }

        /// <summary>
        /// Unlike the bulk variant, this queries once for each submitted name. A null or empty list
        /// means that name was not found, so the number of lookups grows with the length of
        /// fieldNames.
        /// </summary>
        public bool LawDictUserDefinedFieldsAreValid2<T>(UserViewModel uvm, string tableName, List<string> fieldNames, JSResponse<T> jsResponse)
        {
            bool blnSuccess = true;
            foreach (string fld in fieldNames)
            {
                List<LawDictModel> dict = manageLawDicts.GetLawDictByTableAndFieldListforUserDefinedFields(uvm, tableName, fld);
                if (dict == null || dict.Count < 1)
                {
                    blnSuccess = false;
                    jsResponse.success = false;
                    message = $"Law Dictionary Validation Error. The custom field {fld} was not found. ";
                    if (!jsResponse.error.ContainsKey("userDefinedFieldCheck"))
                        jsResponse.error.Add("userDefinedFieldCheck", new List<string>());
                    jsResponse.error["userDefinedFieldCheck"].Add(message);
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.ERROR, logLevelOfLogger = uvm.logLevel, message = message, username = uvm.user.webUserID });
                }
            }

            return blnSuccess;
        }

        /// <summary>
        /// Validate user-submitted (dynamic) fields, e.g. custom fields.
        /// Check the metadata for matching field values.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="uvm"></param>
        /// <param name="tableName"></param>
        /// <param name="updateModel"></param>
        /// <param name="jsResponse"></param>
        /// <returns></returns>
        public bool LawDictUserDefinedFieldsAreValid4<T>(UserViewModel uvm, string tableName, dynamic updateModel, JSResponse<T> jsResponse)
        {
            // fieldNames keeps the submission order. modelValues maps each name to its value as
            // text, and a null value stays null through the ?. operator.
            List<string> fieldNames = new List<string>();
            Dictionary<string, string> modelValues = new Dictionary<string, string>();

            // updateModel must enumerate to items that have Key and Value. A repeated key makes
            // modelValues.Add throw, because Dictionary.Add rejects duplicates.
            foreach (var star in updateModel)
            {
                fieldNames.Add(star.Key);
                modelValues.Add(star.Key, star.Value?.ToString());
            }

            bool blnSuccess = true;
            // Makes one lookup for all names. The result maps each name to its metadata rows, each
            // row being a column-to-value map. The indexing below expects every submitted name to
            // be a key of this result.
            Dictionary<string, List<Dictionary<string, string>>> dict = manageLawDicts.GetLawDictByTableAndFieldListforUserDefinedFields(uvm, tableName, fieldNames);

            foreach (string fld in fieldNames)
            {
                // An empty row list means the field is unknown, so no type or rule checks run for
                // it.
                if (dict[fld].Count <1)
                {
                    blnSuccess = false;
                    jsResponse.success = false;
                    message = $"Law Dictionary Validation Error. The custom field {fld} was not found. ";
                    if (!jsResponse.error.ContainsKey("userDefinedFieldCheck"))
                        jsResponse.error.Add("userDefinedFieldCheck", new List<string>());
                    jsResponse.error["userDefinedFieldCheck"].Add(message);
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.ERROR, logLevelOfLogger = uvm.logLevel, message = message, username = uvm.user.webUserID });
                }
                else
                {
                    // Only the first row is read. Its column keys are lower-case, which is why the
                    // names are lowered, for example "field_type". These give the type code,
                    // maximum length, validation rule, list box and reader.
                    string lawFt = dict[fld][0]["FIELD_TYPE".ToLower()];
                    string lawFl = dict[fld][0]["FIELD_LEN".ToLower()];
                    string lawFv = dict[fld][0]["VALID".ToLower()];
                    string lawLb = dict[fld][0]["LISTBOX".ToLower()];
                    string lawRd = dict[fld][0]["READER".ToLower()];
                    string fldValue = modelValues[fld];


                    // Type checks run only when a type code is present. A code not listed below
                    // skips the switch but still gets the length check.
                    if (!String.IsNullOrWhiteSpace(lawFt))
                    {
                        switch(lawFt)
                        {
                            case "C":
                                // Any text is accepted for C. A null becomes "", so the later
                                // checks see an empty string.
                                if (fldValue == null) { fldValue = ""; }
                                break;


                            case "D":
                                DateTime tempDt;
                                // A null or blank date is allowed. Only non-blank text that
                                // DateTime.TryParse rejects fails, for example "abc".
                                if (fldValue != null && fldValue.Trim() != "" && !DateTime.TryParse(fldValue, out tempDt))
                                {
                                    blnSuccess = false;
                                    jsResponse.success = false;
                                    message = $"Law Dictionary Validation Error. The value for custom field {fld} was the wrong data type.  Field must be Date/Time, but received {fldValue}.  ";
                                    if (!jsResponse.error.ContainsKey("userDefinedFieldCheck"))
                                        jsResponse.error.Add("userDefinedFieldCheck", new List<string>());
                                    jsResponse.error["userDefinedFieldCheck"].Add(message);
                                    log.Log(new LogValue { logLevelOfMsg = LogLevel.ERROR, logLevelOfLogger = uvm.logLevel, message = message, username = uvm.user.webUserID });
                                }
                                break;


                            case "I":
                            case "A":
                            case "+":
                                long tempInt;
                                // I, A and + share one whole-number check through long. Unlike
                                // dates, a null or empty value fails here, and so does "1.5".
                                if (!long.TryParse(fldValue, out tempInt))
                                {
                                    blnSuccess = false;
                                    jsResponse.success = false;
                                    message = $"Law Dictionary Validation Error. The value for custom field {fld} was the wrong data type.  Field must be integer, but received {fldValue}.  ";
                                    if (!jsResponse.error.ContainsKey("userDefinedFieldCheck"))
                                        jsResponse.error.Add("userDefinedFieldCheck", new List<string>());
                                    jsResponse.error["userDefinedFieldCheck"].Add(message);
                                    log.Log(new LogValue { logLevelOfMsg = LogLevel.ERROR, logLevelOfLogger = uvm.logLevel, message = message, username = uvm.user.webUserID });
                                }
                                break;


                            case "N":
                                decimal tempDec;
                                // Accepts decimal text such as "12.50". A null or empty value
                                // fails.
                                if (!decimal.TryParse(fldValue, out tempDec))
                                {
                                    blnSuccess = false;
                                    jsResponse.success = false;
                                    message = $"Law Dictionary Validation Error. The value for custom field {fld} was the wrong data type.  Field must be numeric, but received {fldValue}.  ";
                                    if (!jsResponse.error.ContainsKey("userDefinedFieldCheck"))
                                        jsResponse.error.Add("userDefinedFieldCheck", new List<string>());
                                    jsResponse.error["userDefinedFieldCheck"].Add(message);
                                    log.Log(new LogValue { logLevelOfMsg = LogLevel.ERROR, logLevelOfLogger = uvm.logLevel, message = message, username = uvm.user.webUserID });
                                }
                                break;


                            case "L":
                                Boolean tempBool;
                                // Boolean.TryParse accepts "true" or "false" in any letter case,
                                // so "1" or "Y" fail.
                                if (!Boolean.TryParse(fldValue, out tempBool))
                                {
                                    blnSuccess = false;
                                    jsResponse.success = false;
                                    message = $"Law Dictionary Validation Error. The value for custom field {fld} was the wrong data type.  Field accepts boolean, but received {fldValue}. ";
                                    if (!jsResponse.error.ContainsKey("userDefinedFieldCheck"))
                                        jsResponse.error.Add("userDefinedFieldCheck", new List<string>());
                                    jsResponse.error["userDefinedFieldCheck"].Add(message);
                                    log.Log(new LogValue { logLevelOfMsg = LogLevel.ERROR, logLevelOfLogger = uvm.logLevel, message = message, username = uvm.user.webUserID });
                                }
                                break;
                        }
                        // Length check
                        if (!String.IsNullOrWhiteSpace(lawFl))
                        {
                            // The parse result is not checked. If FIELD_LEN is not a whole number,
                            // lawInt stays 0, and any value with non-space text then counts as too
                            // long.
                            Int32.TryParse(lawFl, out int lawInt);

                            // Only the remaining types are length-checked: C, I, N and any
                            // unlisted code.
                            if (lawFt != "L"                 // no length check for logicals
                            && lawFt != "D"                  // no length check for dates
                            && lawFt != "A"                  // no length check for auto increments
                            && lawFt != "+"                  // no length check for auto updates
                            && lawFt != "M")                 // no length check for memos
                            {
                                // Trailing spaces are ignored. With FIELD_LEN 2, "AB  " trims to
                                // length 2 and passes, while "ABC" has length 3 and fails. A null
                                // value skips the check.
                                if (fldValue != null && fldValue.TrimEnd().Length > lawInt)
                                {
                                    blnSuccess = false;
                                    jsResponse.success = false;
                                    message = $"Law Dictionary Validation Error. The value for custom field {fld} was too long.  Field accepts {lawInt}, but received {fldValue.TrimEnd().Length}.  ";
                                    if (!jsResponse.error.ContainsKey("userDefinedFieldCheck"))
                                        jsResponse.error.Add("userDefinedFieldCheck", new List<string>());
                                    jsResponse.error["userDefinedFieldCheck"].Add(message);
                                    log.Log(new LogValue { logLevelOfMsg = LogLevel.ERROR, logLevelOfLogger = uvm.logLevel, message = message, username = uvm.user.webUserID });
                                }
                            }
                        }
                    }
                    // The rule checks run even if the type or length check already failed, so one
                    // field can produce several messages. IsValidated writes its own errors; only
                    // its result is folded in here.
                    if (!String.IsNullOrWhiteSpace(lawFv))
                    {
                        if (!IsValidated(uvm, fld, lawFv, lawLb, lawRd, fldValue, modelValues, jsResponse))
                        {
                            blnSuccess = false;
                        }

                    }
                }
            }
            return blnSuccess;
        }

        /// <summary>
        /// Tests the VALID rule for the keywords LISTBOX, ISCODE, ISZIP, ISCASENUM and ISID, and
        /// the READER rule for LISTSEEKER. Each test is independent, so a rule containing several
        /// keywords runs all the matching checks. Every branch calls string methods on fVaIid,
        /// fReader and fValue, so they are used as non-null strings.
        /// </summary>
        public bool IsValidated<T>(UserViewModel uvm, string fld, string fValid, string fListBox, string fReader, string fValue, Dictionary<string, string> modelValues, JSResponse<T> jsResponse)
        {
            bool blnSuccess = true;
            IManageCustomTableClientPortalViewModel cm = new ManageCustomTableClientPortalViewModel();

            // listbox could be listbox('code1','code2','code3') or listbox('code1(lookup description 1 text)', 'code2(lookup description 2 text)', 'code3(lookup description3 text')
            if (fValid.ToUpper().Contains("LISTBOX"))
            {
                // The ListBox wrapper, quotes and ".T."/".F." flags are removed and the rest split
                // at the commas into the listed codes, each without its lookup description. For
                // example, "ListBox('A(Alpha)','B')" gives A and B, and the value must be one of them.
                string[] finalCodes = fValid.ReplaceCaseInsensitive("ListBox", "").Replace("'", "").Replace(".T.", "").Replace(".F.", "").Replace(".t.", "").Replace(".f.", "").Replace("\"","").Trim().TrimStart('(').Split(',').Select(c => c.Split('(')[0].TrimEnd(')').Trim()).Where(c => c != "").ToArray();
                // The match ignores case and the spaces around the value, so " b " matches code B.
                // The error message lists every allowed code.
                if (!finalCodes.Any(c => c.ToUpper() == fValue.Trim().ToUpper()))
                {
                    blnSuccess = false;
                    jsResponse.success = false;
                    message = $"Law Dictionary Validation Error. The value for custom field {fld} is not a valid law code.  Field accepts any of {string.Join(", ", finalCodes)}, but received {fValue.Trim()}.  ";
                    if (!jsResponse.error.ContainsKey("userDefinedFieldCheck"))
                        jsResponse.error.Add("userDefinedFieldCheck", new List<string>());
                    jsResponse.error["userDefinedFieldCheck"].Add(message);
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.ERROR, logLevelOfLogger = uvm.logLevel, message = message, username = uvm.user.webUserID });
                }
            }

            // IsCode corresponds to LawCodes tableLayer
            if (fValid.ToUpper().Contains("ISCODE"))
            {
                // The code type comes from stripping the rule. After removing the keyword, quotes,
                // commas, parentheses and flags, "IsCode('23')" leaves "23", which is passed to
                // LawCodeExists.
                IValidateLawCode validateLawCode = new ValidateLawCode();

                // isCode('23')
                string finalCodes = fValid.ReplaceCaseInsensitive("IsCode", "").Replace("'", "").Replace(",", "").Replace("(", "").Replace(")", "").Replace(".T.", "").Replace(".F.", "").Replace(".t.", "").Replace(".f.", "").Replace("\"", "");

                // The value may hold more than one code, separated by commas
                string[] codes = fValue.Split(',');

                // Each comma-separated part of the value is checked on its own, so "X,Y" checks X
                // and then Y, and each failing part adds its own message.
                foreach (string singleCode in codes)
                {
                    // The part is passed exactly as split. Only the message trims it.
                    if (!validateLawCode.LawCodeExists(uvm, finalCodes.Trim(), singleCode, jsResponse, ""))
                    {
                        blnSuccess = false;
                        jsResponse.success = false;
                        message = $"Law Dictionary Validation Error. The value for custom field {fld} is not a valid law code.  Field accepts any valid {finalCodes.Trim()}, but received {singleCode.Trim()}.  ";
                        if (!jsResponse.error.ContainsKey("userDefinedFieldCheck"))
                            jsResponse.error.Add("userDefinedFieldCheck", new List<string>());
                        jsResponse.error["userDefinedFieldCheck"].Add(message);
                        log.Log(new LogValue { logLevelOfMsg = LogLevel.ERROR, logLevelOfLogger = uvm.logLevel, message = message, username = uvm.user.webUserID });
                    }
                }
            }

            // This check reads the READER column rather than VALID. The whole value is checked as
            // a single code, with no comma split.
            if (fReader.ToUpper().Contains("LISTSEEKER"))
            {
                // Used here for practice groups, has to be enhanced if used for other examples too, for instance attorney
                IValidateLawCode validateLawCode = new ValidateLawCode();
                // Stripped the same way as IsCode, so "ListSeeker('X')" leaves "X" as the code
                // type.
                string finalCodes = fReader.ReplaceCaseInsensitive("ListSeeker", "").Replace("'", "").Replace(",", "").Replace("(", "").Replace(")", "").Replace(".T.", "").Replace(".F.", "").Replace(".t.", "").Replace(".f.", "").Replace("\"", "");

                if (!validateLawCode.LawCodeExists(uvm, finalCodes.Trim(), fValue, jsResponse, ""))
                {
                    blnSuccess = false;
                    jsResponse.success = false;
                    message = $"Law Dictionary Validation Error. The value for custom field {fld} is not a valid law code.  Field accepts any valid {finalCodes.Trim()}, but received {fValue.Trim()}.  ";
                    if (!jsResponse.error.ContainsKey("userDefinedFieldCheck"))
                        jsResponse.error.Add("userDefinedFieldCheck", new List<string>());
                    jsResponse.error["userDefinedFieldCheck"].Add(message);
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.ERROR, logLevelOfLogger = uvm.logLevel, message = message, username = uvm.user.webUserID });
                }
            }

            // Unlike the code rules, commas are kept here so the rule's arguments can still be
            // split.
            if (fValid.ToUpper().Contains("ISZIP"))
            {
                IValidateZip validateZip = new ValidateZip();

                // IsZip('CityState',LAWDICTCONTACT.U_CITYSTAT,LAWDICTCONTACT.U_STATEABBR)
                string zipString = "Zip Code";
                // With the rule shown above, stripping leaves
                // "CityState,LAWDICTCONTACT.U_CITYSTAT,LAWDICTCONTACT.U_STATEABBR". The rule must
                // have at least three arguments for the indexing below.
                string zipCode = fValid.ReplaceCaseInsensitive("IsZip", "").Replace("'", "").Replace("(", "").Replace(")", "").Replace(".T.", "").Replace(".F.", "").Replace(".t.", "").Replace(".f.", "").Replace("\"", "");
                string[] finalfValid = zipCode.Split(',');
                // Arguments 1 and 2 name the fields that hold the city/state and the state
                // abbreviation. The part after the last dot is kept and upper-cased, giving
                // U_CITYSTAT and U_STATEABBR.
                string cityState = finalfValid[1].Trim().Split('.').Last().ToUpper();
                string stateAbbr = finalfValid[2].Trim().Split('.').Last().ToUpper();
                // The named city/state and state fields must be in the same submission. The table
                // prefix is dropped and the lookup ignores case against the submitted keys. If they
                // are absent the lookup throws, and if their values are null Trim throws.
                string cityStateValue = modelValues.First(x => String.Equals(x.Key, cityState, StringComparison.OrdinalIgnoreCase)).Value.Trim();
                string stateAbbrValue = modelValues.First(x => String.Equals(x.Key, stateAbbr, StringComparison.OrdinalIgnoreCase)).Value.Trim();

                // fValue is the zip code being checked. zipString is only a label, used in the
                // call and in the message.
                if (!validateZip.ZipMatchesCityState(uvm, zipString, fValue, cityStateValue, stateAbbrValue, jsResponse))
                {
                    blnSuccess = false;
                    jsResponse.success = false;
                    message = $"Law Dictionary Validation Error. The value for custom field {fld} is not a valid law code.  Field accepts any valid {zipString.Trim()}, but received {fValue.Trim()}.  ";
                    if (!jsResponse.error.ContainsKey("userDefinedFieldCheck"))
                        jsResponse.error.Add("userDefinedFieldCheck", new List<string>());
                    jsResponse.error["userDefinedFieldCheck"].Add(message);
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.ERROR, logLevelOfLogger = uvm.logLevel, message = message, username = uvm.user.webUserID });
                }
            }


            // Coded in for future expansion, to check for valid case numbers.  The scope of work was not expanded to cover the case number type.
            if (fValid.ToUpper().Contains("ISCASENUM"))
            {
                // The whole value is passed to the case number check as one number.
                IValidateMatter validateMatter = new ValidateMatter();
                if (!validateMatter.CaseNumExists(uvm, fValue, jsResponse))
                {
                    blnSuccess = false;
                    jsResponse.success = false;
                    message = $"Law Dictionary Validation Error. The value for custom field {fld} is not a valid case number {fValue.Trim()}.  ";
                    if (!jsResponse.error.ContainsKey("userDefinedFieldCheck"))
                        jsResponse.error.Add("userDefinedFieldCheck", new List<string>());
                    jsResponse.error["userDefinedFieldCheck"].Add(message);
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.ERROR, logLevelOfLogger = uvm.logLevel, message = message, username = uvm.user.webUserID });
                }
            }

            // The whole value is checked as one contact identifier.
            if (fValid.ToUpper().Contains("ISID"))
            {
                IValidateContact validateContact = new ValidateContact();

                if (!validateContact.ContactExists(uvm, fValue, jsResponse))
                {
                    blnSuccess = false;
                    jsResponse.success = false;
                    message = $"Law Dictionary Validation Error. The value for custom field {fld} is not a valid contact number {fValue.Trim()}.  ";
                    if (!jsResponse.error.ContainsKey("userDefinedFieldCheck"))
                        jsResponse.error.Add("userDefinedFieldCheck", new List<string>());
                    jsResponse.error["userDefinedFieldCheck"].Add(message);
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.ERROR, logLevelOfLogger = uvm.logLevel, message = message, username = uvm.user.webUserID });
                }
            }

            // Returns true only if every check that ran passed. If no keyword is present, nothing
            // runs and the result is true.
            return blnSuccess;
        }

        /// <summary>
        /// Makes one keyed lookup like LawDictUserDefinedFieldsAreValid4, but only checks that each
        /// name exists, with no type or value checks. Each submitted name must be a key of dict2.
        /// </summary>
        public bool LawDictUserDefinedFieldsAreValid3<T>(UserViewModel uvm, string tableName, List<string> fieldNames, JSResponse<T> jsResponse)
        {
            bool blnSuccess = true;
            Dictionary<string, List<Dictionary<string, string>>> dict2 = manageLawDicts.GetLawDictByTableAndFieldListforUserDefinedFields(uvm, tableName, fieldNames);

            foreach (string fld in fieldNames)
            {
                // An empty row list means the name was not found. The failure is recorded and the
                // loop moves on to the next name.
                if (dict2[fld].Count < 1)
                {
                    blnSuccess = false;
                    jsResponse.success = false;
                    message = $"Law Dictionary Validation Error. The custom field {fld} was not found. ";
                    if (!jsResponse.error.ContainsKey("userDefinedFieldCheck"))
                        jsResponse.error.Add("userDefinedFieldCheck", new List<string>());
                    jsResponse.error["userDefinedFieldCheck"].Add(message);
                    log.Log(new LogValue { logLevelOfMsg = LogLevel.ERROR, logLevelOfLogger = uvm.logLevel, message = message, username = uvm.user.webUserID });
                }
            }
            return blnSuccess;
        }
    }
}
