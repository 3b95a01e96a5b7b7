/*
 * Reads and writes rows of a client-portal custom table on behalf of one user. The list query
 * builds a SelectStmt in a fixed order (select list, user-defined fields, from, user restrictions
 * keyed on "pk", paging) and runs it on the user's connection. When paging is given, it reuses the
 * same statement to fetch a total count. The by-id lookup feeds that query a fixed field list and
 * a single pk filter. Both save paths resolve the table through its law dictionary entry, validate
 * the dynamic model, write it and call FillNulls for the affected key. They then re-read the row
 * through the by-id lookup, so callers get the stored values.
 */
using LorraTia.Common.Models;
using LorraTia.DataAccessLayer.Commands;
using LorraTia.DataAccessLayer.Common;
using LorraTia.DataAccessLayer.Models;
using LorraTia.DataAccessLayer.Query;
using LorraTia.Domain.Common;
using LorraTia.Domain.Common.Service;
using LorraTia.Domain.Common.Validate;
using LorraTia.Domain.CustomTable.Model;
using LorraTia.Domain.CustomTable.Service;
using LorraTia.Domain.CustomTable.Validate;
using LorraTia.Domain.LawDict.Service;
using LorraTia.Domain.LawDict.Validate;
using LorraTia.Domain.LawDictCustomTable.Model;
using LorraTia.Domain.LawDictCustomTable.Service;
using LorraTia.Domain.User.Model;
using LorraTia.Domain.User.Service;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Web;

namespace LorraTia.Domain.CustomTable.Service
{
    public class ManageCustomTableClientPortalViewModel : IManageCustomTableClientPortalViewModel
    {
        /// <summary>
        /// Created per instance and used by every method to resolve the caller's connection info.
        /// </summary>
        private IManageUserViewModels manageUserViewModels = new ManageUserViewModels();

        private IValidatePaging validatePaging = new ValidatePaging();



        /// <summary>
        /// Returns each matching row as a column-to-value dictionary, with the SQL clauses added to
        /// sqlStmt in the order shown.
        /// </summary>
        public List<Dictionary<string, string>>
            GetCustomTableClientPortalViewModel(UserViewModel uvm,
            string tableName,
            Paging paging,
            JSResponse<List<Dictionary<string, string>>> jsr)
        {

            SelectStmt sqlStmt = new SelectStmt();

            var ci = manageUserViewModels.getUserConnectionInfo(uvm);

            var vsql = CustomTableClientPortalViewModelMap.GetModelMap(uvm, tableName);

            // A failed paging check ends the call with MissingFieldException before any SQL is
            // built; jsr is handed to the check as well.
            if (!validatePaging.ValidatePagingInput(uvm, vsql, paging, jsr))
            {
                throw new MissingFieldException();
            }

            SelectGenerateWithPaging.GenerateSelect(sqlStmt, vsql);

            SelectGenerateWithPaging.GenerateSelectForUserDefinedFields(sqlStmt, vsql, paging, jsr, ci);

            SelectGenerateWithPaging.GenerateFrom(sqlStmt, vsql);

            // Adds the user-specific restrictions after the FROM clause exists and before paging
            // is applied.
            DomainCommon.CreateRestrictions(uvm, vsql, sqlStmt, "pk");

            // This stays null; GeneratePaging receives no separate count statement.
            SelectStmt recordCountStmt = null;
            SelectGenerateWithPaging.GeneratePaging(sqlStmt, vsql, recordCountStmt, paging);

            var qc = new LorraTia.DataAccessLayer.Query.Common(ci);
            string sql = sqlStmt.GetSQL();
            // The page of rows is read before the statement is reshaped for counting below.
            var dictionaryList = qc.QueryAbacusDB(sql, sqlStmt.paramList);

            if (paging != null)
            {
                // GetRecordCount alters sqlStmt itself, and GetSQL is called again afterwards, so
                // this must follow the data query. Without paging no count is run and
                // totalRecordCount is left untouched.
                SelectGenerateWithPaging.GetRecordCount(sqlStmt);
                int totalRecords = qc.ScalarQueryAbacusDB<int>(sqlStmt.GetSQL(),
                    sqlStmt.paramList);
                paging.totalRecordCount = totalRecords;
            }

            return dictionaryList;

        }


