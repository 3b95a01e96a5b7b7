/*
 * Checks a submitted custom-table request and records each failure on the caller's JSResponse. It
 * sets success to false, adds a message under the lawDictCustomTableId key, and logs an error at
 * the user's log level. The combined check runs the blank test first and queries the database only
 * when that test passes.
 */
using LorraTia.Common;
using LorraTia.Common.Models;
using LorraTia.Domain.LawDictCustomTable.Model;
using LorraTia.Domain.LawDictCustomTable.Service;
using System.Collections.Generic;
using LorraTia.Domain.User.Model;

namespace LorraTia.Domain.LawDictCustomTable.Validate
{
    public class ValidateLawDictCustomTable : IValidateLawDictCustomTable
    {
        private IManageLawDictCustomTables manageLawDictCustomTables = new ManageLawDictCustomTables();
        private Logger log = Logger.Instance;
        string field = "lawDictCustomTableId";
        /// <summary>
        /// Shared by the checks and overwritten on each failure, so it holds the last message set
        /// on this instance.
        /// </summary>
        string message = "";

        /*
        * Validate the table name is for a real record
        */
        public bool LawDictCustomTableExists<T>(UserViewModel uvm, string tableName, string fieldName, JSResponse<T> jsResponse)
        {
            // Looks up the name against the tabText column, and a null result counts as a missing
            // table.
            var lawDictCustomTableModel = this.manageLawDictCustomTables.GetLawDictCustomTableByTable(uvm, tableName);

            if (lawDictCustomTableModel == null)
            {
                jsResponse.success = false;
                message = "Extra DB Validation Error. No table was found with the submitted ID. ";
                jsResponse.error.Add(this.field, new List<string>() { message });
                this.log.Log(new global::LorraTia.Common.Models.LogValue { logLevelOfMsg = LogLevel.Error, logLevelOfLogger = uvm.logLevel, message = message, username = uvm.user.webUserID });
                return false;
            }
            return true;
        }

        /*
        * Validate if a field name has been supplied - not null or blank
        */
        public bool LawDictCustomTableSupplied<T>(UserViewModel uvm, string fieldName, JSResponse<T> jsResponse)
        {
            // Null, empty and whitespace-only names all fail.
            if (string.IsNullOrWhiteSpace(fieldName))
            {
                jsResponse.success = false;
                message = "Extra DB Validation Error. Table Id is required and was not supplied. ";
                jsResponse.error.Add(this.field, new List<string>() { message });
                this.log.Log(new global::LorraTia.Common.Models.LogValue { logLevelOfMsg = LogLevel.Error, logLevelOfLogger = uvm.logLevel, message = message, username = uvm.user.webUserID });
                return false;
            }
            return true;
        }

        /*
        * If a field name has been supplied and the table name is for an existing record
        */
        public bool LawDictCustomTableSuppliedAndExists<T>(UserViewModel uvm, string tableName, string fieldName, JSResponse<T> jsResponse)
        {

            // Nested so the existence query runs only after the name passes, and at most one error
            // is added per call.
            if (LawDictCustomTableSupplied(uvm, fieldName, jsResponse))
            {
                if (LawDictCustomTableExists(uvm, tableName, fieldName, jsResponse))
                {
                    return true;
                }
            }

            return false;
        }

    }
}
