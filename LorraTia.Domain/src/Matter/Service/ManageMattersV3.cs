/*
 * Reads, creates, updates, patches and deletes Matter records over the connection that belongs to
 * the current user. Every read builds a SelectStmtV3 in the same order (select list, from, filters
 * on calculated fields, paging, then user restrictions and where), runs it, maps the rows into
 * models and fills the calculated timestamp fields. Every write maps defaults, stamps the current
 * database time, validates, runs the insert or update, calls FillNulls and then reads the row back
 * through GetMatterByUIDV3. As a result, what a write returns and whether it fails both depend on
 * what the user's restrictions let them see. The only state shared between calls is the pair of
 * helper objects held in instance fields; each call builds its own statement and query objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LorraTia.Common.Models;
using LorraTia.Domain.Common.Model;
using LorraTia.Domain.Common.Service;
using LorraTia.Domain.Matter.Model;
using LorraTia.Domain.Matter.Validate;
using LorraTia.Domain.QueryRestriction.Service;
using LorraTia.Domain.User.Model;
using LorraTia.Domain.User.Service;
using LorraTia.DataAccessLayer.Common;
using LorraTia.DataAccessLayer.Commands;
using LorraTia.DataAccessLayer.Models;
using LorraTia.Common;
using LorraTia.Domain.Common;
using LorraTia.Domain.LawCode.Model;
using LorraTia.Domain.MatterWithMatterExt.Model;
using LorraTia.Domain.LawDict.Validate;

namespace LorraTia.Domain.Matter.Service
{
    /// <summary>
    /// This is the Matter Manager class.
    /// </summary>
    public class ManageMattersV3 : IManageMattersV3
    {
        private IManageQueryRestriction manageQueryRestriction = new ManageQueryRestriction();
        /// <summary>
        /// Turns a UserViewModel into the ConnectionInfo that every query and command in this class
        /// runs against.
        /// </summary>
        private IManageUserViewModels manageUserViewModels = new ManageUserViewModels();

        /// <summary>
        /// The current view that is used in this controller
        /// </summary>
        private static TableProperties currentTable = TableMap.GetTableMap("Matter");

        /// <summary>
        /// This function gets a list of Matter based on the uvm restrictions, paging restrictions
        /// </summary>
        /// <param name="uvm">The current user</param>
        /// <param name="paging">the paging restrictions</param>
        /// <returns>The list of Matter</returns>
        public List<MatterModel> GetMattersV3(UserViewModel uvm, Paging paging)
        {
            // Both the page query and the count query below use this connection, so results always
            // come from the user's own database.
            ConnectionInfo userConnection = manageUserViewModels.getUserConnectionInfo(uvm);
            SelectStmtV3 selectStmt = new SelectStmtV3();
            // The view map lists the Matter columns and table that GenerateSelect and GenerateFrom
            // emit, and it limits simple filters to the fields that GetSimpleFilterFieldList
            // allows.
            ViewSql viewSql = CommonModelMapV3.GetModelMap_ForModel<MatterModel>(uvm, "Matter", new MatterModel(), MatterModelMapV3.MatterModelMapToLorraTiaDB, MatterModelMapV3.GetSimpleFilterFieldList());
            // Held in a local and passed as false to GenerateSelect; this class never sets it to
            // true.
            bool sensitiveDataFilterAdded = false;
                        
            // This step order is the same in every read method in this class; keep the methods in
            // step when changing one of them.
            SelectGenerateWithPagingV3.GenerateSelect(selectStmt, viewSql, sensitiveDataFilterAdded, false);
            SelectGenerateWithPagingV3.GenerateFrom(selectStmt, viewSql);
            // Filters in paging that target calculated fields are added here, before
            // GeneratePaging. paging is passed on as received, while the count step below checks
            // it for null.
            MatterModelMapV3.processFiltersOnCalcFields(uvm, paging, selectStmt);
            SelectGenerateWithPagingV3.GeneratePaging(selectStmt, viewSql, paging);
            // Adds the user's query restrictions and the where clause. "pk" names the key field
            // given to the restriction builder.
            DomainCommon.CreateRestrictionsAndWhereV3(uvm, viewSql, selectStmt, "pk");

            DataAccessLayer.Query.Common queryCommon = new DataAccessLayer.Query.Common(userConnection);
            string sql = selectStmt.GetSQL();
            // The SQL text and its parameter list are sent separately, so filter values reach the
            // database as bound parameters rather than as text inside the SQL.
            var results = queryCommon.QueryAbacusDB(sql, selectStmt.paramList);
            List<MatterModel> modelList = MatterModelMapV3.mapDBToMatterModel(results);

            // The count runs through its own query object on the same connection.
            DataAccessLayer.Query.Common queryCommonRecordCount = new DataAccessLayer.Query.Common(userConnection);
            if (paging != null)
            {
                // Reshapes the same statement into its count form, which the scalar int query then
                // reads. Because of this, the page query above must run first.
                SelectGenerateWithPagingV3.GetRecordCount(selectStmt);
                int recordCount = queryCommonRecordCount.ScalarQueryAbacusDB<int>(selectStmt.GetSQL(), selectStmt.paramList);
                // The total is written into the caller's Paging object, which is how the caller
                // learns it. When paging is null, no count query runs at all.
                paging.totalRecordCount = recordCount;
            }

            // Calculated fields are filled only after mapping, because they derive from the mapped
            // timeStamp.
            processCalcFields(uvm, modelList);
            return modelList;
        }

        /// <summary>
        /// This function gets the Matter based on the uvm restrictions and uid
        /// </summary>
        /// <param name="uvm">The current user</param>
        /// <param name="uid">the Unique Key to the Matter</param>
        /// <returns>The Matter</returns>
        public MatterModel GetMatterByUIDV3(UserViewModel uvm, string uid)
        {
            ConnectionInfo userConnection = manageUserViewModels.getUserConnectionInfo(uvm);
            // A fresh Paging holds just the uid filter, so the caller supplies no page limits and
            // no total count is computed.
            Paging paging = new Paging();
            // Exact, case-sensitive equality on uid, wrapped in its own parentheses so it stays
            // separate from other conditions added later.
            complexFilter filter = new complexFilter() { fieldName = "uid", operation = "=", filterValue = uid, openParen = true, closeParen = true, caseSensitive = true };
            if (paging.complexFilters == null) paging.complexFilters = new List<complexFilter>();
            paging.complexFilters.Add(filter);

            SelectStmtV3 selectStmt = new SelectStmtV3();
            ViewSql viewSql = CommonModelMapV3.GetModelMap_ForModel<MatterModel>(uvm, "Matter", new MatterModel(), MatterModelMapV3.MatterModelMapToLorraTiaDB, MatterModelMapV3.GetSimpleFilterFieldList());
            bool sensitiveDataFilterAdded = false;
            
            SelectGenerateWithPagingV3.GenerateSelect(selectStmt, viewSql, sensitiveDataFilterAdded, false);
            SelectGenerateWithPagingV3.GenerateFrom(selectStmt, viewSql);
            MatterModelMapV3.processFiltersOnCalcFields(uvm, paging, selectStmt);
            SelectGenerateWithPagingV3.GeneratePaging(selectStmt, viewSql, paging);
            // User restrictions apply here, so a Matter that exists but is hidden from this user
            // produces no row.
            DomainCommon.CreateRestrictionsAndWhereV3(uvm, viewSql, selectStmt, "pk");

            DataAccessLayer.Query.Common queryCommon = new DataAccessLayer.Query.Common(userConnection);
            string sql = selectStmt.GetSQL();
            var results = queryCommon.QueryAbacusDB(sql, selectStmt.paramList);
            List<MatterModel> modelList = MatterModelMapV3.mapDBToMatterModel(results);

            processCalcFields(uvm, modelList);
            // Returns null when no row matches, whether the uid is unknown or the row is hidden.
            // If several rows come back, the first is used.
            return modelList.FirstOrDefault();
        }
        /// <summary>
        /// This function gets the Matter based on the uid with no regard to user restrictions
        /// </summary>
        /// <param name="uvm">The current user</param>
        /// <param name="uid">the Unique Key to the Matter</param>
        /// <returns>The Matter</returns>
        public MatterModel GetMatterByUID_NoRestrictionsV3(UserViewModel uvm, string uid)
        {
            ConnectionInfo userConnection = manageUserViewModels.getUserConnectionInfo(uvm);
            // Builds the same uid-only filter as GetMatterByUIDV3.
            Paging paging = new Paging();
            complexFilter filter = new complexFilter() { fieldName = "uid", operation = "=", filterValue = uid, openParen = true, closeParen = true, caseSensitive = true };
            if (paging.complexFilters == null) paging.complexFilters = new List<complexFilter>();
            paging.complexFilters.Add(filter);

            SelectStmtV3 selectStmt = new SelectStmtV3();
            ViewSql viewSql = CommonModelMapV3.GetModelMap_ForModel<MatterModel>(uvm, "Matter", new MatterModel(), MatterModelMapV3.MatterModelMapToLorraTiaDB, MatterModelMapV3.GetSimpleFilterFieldList());
            bool sensitiveDataFilterAdded = false;
            
            SelectGenerateWithPagingV3.GenerateSelect(selectStmt, viewSql, sensitiveDataFilterAdded, false);
            SelectGenerateWithPagingV3.GenerateFrom(selectStmt, viewSql);
            MatterModelMapV3.processFiltersOnCalcFields(uvm, paging, selectStmt);
            SelectGenerateWithPagingV3.GeneratePaging(selectStmt, viewSql, paging);
            // This call differs from GetMatterByUIDV3 only in the two false arguments passed to
            // the restriction builder. The insert methods compare the two lookups to detect a
            // record that exists but that the user cannot see.
            DomainCommon.CreateRestrictionsAndWhereV3(uvm, viewSql, selectStmt, false, false, "pk");

            DataAccessLayer.Query.Common queryCommon = new DataAccessLayer.Query.Common(userConnection);
            string sql = selectStmt.GetSQL();
            var results = queryCommon.QueryAbacusDB(sql, selectStmt.paramList);
            List<MatterModel> modelList = MatterModelMapV3.mapDBToMatterModel(results);

            processCalcFields(uvm, modelList);
            return modelList.FirstOrDefault();
        }

        /// <summary>
        /// This function gets a list of Matters based on the uvm restrictions, paging restrictions
        /// </summary>
        /// <param name="uvm">The current user</param>
        /// <param name="caseNum">the case number to search for</param>
        /// <returns>The list of Matter</returns>
        public List<MatterModel> GetMattersByCaseNumV3(UserViewModel uvm, string caseNum)
        {
            ConnectionInfo userConnection = manageUserViewModels.getUserConnectionInfo(uvm);
            // The caller cannot pass paging here. The local Paging carries only the case number
            // filter, and no total count is produced.
            Paging paging = new Paging();
            // Exact, case-sensitive match on caseNum. The filter is not on a key field, so the
            // method returns a list.
            complexFilter filter = new complexFilter() { fieldName = "caseNum", operation = "=", filterValue = caseNum, openParen = true, closeParen = true, caseSensitive = true };
            if (paging.complexFilters == null) paging.complexFilters = new List<complexFilter>();
            paging.complexFilters.Add(filter);

            SelectStmtV3 selectStmt = new SelectStmtV3();
            ViewSql viewSql = CommonModelMapV3.GetModelMap_ForModel<MatterModel>(uvm, "Matter", new MatterModel(), MatterModelMapV3.MatterModelMapToLorraTiaDB, MatterModelMapV3.GetSimpleFilterFieldList());
            bool sensitiveDataFilterAdded = false;

            SelectGenerateWithPagingV3.GenerateSelect(selectStmt, viewSql, sensitiveDataFilterAdded, false);
            SelectGenerateWithPagingV3.GenerateFrom(selectStmt, viewSql);
            MatterModelMapV3.processFiltersOnCalcFields(uvm, paging, selectStmt);
            SelectGenerateWithPagingV3.GeneratePaging(selectStmt, viewSql, paging);
            DomainCommon.CreateRestrictionsAndWhereV3(uvm, viewSql, selectStmt, "pk");

            DataAccessLayer.Query.Common queryCommon = new DataAccessLayer.Query.Common(userConnection);
            string sql = selectStmt.GetSQL();
            var results = queryCommon.QueryAbacusDB(sql, selectStmt.paramList);
            List<MatterModel> modelList = MatterModelMapV3.mapDBToMatterModel(results);

            processCalcFields(uvm, modelList);
            return modelList;
        }

        /// <summary>
        /// This function gets a list of Matter based on the uvm restrictions, paging restrictions
        /// </summary>
        /// <param name="uvm">The current user</param>
        /// <param name="paging">the paging restrictions</param>
        /// <returns>The list of Matter</returns>
        public List<MatterWithMatterExtModel> GetMattersWithMatterExtV3(UserViewModel uvm, Paging paging)
        {
            ConnectionInfo userConnection = manageUserViewModels.getUserConnectionInfo(uvm);
            SelectStmtV3 selectStmt = new SelectStmtV3();
            // The base Matter map is extended by the two joins below before any SQL is generated.
            ViewSql viewSql = CommonModelMapV3.GetModelMap_ForModel<MatterModel>(uvm, "Matter", new MatterModel(), MatterModelMapV3.MatterModelMapToLorraTiaDB, MatterModelMapV3.GetSimpleFilterFieldList());
            // Joins the MatterActg table under the alias "matterActg" and adds only its
            // billingFormatCode field to the select list.
            CommonModelMapV3.GetModelMap_ForJoinedTable<MatterActgModel>(uvm, viewSql, new MatterActgModel(), MatterActgModelMap.MatterActgModelMapToLorraTiaDB, new string[] { "billingFormatCode" }, "MatterActg", "ACTGMATTER", "matterActg");
            
            // Joins the BillingFormatCode table under the alias "bfc" and adds codeDescription and
            // taskBasedBilling.
            CommonModelMapV3.GetModelMap_ForJoinedTable<BillingFormatCodeModel>(uvm, viewSql, new BillingFormatCodeModel(), BillingFormatCode.Model.BillingFormatCodeModelMap.BillingFormatCodeModelMapToLorraTiaDB, new string[] { "codeDescription", "taskBasedBilling" }, "BillingFormatCode", "BILLINGFORMATCODE", "bfc");
            bool sensitiveDataFilterAdded = false;
            
            SelectGenerateWithPagingV3.GenerateSelect(selectStmt, viewSql, sensitiveDataFilterAdded, false);
            SelectGenerateWithPagingV3.GenerateFrom(selectStmt, viewSql);
            MatterModelMapV3.processFiltersOnCalcFields(uvm, paging, selectStmt);
            SelectGenerateWithPagingV3.GeneratePaging(selectStmt, viewSql, paging);
            DomainCommon.CreateRestrictionsAndWhereV3(uvm, viewSql, selectStmt, "pk");

            DataAccessLayer.Query.Common queryCommon = new DataAccessLayer.Query.Common(userConnection);
            string sql = selectStmt.GetSQL();
            var results = queryCommon.QueryAbacusDB(sql, selectStmt.paramList);
            // Rows are mapped by the MatterWithMatterExtModel mapper, which reads the joined
            // columns as well as the Matter columns.
            List<MatterWithMatterExtModel> modelList = MatterWithMatterExtModelMap.mapDBToMatterWithMatterExtModel(results);

            DataAccessLayer.Query.Common queryCommonRecordCount = new DataAccessLayer.Query.Common(userConnection);
            if (paging != null)
            {
                SelectGenerateWithPagingV3.GetRecordCount(selectStmt);
                int recordCount = queryCommonRecordCount.ScalarQueryAbacusDB<int>(selectStmt.GetSQL(), selectStmt.paramList);
                paging.totalRecordCount = recordCount;
            }
            // Calls the overload for extension models, which copies the timestamp fields through a
            // temporary MatterModel.
            processCalcFields(uvm, modelList);
            return modelList;
        }

        /// <summary>
        /// This function gets a list of Matter based on the uvm restrictions, paging restrictions
        /// </summary>
        /// <param name="uvm">The current user</param>
        /// <param name="paging">the paging restrictions</param>
        /// <returns>The list of Matter</returns>
        public List<MatterWithMatterExtModel> GetMattersWithOutMatterExtV3(UserViewModel uvm, Paging paging)
        {
            ConnectionInfo userConnection = manageUserViewModels.getUserConnectionInfo(uvm);
            SelectStmtV3 selectStmt = new SelectStmtV3();
            // The same as GetMattersWithMatterExtV3 except that no tables are joined, so only
            // Matter columns are selected. The rows are still mapped to MatterWithMatterExtModel.
            ViewSql viewSql = CommonModelMapV3.GetModelMap_ForModel<MatterModel>(uvm, "Matter", new MatterModel(), MatterModelMapV3.MatterModelMapToLorraTiaDB, MatterModelMapV3.GetSimpleFilterFieldList());

            bool sensitiveDataFilterAdded = false;
            
            SelectGenerateWithPagingV3.GenerateSelect(selectStmt, viewSql, sensitiveDataFilterAdded, false);
            SelectGenerateWithPagingV3.GenerateFrom(selectStmt, viewSql);
            MatterModelMapV3.processFiltersOnCalcFields(uvm, paging, selectStmt);
            SelectGenerateWithPagingV3.GeneratePaging(selectStmt, viewSql, paging);
            DomainCommon.CreateRestrictionsAndWhereV3(uvm, viewSql, selectStmt, "pk");

            DataAccessLayer.Query.Common queryCommon = new DataAccessLayer.Query.Common(userConnection);
            string sql = selectStmt.GetSQL();
            var results = queryCommon.QueryAbacusDB(sql, selectStmt.paramList);
            List<MatterWithMatterExtModel> modelList = MatterWithMatterExtModelMap.mapDBToMatterWithMatterExtModel(results);

            DataAccessLayer.Query.Common queryCommonRecordCount = new DataAccessLayer.Query.Common(userConnection);
            if (paging != null)
            {
                SelectGenerateWithPagingV3.GetRecordCount(selectStmt);
                int recordCount = queryCommonRecordCount.ScalarQueryAbacusDB<int>(selectStmt.GetSQL(), selectStmt.paramList);
                paging.totalRecordCount = recordCount;
            }

            processCalcFields(uvm, modelList);
            return modelList;
        }
        /// <summary>
        /// This function returns a default Matter.
        /// </summary>
        /// <param name="uvm">The current user</param>
        /// <returns>A default Matter with default values</returns>
        public MatterModel CreateDefaultMatterV3(UserViewModel uvm)
        {
            var defaultMatterModel = new MatterModel();
            // Fills the new model with the defaults for this user. The calculated fields are then
            // derived from whatever timeStamp those defaults leave.
            MatterModelMapV3.MapMatterDefaults(uvm, defaultMatterModel);
            processCalcField(uvm, defaultMatterModel);
            return defaultMatterModel;
        }

        /// <summary>
        /// This function returns an insert/update template for a Matter filled with default values.
        /// </summary>
        /// <param name="uvm">The current user</param>
        /// <returns>A Matter insert/update template with default values</returns>
        public MatterInsertUpdateModel GetInsertUpdateTemplateV3(UserViewModel uvm)
        {
            var defaultMatterModel = new MatterModel();
            MatterModelMapV3.MapMatterDefaults(uvm, defaultMatterModel);
            processCalcField(uvm, defaultMatterModel);

            // Wraps the defaulted model in the insert/update shape that clients send back to the
            // save methods.
            MatterInsertUpdateModel insertModel = new MatterInsertUpdateModel(defaultMatterModel);

            return insertModel;
        }

        /// <summary>
        /// This function saves a new Matter
        /// </summary>
        /// <param name="uvm">The current user</param>
        /// <param name="insertModel">The new Matter to save</param>
        /// <returns>The new Matter that is saved</returns>
        public MatterModel SaveMatterV3(UserViewModel uvm, MatterInsertUpdateModel insertModel, JSResponse<MatterModel> jsr)
        {
            ConnectionInfo userConnection = manageUserViewModels.getUserConnectionInfo(uvm);
            // Copies the client's insert model into a full MatterModel, which is what the
            // defaults, validation and insert mapping work on.
            MatterModel insertModelMatterModel4 = new MatterModel(insertModel);

            MatterModelMapV3.MapMatterDefaults(uvm, insertModelMatterModel4);
            // Stamps timeStamp with the current database time. Any timestamp sent by the client is
            // overwritten.
            unProcessCalcField(uvm, insertModel, insertModelMatterModel4);

            // When the company numbers matters automatically, caseNum is replaced with the next
            // identifier, and any value from the client is discarded.
            if (uvm.userCompany.autoIncrementMatterNumber == true)
            {
                // Reads the caseNum of the row with the highest pk, not the highest caseNum in the
                // table. For example, if pk 40 holds caseNum "A7" and pk 39 holds "A9", the next
                // number is derived from "A7". The SQL is built only from mapped names, so no
                // parameters are passed.
                string selectSQL = "Select " + MatterModelMapV3.MatterModelMapToLorraTiaDB["caseNum"] + 
                    " from " + MatterModelMapV3.currentTable.DBTableName +
                    " where " + MatterModelMapV3.MatterModelMapToLorraTiaDB["pk"] + 
                    " = (select max(" + MatterModelMapV3.MatterModelMapToLorraTiaDB["pk"] + ") from " + MatterModelMapV3.currentTable.DBTableName + ")";

                LorraTia.DataAccessLayer.Query.Common queryCommon = new DataAccessLayer.Query.Common(userConnection);
                string maxCaseNum = queryCommon.ScalarQueryAbacusDB<string>(selectSQL, null);

                // Runs before validation, so the validator sees the generated case number.
                insertModelMatterModel4.caseNum = ZalsaLixConvertedFunctions.AutoIncrementingIdentifier(maxCaseNum);
            }


            IValidateMatter validateMatter = new ValidateMatter();
            // Messages the validator records go into jsr. A failure throws, so nothing is written.
            if (!validateMatter.ValidateMatterSave_Insert<MatterModel>(uvm, insertModelMatterModel4, jsr))
            {
                throw new System.ArgumentException("Matter failed validation. ");
            }

            InsertStmt insertStmt = MatterModelMapV3.mapInsert(insertModelMatterModel4);
            LorraTia.DataAccessLayer.Commands.Common commonCommands = new DataAccessLayer.Commands.Common(userConnection);
            // Runs the insert and returns the uid of the new row. That uid drives FillNulls and
            // both reads below.
            string uid = commonCommands.InsertAbacusDBAndSetUid(insertStmt.GetSQL(), insertStmt.paramList, "U_ID3", MatterModelMapV3.currentTable);

            /* Call FillNulls() */
            IManageCommon manageCommon = new ManageCommon();
            // Runs after the insert and before the read-back, so the returned model includes any
            // values it fills in.
            bool resultFilled = manageCommon.FillNulls(uvm, MatterModelMapV3.currentTable, MatterModelMapV3.MatterModelMapToLorraTiaDB["uid"], uid);

            // Two lookups of the same uid: one with the user's restrictions and one without.
            MatterModel resultInsert = GetMatterByUIDV3(uvm, uid);
            MatterModel resultInsertNoRestrictions = GetMatterByUID_NoRestrictionsV3(uvm, uid);
            // When only the unrestricted lookup finds the row, the insert succeeded but the user
            // cannot see the record. A warning is set, and it replaces any existing entries in
            // jsr.error.
            if (resultInsert == null && resultInsertNoRestrictions != null)
            {
                jsr.error = new Dictionary<string, List<string>>();
                jsr.error.Add("Access Information", new List<string>() { "You added a record that you will not have access to." });
            }
            // Returns the unrestricted copy, so the caller still gets the saved record even if
            // they will not be able to read it later.
            return resultInsertNoRestrictions;
        }

        /// <summary>
        /// This function saves the updated Matter
        /// </summary>
        /// <param name="uvm">The current user</param>
        /// <param name="uid">The uid of the Matter to update</param>
        /// <param name="updateModel">The updated Matter to save</param>
        /// <returns>The updated Matter that was saved</returns>
        public MatterModel SaveMatterV3(UserViewModel uvm, string uid, MatterInsertUpdateModel updateModel, JSResponse<MatterModel> jsr)
        {
            ConnectionInfo userConnection = manageUserViewModels.getUserConnectionInfo(uvm);
            // Loaded with the user's restrictions, so a row the user cannot see counts as missing.
            // It is also passed to mapUpdate as the before-image.
            MatterModel existingRecordMatterModel = GetMatterByUIDV3(uvm, uid);
            MatterModel updateModelMatterModel = new MatterModel(updateModel);
            // The uid argument wins over any uid carried in the body.
            updateModelMatterModel.uid = uid;

            // Merges defaults using the existing record. The last argument is false here and true
            // in the PatchMatterV3 update overload.
            MatterModelMapV3.MapMatterDefaults(uvm, updateModelMatterModel, existingRecordMatterModel, false);
            unProcessCalcField(uvm, updateModel, updateModelMatterModel);

            // Covers both an unknown uid and a row hidden by restrictions, reporting each with the
            // same message.
            if (existingRecordMatterModel == null)
            {
                throw new System.ArgumentException("Matter Update failed validation.  No Matter was found with the supplied ID.  You may not have permission to update this item.");
            }

            
            IValidateMatter validateMatter = new ValidateMatter();
            // Uses the full-update validator. The patch overload uses
            // ValidateMatterSave_PatchUpdate instead.
            if (!validateMatter.ValidateMatterSave_Update<MatterModel>(uvm, updateModelMatterModel, jsr))
            {
                throw new System.ArgumentException("Matter failed validation. ");
            }

            // Both the new and the existing model are passed, so the update statement can be built
            // from the two states.
            UpdateStmt updateStmt = MatterModelMapV3.mapUpdate(updateModelMatterModel, existingRecordMatterModel);

            
            LorraTia.DataAccessLayer.Commands.Common commonCommands = new DataAccessLayer.Commands.Common(userConnection);
            bool resultUpdate = commonCommands.UpdateAbacusDBwParams(updateStmt.GetSQL(), updateStmt.paramList, MatterModelMapV3.currentTable);

            /* Call FillNulls() */
            IManageCommon manageCommon = new ManageCommon();
            // Fills remaining nulls on the updated row before it is read back.
            bool resultFilled = manageCommon.FillNulls(uvm, MatterModelMapV3.currentTable, MatterModelMapV3.MatterModelMapToLorraTiaDB["uid"], uid);

            // Read back with restrictions. If the update leaves the row outside the user's access,
            // this returns null and adds no access warning, unlike the insert methods.
            return GetMatterByUIDV3(uvm, uid);
            
        }

        /// <summary>
        /// This function saves a new Matter
        /// </summary>
        /// <param name="uvm">The current user</param>
        /// <param name="insertModel">The new Matter to save</param>
        /// <returns>The new Matter that is saved</returns>
        public MatterModel PatchMatterV3(UserViewModel uvm, MatterCustomFieldModel insertModel, JSResponse<MatterModel> jsr)
        {
            ConnectionInfo userConnection = manageUserViewModels.getUserConnectionInfo(uvm);
            // The cast selects the MatterModel constructor that takes a MatterInsertUpdateModel.
            MatterModel insertModelMatterModel4 = new MatterModel((MatterInsertUpdateModel)insertModel);

            MatterModelMapV3.MapMatterDefaults(uvm, insertModelMatterModel4);
            unProcessCalcField(uvm, insertModel, insertModelMatterModel4);

            // Uses the same highest-pk lookup as the insert overload of SaveMatterV3 to generate
            // the next case number.
            if (uvm.userCompany.autoIncrementMatterNumber == true)
            {
                string selectSQL = "Select " + MatterModelMapV3.MatterModelMapToLorraTiaDB["caseNum"] +
                    " from " + MatterModelMapV3.currentTable.DBTableName +
                    " where " + MatterModelMapV3.MatterModelMapToLorraTiaDB["pk"] +
                    " = (select max(" + MatterModelMapV3.MatterModelMapToLorraTiaDB["pk"] + ") from " + MatterModelMapV3.currentTable.DBTableName + ")";

                LorraTia.DataAccessLayer.Query.Common queryCommon = new DataAccessLayer.Query.Common(userConnection);
                string maxCaseNum = queryCommon.ScalarQueryAbacusDB<string>(selectSQL, null);

                insertModelMatterModel4.caseNum = ZalsaLixConvertedFunctions.AutoIncrementingIdentifier(maxCaseNum);
            }
            
            /* Validate Matter */
            bool validExtra = true;
            // User-defined fields are validated only when extras are present. Otherwise validExtra
            // stays true.
            if (insertModel.ContainsExtra)
            {
                IValidateLawDict validateLawDict = new ValidateLawDict();
                validExtra = validateLawDict.LawDictUserDefinedFieldsAreValid4<MatterModel>(uvm, MatterModelMapV3.currentTable.DBTableAlias, insertModel.Extra, jsr);
            }

            IValidateMatter validateMatter = new ValidateMatter();
            // Both validations have run before this check, so jsr can hold messages from each of
            // them. A failure in either one aborts the save.
            if (!validateMatter.ValidateMatterSave_Insert<MatterModel>(uvm, insertModelMatterModel4, jsr) || !validExtra)
            {
                throw new System.ArgumentException("Matter failed validation. ");
            }

            // Turns the model into a name-to-value dictionary so the user-defined fields can be
            // added beside the standard ones. Under the IDictionary contract, Add on an existing
            // key throws, so an Extra key that matches a model field name stops the save.
            var extraValues = ObjectUtils.ToDynamic(insertModelMatterModel4) as IDictionary<string, Object>;

            foreach (var item in insertModel.Extra)
            {
                extraValues.Add(item.Key, item.Value);
            }

            // This mapInsert overload takes the merged dictionary, the connection and the extras,
            // and builds one insert covering both standard and user-defined fields.
            InsertStmt insertStmt = MatterModelMapV3.mapInsert((object)extraValues, userConnection, insertModel.Extra);
            LorraTia.DataAccessLayer.Commands.Common commonCommands = new DataAccessLayer.Commands.Common(userConnection);
            // From here on, the steps match the insert overload of SaveMatterV3: insert,
            // FillNulls, two lookups and the access warning.
            string uid = commonCommands.InsertAbacusDBAndSetUid(insertStmt.GetSQL(), insertStmt.paramList, "U_ID3", MatterModelMapV3.currentTable);

            /* Call FillNulls() */
            IManageCommon manageCommon = new ManageCommon();
            bool resultFilled = manageCommon.FillNulls(uvm, MatterModelMapV3.currentTable, MatterModelMapV3.MatterModelMapToLorraTiaDB["uid"], uid);

            MatterModel resultInsert = GetMatterByUIDV3(uvm, uid);
            MatterModel resultInsertNoRestrictions = GetMatterByUID_NoRestrictionsV3(uvm, uid);
            if (resultInsert == null && resultInsertNoRestrictions != null)
            {
                jsr.error = new Dictionary<string, List<string>>();
                jsr.error.Add("Access Information", new List<string>() { "You added a record that you will not have access to." });
            }
            return resultInsertNoRestrictions;
        }

        /// <summary>
        /// This function saves the updated Matter
        /// </summary>
        /// <param name="uvm">The current user</param>
        /// <param name="uid">The uid of the Matter to update</param>
        /// <param name="updateModel">The updated Matter to save</param>
        /// <returns>The updated Matter that was saved</returns>
        public MatterModel PatchMatterV3(UserViewModel uvm, string uid, MatterCustomFieldModel updateModel, JSResponse<MatterModel> jsr)
        {
            ConnectionInfo userConnection = manageUserViewModels.getUserConnectionInfo(uvm);
            // Restricted lookup: a hidden row counts as missing, and it is the source for the
            // merge and the access copy below.
            MatterModel existingRecordMatterModel = GetMatterByUIDV3(uvm, uid);
            MatterModel updateModelMatterModel = new MatterModel((MatterInsertUpdateModel)updateModel);
            updateModelMatterModel.uid = uid;

            // Passes true as the last argument, where the full update in SaveMatterV3 passes
            // false.
            MatterModelMapV3.MapMatterDefaults(uvm, updateModelMatterModel, existingRecordMatterModel, true);
            unProcessCalcField(uvm, updateModel, updateModelMatterModel);

            // Checked before existingRecordMatterModel is read below, so the access copy always
            // has a record to read from.
            if (existingRecordMatterModel == null)
            {
                throw new System.ArgumentException("Matter Update failed validation.  No Matter was found with the supplied ID.  You may not have permission to update this item.");
            }

            /* Validate Matter */
            bool validExtra = true;
            if (updateModel.ContainsExtra)
            {
                IValidateLawDict validateLawDict = new ValidateLawDict();
                validExtra = validateLawDict.LawDictUserDefinedFieldsAreValid4<MatterModel>(uvm, MatterModelMapV3.currentTable.DBTableAlias, updateModel.Extra, jsr);
            }

            // A patch that turns on privateAccess without sending access keeps the stored access
            // value. For example, a body of privateAccess=true with no access is validated against
            // the record's current access.
            if (updateModelMatterModel.privateAccess == true && updateModelMatterModel.access == null)
            {
                updateModelMatterModel.access = existingRecordMatterModel.access;
            }

            IValidateMatter validateMatter = new ValidateMatter();
            // Patch updates use their own validator, ValidateMatterSave_PatchUpdate. A failure
            // there or in the user-defined fields throws before any write.
            if (!validateMatter.ValidateMatterSave_PatchUpdate<MatterModel>(uvm, updateModelMatterModel, jsr) || !validExtra)
            {
                throw new System.ArgumentException("Matter failed validation. ");
            }


            // The same merge as the patch insert: standard fields plus extras, and a duplicate key
            // throws.
            var extraValues = ObjectUtils.ToDynamic(updateModelMatterModel) as IDictionary<string, Object>;

            foreach (var item in updateModel.Extra)
            {
                extraValues.Add(item.Key, item.Value);
            }


            // Builds the update from the merged dictionary. Unlike SaveMatterV3, the existing
            // record is not passed to mapUpdate here.
            UpdateStmt updateStmt = MatterModelMapV3.mapUpdate((object)extraValues, userConnection, updateModel.Extra);
            
            LorraTia.DataAccessLayer.Commands.Common commonCommands = new DataAccessLayer.Commands.Common(userConnection);
            bool resultUpdate = commonCommands.UpdateAbacusDBwParams(updateStmt.GetSQL(), updateStmt.paramList, MatterModelMapV3.currentTable);

            /* Call FillNulls() */
            IManageCommon manageCommon = new ManageCommon();
            bool resultFilled = manageCommon.FillNulls(uvm, MatterModelMapV3.currentTable, MatterModelMapV3.MatterModelMapToLorraTiaDB["uid"], uid);

            // Read back with restrictions, so the result can be null if the patch hides the row
            // from the user.
            return GetMatterByUIDV3(uvm, uid);
        }

        /// <summary>
        /// This function removes the Matter from the database
        /// </summary>
        /// <param name="uvm">The current user</param>
        /// <param name="uid">The uid of the Matter to remove</param>
        /// <returns>True if the delete is successful</returns>
        public bool DeleteMatterV3(UserViewModel uvm, string uid)
        {
            ConnectionInfo userConnection = manageUserViewModels.getUserConnectionInfo(uvm);
            // The user can delete only a Matter that their restrictions let them read. Missing and
            // hidden rows raise the same exception.
            if (GetMatterByUIDV3(uvm, uid) == null)
            {
                throw new System.ArgumentException("Matter failed validation.  No Matter was found with the supplied ID.  You may not have permission to delete this item.");
            }

            // The delete statement is keyed only by uid. Access was checked by the lookup above.
            DeleteStmt deleteStmt = MatterModelMapV3.mapDelete(uid);
            LorraTia.DataAccessLayer.Commands.Common commonCommands = new DataAccessLayer.Commands.Common(userConnection);
            // Returns the result reported by the delete command.
            return commonCommands.DeleteFromAbacusDBwParams(deleteStmt.GetSQL(), deleteStmt.paramList, MatterModelMapV3.currentTable);
        }

        /// <summary>
        /// This function processes the calculated fields in a list of Matters
        /// </summary>
        /// <param name="uvm">The current user</param>
        /// <param name="newMatterList">the list of Matters</param>
        private void processCalcFields(UserViewModel uvm, List<MatterModel> newMatterList)
        {
            // An empty list does nothing. Each element goes through the single-model calculation.
            foreach (var newMatter in newMatterList)
            {
                processCalcField(uvm, newMatter);
            }
        }

        /// <summary>
        /// This function processes the calculated fields in a list of Matters with their extensions
        /// </summary>
        /// <param name="uvm">The current user</param>
        /// <param name="newMatterList">the list of Matters</param>
        private void processCalcFields(UserViewModel uvm, List<MatterWithMatterExtModel> newMatterList)
        {
            // The extension model is not a MatterModel, so its three timestamp fields are copied
            // into a temporary MatterModel, calculated there, and copied back.
            foreach (MatterWithMatterExtModel mmem in newMatterList)
            {
                // Only timeStamp is an input to processCalcField, but all three fields round-trip
                // so the write-back stays uniform.
                MatterModel newMatter = new MatterModel();
                newMatter.calcTimeStampLocal = mmem.calcTimeStampLocal;
                newMatter.calcTimeStampUTC = mmem.calcTimeStampUTC;
                newMatter.timeStamp = mmem.timeStamp;

                processCalcField(uvm, newMatter);

                // Copies back the values calculated on the temporary model.
                mmem.calcTimeStampLocal = newMatter.calcTimeStampLocal;
                mmem.calcTimeStampUTC = newMatter.calcTimeStampUTC;
                mmem.timeStamp = newMatter.timeStamp;
            }

            
        }

        /// <summary>
        /// This function processes the calculated field in the current Matter
        /// </summary>
        /// <param name="uvm">The current user</param>
        /// <param name="model">the current Matter</param>
        private void processCalcField(UserViewModel uvm, MatterModel model)
        {
            // A null model is skipped, which lets the single-record paths pass a result without
            // checking it first.
            if (model != null)
            {

                // Converts the stored timeStamp into a date using the same argument 3 that
                // unProcessCalcField uses when stamping. If the conversion yields no value, the
                // .Value on the next line throws InvalidOperationException.
                model.calcTimeStampLocal = DateUtils.ConvertCurrentTimestampToDate(model.timeStamp, 3);
                // UTC is the converted time plus the company's offset in minutes. For example, a
                // converted time of 10:00 with TimeZoneOffset_DbToUTC = 300 gives 15:00.
                model.calcTimeStampUTC = model.calcTimeStampLocal.Value.AddMinutes(uvm.userCompany.TimeZoneOffset_DbToUTC);

            }
        }
        /// <summary>
        /// The reverse of processCalcField for writes. It ignores any timestamp from the client and
        /// stamps the model with the current database-time timestamp, but only when an
        /// insert/update model was supplied; the target model itself is not null-checked.
        /// </summary>
        private void unProcessCalcField(UserViewModel uvm, MatterInsertUpdateModel insertUpdateModel, MatterModel model)
        {
            if (insertUpdateModel != null)
            {

                // Uses the same offset and argument 3 as processCalcField, so a record saved and
                // read straight back converts to about the current time.
                model.timeStamp = DateUtils.GetCurrentTimestamp_DBTime(uvm.userCompany.TimeZoneOffset_DbToUTC, 3);

            }
            
        }

    }
}