        /// <summary>
        /// Looks up one row by primary key by building a one-filter paging request. It returns null
        /// when no visible row matches.
        /// </summary>
        public Dictionary<string, string>
            GetCustomTableClientPortalViewModelByUid(UserViewModel uvm,
            string tableName,
            Object Uid,
            JSResponse<Dictionary<string, string>> jsr)
        {


            Paging paging = new Paging();
            // Only these columns come back, whatever columns the table has.
            paging.fieldsToSelect = new List<string>()
            { "PK"
                ,"ID"
                ,"U_ID1"
                ,"CASENUM"
                ,"U_ID3"
                ,"OPERATOR"
                ,"ENTRY"
                ,"USERSCREEN"
            };

            // Exact, case-sensitive match on pk, wrapped in its own parentheses; Uid is passed
            // through as an object.
            complexFilter complexFilter = new complexFilter() { fieldName = "pk", operation = "=", filterValue = Uid, openParen = true, closeParen = true, caseSensitive = true };

            if (paging.complexFilters == null)
                paging.complexFilters = new List<complexFilter>();

            paging.complexFilters.Add(complexFilter);

            // A separate response object is needed because the list query's response type differs
            // from this method's.
            JSResponse<List<Dictionary<string, string>>> jsrGetData = new JSResponse<List<Dictionary<string, string>>>();

            Dictionary<string, string> cMatter =
                GetCustomTableClientPortalViewModel(uvm, tableName, paging, jsrGetData).FirstOrDefault();

            // Copies only error, paging and success from the inner call into the caller's
            // response.
            jsr.error = jsrGetData.error;
            jsr.paging = jsrGetData.paging;
            jsr.success = jsrGetData.success;

            return cMatter;

        }


        /// <summary>
        /// Inserts a new row from a dynamic model and returns it as re-read from the database.
        /// </summary>
        public Dictionary<string, string>
            PatchCustomTable(UserViewModel uvm,
            dynamic insertModel,
            string tblName,
            JSResponse<Dictionary<string, string>> jsr)
        {
            var ci = manageUserViewModels.getUserConnectionInfo(uvm);

            // Defaults are mapped onto the model before validation, so the validators see them.
            CustomTableModelMap.MapCustomTableDefaults(uvm, insertModel);

            // This is a JSON block from the Law Dict - it drives validations and error messages

            IManageLawDictCustomTables manage = new ManageLawDictCustomTables();

            LawDictCustomTableModel lawDictInfo = manage.GetLawDictCustomTableByTable(uvm, tblName);

            // Without a law dictionary entry, the table name cannot be resolved and the insert
            // stops here.
            if (lawDictInfo == null)
            {
                throw new Exception($"Custom table not found. {tblName}");
            }

            // A single-entry table description for the custom table: sort by PK ascending, no
            // joins, ethical wall off.
            Dictionary<string, TableProperties> lawDict = new Dictionary<string, TableProperties>() {
                { LawDictConstants.CUSTOM_TABLE, new TableProperties() {
                DBTableName = lawDictInfo.tableNameInDB,
                DBTableAlias = lawDictInfo.lawDictAlias,
                joins=new Dictionary<string,string>(),
                defaultSortField="PK",
                defaultSortOrder="ASC",
                applyEthicalWall=false
                }
            }};

            TableProperties tableProperties = lawDict[LawDictConstants.CUSTOM_TABLE];

            Boolean validationResults = true;

            IValidateLawDict validateLawDict = new ValidateLawDict();
            // Both validators run before either result is checked, so jsr can receive messages
            // from both.
            validationResults = validateLawDict.LawDictUserDefinedFieldsAreValid4(uvm, tableProperties.DBTableAlias,
                insertModel, jsr);

            IValidateCustomTable validateCustomTable = new ValidateCustomTable();
            if (!validateCustomTable.ValidateCustomTableSaveInsert(
                uvm, insertModel,tableProperties.DBTableAlias, jsr) ||
                (!validationResults))
            {
                throw new ArgumentException("Custom table failed insert validation. ");
            }

            TableProperties childTables = new TableProperties();

            // childTables is filled by mapInsert through ref and then passed on to InsertAbacusDB.
            InsertStmt insertParentTable = CustomTableModelMap.mapInsert(uvm, 
                insertModel, tblName, ci, ref childTables);

            var dc = new DataAccessLayer.Commands.Common(ci);

            // newId is the key of the inserted row, used below for FillNulls and the re-read.
            var newId =  dc.InsertAbacusDB(insertParentTable.GetSQL(),
                insertParentTable.paramList, childTables, LawDictConstants.PrimaryKey);

            var manageCommon = new ManageCommon();

            bool results = manageCommon.FillNulls(uvm, tableProperties, 
                CustomTableModelMap.CustomTableModelMapToLorraTiaDB[LawDictConstants.PrimaryKey],
                newId);

            return (GetCustomTableClientPortalViewModelByUid(uvm, tblName, newId, jsr));
        }


