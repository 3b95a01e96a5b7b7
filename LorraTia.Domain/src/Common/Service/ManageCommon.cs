/*
 * Runs direct queries and updates through the database connection tied to a user view model. It
 * can probe for a column, read the database timestamp, list a table's columns, fetch one row by
 * key, and set the blank columns of a row to a single space. Each method resolves its own
 * connection info from the user view model. FillNulls calls GetAllById to read the current row
 * before it builds its patch update.
 */
using LorraTia.Common;
using LorraTia.Common.Models;
using LorraTia.DataAccessLayer.Commands;
using LorraTia.DataAccessLayer.Common;
using LorraTia.DataAccessLayer.Models;
using LorraTia.DataAccessLayer.Query;
using LorraTia.Domain.User.Model;
using LorraTia.Domain.User.Service;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LorraTia.Domain.Common.Service
{
    public class ManageCommon : IManageCommon
    {
        /// <summary>
        /// Used here only to turn a user view model into connection info.
        /// </summary>
        IManageUserViewModels manageUserViewModels = new ManageUserViewModels();

        public bool CheckFieldExists(UserViewModel uvm, string field, string table) {
            ConnectionInfo conInfo = manageUserViewModels.getUserConnectionInfo(uvm);
            LorraTia.DataAccessLayer.Query.Common commonDB = new LorraTia.DataAccessLayer.Query.Common(conInfo);

            // The field and table names are placed straight into the SQL text, so they must
            // already be valid identifiers for this database.
            string SQL = "SELECT " + field + " from " + table;

            try {
                // Any exception from the scalar query, whatever its cause, is reported as false; a
                // query that completes means the column was found.
                string result = commonDB.ScalarQueryAbacusDB<string>(SQL, null);

                return true;
            } catch (Exception e) {
                return false;
            }
        }
        public string Time4Stamps(UserViewModel uvm) {
            ConnectionInfo conInfo = manageUserViewModels.getUserConnectionInfo(uvm);
            LorraTia.DataAccessLayer.Query.ManageTimeStamp services = new LorraTia.DataAccessLayer.Query.ManageTimeStamp();

            // The timestamp comes from the static call using the user's connection info.
            return ManageTimeStamp.GetDatabaseTimeStamp_Time4Stamps(conInfo);
        }
        public List<Dictionary<string, string>> FieldList(UserViewModel uvm, string tableName) {
            ConnectionInfo conInfo = manageUserViewModels.getUserConnectionInfo(uvm);
            LorraTia.DataAccessLayer.Query.Common commonDB = new LorraTia.DataAccessLayer.Query.Common(conInfo);

            // A name containing a space is wrapped in brackets, and doubled brackets are then
            // collapsed. So "My Table" and "[My Table]" both end as "[My Table]".
            tableName = tableName.Contains(" ") ? "[" + tableName + "]" : tableName;
            tableName = tableName.Replace("[[", "[").Replace("]]", "]");

            SelectStmt stmt = new SelectStmt();
            stmt.Select = " name, parent, Field_Type, Field_Length ";
            stmt.From = " system.columns ";
            stmt.Where = " parent = :tableName ";
            stmt.paramList = new List<SqlParams>();
            // The bound parameter gets the bare name: the brackets added above are trimmed here.
            // For example, "[My Table]" binds as My Table, which is compared against the parent
            // column.
            stmt.paramList.Add(new SqlParams { paramName = ":tableName", paramValue = tableName.Trim('[', ']') });

            RunSQLQuery runSQL = new RunSQLQuery();
            List<Dictionary<string, string>> res = runSQL.GetAll(stmt, conInfo, stmt.paramList);

            return res;
        }
        public Dictionary<string, string> GetAllById(UserViewModel uvm, string tableName, string PKFieldName, object PKFieldValue) {
            ConnectionInfo conInfo = manageUserViewModels.getUserConnectionInfo(uvm);
            LorraTia.DataAccessLayer.Query.Common commonDB = new LorraTia.DataAccessLayer.Query.Common(conInfo);

            tableName = tableName.Contains(" ") ? "[" + tableName + "]" : tableName;
            tableName = tableName.Replace("[[", "[").Replace("]]", "]");

            // The key column name gets the same bracketing because it is written into the where
            // clause text; only the key value is bound.
            PKFieldName = PKFieldName.Contains(" ") ? "[" + PKFieldName + "]" : PKFieldName;
            PKFieldName = PKFieldName.Replace("[[", "[").Replace("]]", "]");


            SelectStmt stmt = new SelectStmt();
            stmt.Select = " * ";
            stmt.From = " " + tableName + " ";
            stmt.Where = " " + PKFieldName + " = :PKFieldName ";
            stmt.paramList = new List<SqlParams>();
            stmt.paramList.Add(new SqlParams { paramName = ":PKFieldName", paramValue = PKFieldValue });

            RunSQLQuery runSQL = new RunSQLQuery();
            // Only the first matching row is returned. With no match, FirstOrDefault gives null,
            // which FillNulls treats as failure.
            Dictionary<string, string> record = runSQL.GetAll(stmt, conInfo, stmt.paramList).FirstOrDefault();
            return record;
        }
        /// <summary>
        /// Reads the row and collects every column whose value is null, empty or whitespace. It
        /// then sets each one to a single space through a patch update keyed on the primary key.
        /// Returns false only when no row is found.
        /// </summary>
        public bool FillNulls(UserViewModel uvm, TableProperties tableProperties, string DB_PKFieldName, object PKFieldValue) {
            Dictionary<string, string> modelMap = new Dictionary<string, string>();
            dynamic model = new Dictionary<string, object>();

            ConnectionInfo conInfo = manageUserViewModels.getUserConnectionInfo(uvm);

            Dictionary<string, string> existingValues = GetAllById(uvm, tableProperties.DBTableName, DB_PKFieldName, PKFieldValue);
            if (existingValues == null) { return false; }
            // Model keys are column names with their spaces removed, mapped back to the real
            // names. The key column goes in first, so it is always part of the update model.
            modelMap.Add(DB_PKFieldName.Replace(" ", ""), DB_PKFieldName);
            model.Add(DB_PKFieldName.Replace(" ", ""), PKFieldValue);
            foreach (KeyValuePair<string, string> kvp in existingValues) {
                // The key column matches case-insensitively, and ContainsKey stops it being added
                // twice. For example, column "Client Name" holding "" becomes model key
                // "ClientName" with value " ".
                if (string.IsNullOrWhiteSpace(kvp.Value) || kvp.Key.ToUpper() == DB_PKFieldName.ToUpper()) {
                    string newKey = kvp.Key.Replace(" ", "");
                    if (!modelMap.ContainsKey(newKey)) {
                        modelMap.Add(newKey, kvp.Key);
                        string value = " ";
                        model.Add(newKey, value);
                    }
                }
            }
            try {
                UpdateStmt stmt = DataAccessLayer.Common.UpdateGenerate.mapPatchUpdate(model, modelMap, tableProperties, conInfo, PKFieldValue, DB_PKFieldName.Replace(" ", ""));
                LorraTia.DataAccessLayer.Commands.Common commandDB = new LorraTia.DataAccessLayer.Commands.Common(conInfo);
                bool success = commandDB.UpdateAbacusDBwParams(stmt.GetSQL(), stmt.paramList, tableProperties);
            } catch (ArgumentException e) {
                // An ArgumentException with exactly this message means there was nothing to change
                // and is treated as success; any other ArgumentException is rethrown.
                if (e.Message != "No Changes were found to update.") { throw; }
            }

            return true;
        }
    }
}
