using System;
using System.Collections.Generic;
using LorraTia.DataAccessLayer;
using LorraTia.DataAccessLayer.Commands;
using LorraTia.DataAccessLayer.Common;

namespace LorraTia.Domain.Setting.Model {

    /// <summary>
    /// A helper static class to handle mapping to/from the data layer.
    /// A domain model has to have maps only if it has fields defined in the delimited db files.
    /// </summary>
    public static class UserGroupModelMap {

        /// <summary>
        /// map the UserGroupModel to the fields in the database files
        /// </summary>
        public static Dictionary<string, string> UserGroupModelMapToLorraTiaDB {
            // Returns the shared static dictionary itself, so a caller that edits it changes the
            // mapping for every later read and select.
            get {
                return userGroupModelMapToLorraTiaDB;
            }
        }
        /// <summary>
        /// Keys are the model's property names and values are the stored column names; the reader
        /// below looks every column up through this table, so a renamed column is changed here
        /// only.
        /// </summary>
        private static Dictionary<string, string> userGroupModelMapToLorraTiaDB = new Dictionary<string, string> {
            {"pk", "pk" },
            {"uid", "u_id" },
            {"who", "who" },
            {"group", "abgroup" },
            {"appOperator", "operator" },
            {"entry", "entry" },
        };

        /// <summary>
        /// This variable is a default var to use if currentTable is not set
        /// Note, this variable is now referenced outside of UserGroupModelMap as UserGroupModelMap.currentTable
        /// It is referenced elsewhere for setting params to trgger field validation, so switching to TableProperties
        /// As this table name is relevant for others outside this Domain Model
        /// </summary>
        static public TableProperties currentTable = TableMap.GetTableMap("UserGroup");

        /// <summary>
        /// Maps the fields in the data layer to the UserGroupModel
        /// </summary>
        static public List<UserGroupModel> mapDBToUserGroupModel(List<Dictionary<string, string>> dbFields) {
            // Copy the fields from the DB side (dbFields) to the Domain Model UserGroupModel
            List<UserGroupModel> groups = new List<UserGroupModel>();
            var mapDBToUserGroupModel = UserGroupModelMapToLorraTiaDB;

            // One model is built per row; an empty row list gives an empty list, never null.
            foreach (var dr in dbFields) {
                UserGroupModel dataRow = new UserGroupModel();

                // A pk that is missing text or is not a whole number becomes null rather than
                // throwing, but a column absent from the row throws KeyNotFoundException.
                long pk;
                dataRow.pk = long.TryParse(dr[mapDBToUserGroupModel["pk"]], out pk) ? pk : (long?)null;
                dataRow.uid = dr[mapDBToUserGroupModel["uid"]];
                dataRow.who = dr[mapDBToUserGroupModel["who"]];
                dataRow.group = dr[mapDBToUserGroupModel["group"]];
                dataRow.appOperator = dr[mapDBToUserGroupModel["appOperator"]];
                DateTime entry;
                // DateTime.TryParse uses the current culture, so the same stored text can parse
                // differently on servers with other regional settings; text that will not parse
                // gives null.
                dataRow.entry = DateTime.TryParse(dr[mapDBToUserGroupModel["entry"]], out entry) ? entry : (DateTime?)null;

                groups.Add(dataRow);
            }

            return groups;
        }


        /// <summary>
        /// Map the UserGroupModel to the fields in the data layer tables
        /// </summary>
        static public SelectStmt mapUserGroupModelToDB(List<SqlParams> sqlParams = null) {
            // With no parameters the where clause stays empty and the select covers every row of
            // the table.
            string whereClause = "";
            if (sqlParams != null) {
                whereClause = WhereGenerate.mapGenerateWhereClause(sqlParams, currentTable);
            }
            
            return SelectGenerate.mapSelect(userGroupModelMapToLorraTiaDB, currentTable, whereClause, sqlParams);
        }


        /// <summary>
        /// This function will process the viewModel's filter parameter on calcFields
        /// </summary>
        public static SelectStmt processFiltersOnCalcFields(User.Model.UserViewModel uvm, LorraTia.Common.Models.Paging paging) {
            // Always returns null, so callers must accept a null statement, meaning no calc-field
            // filter.
            return null;
        }
    }
}