        /// <summary>
        /// Updates an existing row; fields not present in updateModel are left to the mapper and
        /// validators, as patches are partial.
        /// </summary>
        public Dictionary<string, string>
            PatchCustomTable(UserViewModel uvm,
            Object uid,
            string tblName,
            dynamic updateModel,
            JSResponse<Dictionary<string, string>> jsr)
        {
            var ci = manageUserViewModels.getUserConnectionInfo(uvm);

            // The current row is fetched first; it is null if the id does not exist or is not
            // visible to this user.
            Dictionary<string, string> original = GetCustomTableClientPortalViewModelByUid(uvm, tblName, uid, jsr);

            // The id from the argument overrides any pk carried in the model.
            updateModel.pk = uid;

            CustomTableModelMap.MapCustomTableDefaults(uvm, updateModel);

            // This is a JSON block from the Law Dict - it drives validations and error messages

            IManageLawDictCustomTables manage = new ManageLawDictCustomTables();

            LawDictCustomTableModel lawDictInfo = manage.GetLawDictCustomTableByTable(uvm, tblName);

            if (lawDictInfo == null)
            {
                throw new Exception($"Custom table not found. {tblName}");
            }

            Dictionary<string, TableProperties> lawDict = new Dictionary<string, TableProperties>() {
                { LawDictConstants.CUSTOM_TABLE, new TableProperties() {
                DBTableName = lawDictInfo.tableNameInDB,
                DBTableAlias = lawDictInfo.lawDictAlias,
                joins=new Dictionary<string,string>(),
                defaultSortField="PK",
                defaultSortOrder="ASC",
                applyEthicalWall=false
                } }
        };

            TableProperties tableProperties = lawDict[LawDictConstants.CUSTOM_TABLE];

            // Patches are ok.  Would not have to update all fields.
            if (original == null)
            {
                throw new ArgumentException(
                    "Custom table update failed validation.  No Matter was found with " +
                    "the supplied ID.  You may not have permission to update this item.");
            }


            Boolean validationResults = true;

            IValidateLawDict validateLawDict = new ValidateLawDict();
            validationResults = validateLawDict.LawDictUserDefinedFieldsAreValid4(uvm, tableProperties.DBTableAlias,
                updateModel, jsr);

            IValidateCustomTable validateCustomTable = new ValidateCustomTable();

            // Update validation also receives the original row, unlike the insert check.
            if (!validateCustomTable.ValidateCustomTableSaveUpdate(
                uvm, updateModel, original, tableProperties.DBTableAlias, jsr) ||
                (!validationResults))
            {
                throw new ArgumentException("Custom table failed update validation. ");
            }

            UpdateStmt updateParentTable = CustomTableModelMap.mapUpdate(uvm, ci, updateModel, tblName);

            var dc = new DataAccessLayer.Commands.Common(ci);

            // The cast gives the null argument the TableProperties type; no child tables are
            // passed for updates.
            bool results = dc.UpdateAbacusDBwParams(updateParentTable.GetSQL(),
                updateParentTable.paramList, (TableProperties)null);

            var manageCommon = new ManageCommon();
            results = manageCommon.FillNulls(uvm, tableProperties,
                CustomTableModelMap.CustomTableModelMapToLorraTiaDB[LawDictConstants.PrimaryKey],
                uid);

            // updateModel.pk equals uid here, so this re-reads the row just updated.
            return (GetCustomTableClientPortalViewModelByUid(uvm, tblName, updateModel.pk, jsr));

        }
    }
}
