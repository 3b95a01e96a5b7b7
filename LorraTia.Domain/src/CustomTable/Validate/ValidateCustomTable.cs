/*
 * Checks custom table saves before an insert or an update. Both save methods copy the dynamic
 * model into a string dictionary with upper-cased keys. Only for table names starting with an
 * underscore do they require that a contact or a matter be identified. The update path falls back
 * to the stored row when the form lacks a value; the insert path uses only the form. The shared
 * check writes an error into the caller's response, logs it and returns false when both
 * identifiers are blank.
 */
using System;
using System.Collections.Generic;
using System.Web;
using LorraTia.Common;
using LorraTia.Common.Models;
using LorraTia.Domain.LawNote.Service;
using LorraTia.Domain.User.Model;

namespace LorraTia.Domain.CustomTable.Validate
{
    public class ValidateCustomTable : IValidateCustomTable
    {
        private IManageLawNotes manageLawNotes = new ManageLawNotes();
        private Logger log = Logger.Instance;
        private string field = "customTable";
        /// <summary>
        /// Overwritten by each failing check, so it only holds the latest error text.
        /// </summary>
        private string message = "";
        public bool ValidateCustomTableSaveUpdate<T>(UserViewModel uvm, dynamic model, Dictionary<string, string> oldModel, string tableName, JSResponse<T> jsResponse)
        {
            bool isValidated = true;
            Dictionary<string, string> properties = new Dictionary<string, string>();

            // Keys are upper-cased so "id" and "ID" both match below. Of two keys differing only
            // in case, such as the body's PK and the pk set from the route, the later one is kept.
            foreach (var prop in model)
                properties[prop.Key.ToUpper()] = (prop.Value == null) ? null : prop.Value.ToString();


            // The table name must have at least one non-space character, or Substring throws.
            if (tableName.Trim().Substring(0, 1) == "_")
            {
                // The stored row is keyed in lower case and must contain "id" and "casenum" with
                // non-null values.
                string contactUidInDb = oldModel["ID".ToLower()].Trim();
                string matterUidInDb = oldModel["CASENUM".ToLower()].Trim();

                string contactUidInForm = (properties.ContainsKey("ID")) ? properties["ID"]?.Trim() : null;
                string matterUidInForm = (properties.ContainsKey("CASENUM")) ? properties["CASENUM"]?.Trim() : null;

                // Fallback happens only on a missing key or null value: form ID "  " trims to ""
                // and replaces a stored "C12", which the check then treats as blank.
                string contactUid = contactUidInForm ?? contactUidInDb;
                string matteruid = matterUidInForm ?? matterUidInDb;

                if (!ValidateContactOrMatterMustExist<T>(uvm, contactUid, matteruid, jsResponse))
                    isValidated = false;
            }

            return isValidated;
        }
        public bool ValidateCustomTableSaveInsert<T>(UserViewModel uvm, dynamic model, string tableName, JSResponse<T> jsResponse)
        {
            bool isValidated = true;
            Dictionary<string, string> properties = new Dictionary<string, string>();

            // Keys are upper-cased as in the update path, so "id" and "casenum" are found too.
            foreach (var prop in model)
                properties[prop.Key.ToUpper()] = (prop.Value == null) ? null : prop.Value.ToString();


            if (tableName.Trim().Substring(0, 1) == "_")
            {

                string contactUidInForm = (properties.ContainsKey("ID")) ? properties["ID"]?.Trim() : null;
                string matterUidInForm = (properties.ContainsKey("CASENUM")) ? properties["CASENUM"]?.Trim() : null;

                if (!ValidateContactOrMatterMustExist<T>(uvm, contactUidInForm, matterUidInForm, jsResponse))
                    isValidated = false;
            }

            return isValidated;
        }

        public bool ValidateContactOrMatterMustExist<T>(UserViewModel uvm, string contactUid, string matteruid, JSResponse<T> jsResponse)
        {


            string field = "customTable";
            JSResponse<T> jsResponse2 = new JSResponse<T>();

            // Passes when either identifier has a non-blank value, without checking that it exists
            // anywhere.
            if (string.IsNullOrWhiteSpace(contactUid) && string.IsNullOrWhiteSpace(matteruid))
            {
                jsResponse.success = false;
                message = "Custom Table Validation Error. Either a Matter or a Contact must be supplied. ";
                // Replaces any messages already stored under this field in the response.
                jsResponse.error[field] = new List<string>() { message };
                log.Log(new LogValue()
                {
                    logLevelOfMsg = LogLevel.Error,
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
