/*
 * Builds parameterised SELECT statements for client-portal matter rows, runs them through the data
 * layer and returns each row as a string dictionary. Every query is assembled on one SelectStmtV3
 * by a fixed chain of generators: columns, optional user-defined columns, FROM, filters on
 * calculated fields, paging, then user restrictions and WHERE. In most methods, when a Paging
 * object exists, the same statement is then turned into a count query to fill
 * paging.totalRecordCount. processCalcField then adds timestamp fields to the rows. The
 * single-record lookups build a one-filter Paging and either delegate to the private detail query
 * or, for the unrestricted case-number lookup, run their own copy of it.
 */
using LorraTia.Common;
using LorraTia.Common.Models;
using LorraTia.DataAccessLayer.Common;
using LorraTia.DataAccessLayer.Commands;
using LorraTia.DataAccessLayer.Models;
using LorraTia.DataAccessLayer.Query;
using LorraTia.Domain.Common;
using LorraTia.Domain.Common.Validate;
using LorraTia.Domain.Contact.Model;
using LorraTia.Domain.Contact.Service;
using LorraTia.Domain.Matter.Model;
using LorraTia.Domain.User.Model;
using LorraTia.Domain.User.Service;
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace LorraTia.Domain.Matter.Service
{
    public class ManageMatterClientPortalViewModelV3 : IManageMatterClientPortalViewModelV3
    {
        /// <summary>
        /// Each instance creates its own helpers, and every query resolves its connection from the
        /// calling user through manageUserViewModels.
        /// </summary>
        private IManageUserViewModels manageUserViewModels = new ManageUserViewModels();
        private IValidatePaging validatePaging = new ValidatePaging();

        /// <summary>
        /// Returns one page of matter rows using the user-dependent model map, sets
        /// paging.totalRecordCount and adds calculated timestamps. Throws MissingFieldException
        /// when the validator rejects the paging input, before any SQL is built.
        /// </summary>
        public List<Dictionary<string, string>> GetMatterClientPortalViewModelV3(UserViewModel uvm, Paging paging, JSResponse<List<Dictionary<string, string>>> jsr)
        {
            var connInfo = manageUserViewModels.getUserConnectionInfo(uvm);

            var selectStmt = new SelectStmtV3();
            var modelMap = MatterClientPortalViewModelMapV3.GetModelMapV3(uvm);

            // if the parameters are not valid throw
            if (!(validatePaging.ValidatePagingInput<List<Dictionary<string, string>>>(uvm, modelMap, paging, jsr)))
            {
                throw new MissingFieldException();
            }

            bool includePagingFields = true;
            // Each generator appends to the same selectStmt, so the sequence below is shared by
            // every query method in this class.
            SelectGenerateWithPagingV3.GenerateSelect(selectStmt, modelMap, includePagingFields, false);
            SelectGenerateWithPagingV3.GenerateSelectForUserDefinedFields(selectStmt, modelMap, paging, jsr);
            SelectGenerateWithPagingV3.GenerateFrom(selectStmt, modelMap);
            MatterModelMapV3.processFiltersOnCalcFields(uvm, paging, selectStmt);
            SelectGenerateWithPagingV3.GeneratePaging(selectStmt, modelMap, paging);
            
            DomainCommon.CreateRestrictionsAndWhereV3(uvm, modelMap, selectStmt, "pk");

            var myCommon = new LorraTia.DataAccessLayer.Query.Common(connInfo);
            string sql = selectStmt.GetSQL();
            
            // The main query runs before GetRecordCount is applied, because the count step reuses
            // and changes this same statement.
            var taskList = myCommon.QueryAbacusDB(sql, selectStmt.paramList);

            //  Get the record count.
            var common = new LorraTia.DataAccessLayer.Query.Common(connInfo);
            // GetRecordCount is applied to selectStmt before its SQL is read again, and the scalar
            // query reuses the same parameter list. With no Paging object, no count is run.
            if (paging != null)
            {
                SelectGenerateWithPagingV3.GetRecordCount(selectStmt);
                int recordCount = common.ScalarQueryAbacusDB<Int32>(selectStmt.GetSQL(), selectStmt.paramList);

                // The total is written into the caller's Paging instance, which is how callers
                // receive it.
                paging.totalRecordCount = recordCount;
            }

            // Rows are changed in place after the count, so the count query is unaffected by the
            // added fields.
            processCalcField(uvm, taskList);

            return taskList;
        }

        /// <summary>
        /// Same flow as GetMatterClientPortalViewModelV3, but uses the map that includes matter
        /// extension fields, which takes no user. It skips paging validation and user-defined
        /// columns.
        /// </summary>
        public List<Dictionary<string, string>> GetMatterClientPortalViewModelwMatterExtV3(UserViewModel uvm, Paging paging)
        {
            var connInfo = manageUserViewModels.getUserConnectionInfo(uvm);

            var selectStmt = new SelectStmtV3();
            var modelMap = MatterClientPortalViewModelMapV3.GetModelMapwMatterExtV3();
            bool includePagingFields = true;

            SelectGenerateWithPagingV3.GenerateSelect(selectStmt, modelMap, includePagingFields, false);
            SelectGenerateWithPagingV3.GenerateFrom(selectStmt, modelMap);
            MatterModelMapV3.processFiltersOnCalcFields(uvm, paging, selectStmt);
            SelectGenerateWithPagingV3.GeneratePaging(selectStmt, modelMap, paging);

            DomainCommon.CreateRestrictionsAndWhereV3(uvm, modelMap, selectStmt, "pk");

            var myCommon = new LorraTia.DataAccessLayer.Query.Common(connInfo);
            string sql = selectStmt.GetSQL();

            var taskList = myCommon.QueryAbacusDB(sql, selectStmt.paramList);

            //  Get the record count.
            var common = new LorraTia.DataAccessLayer.Query.Common(connInfo);
            if (paging != null)
            {
                SelectGenerateWithPagingV3.GetRecordCount(selectStmt);
                int recordCount = common.ScalarQueryAbacusDB<Int32>(selectStmt.GetSQL(), selectStmt.paramList);

                paging.totalRecordCount = recordCount;
            }

            processCalcField(uvm, taskList);

            return taskList;
        }

        /// <summary>
        /// Builds the full filtered and restricted query, then narrows it with GetIDField to the
        /// matter uid column. It runs no count and no timestamp processing, so rows are returned as
        /// the database gives them.
        /// </summary>
        public List<Dictionary<string, string>> GetEventUidsV3(UserViewModel uvm, Paging paging, JSResponse<List<Dictionary<string, string>>> jsr = null)
        {
            var selectStmt = new SelectStmtV3();
            var connInfo = manageUserViewModels.getUserConnectionInfo(uvm);
            var modelMap = MatterClientPortalViewModelMapV3.GetModelMapV3(uvm);

            bool includePagingFields = true;
            SelectGenerateWithPagingV3.GenerateSelect(selectStmt, modelMap, includePagingFields, false);
            SelectGenerateWithPagingV3.GenerateSelectForUserDefinedFields(selectStmt, modelMap, paging, jsr);
            SelectGenerateWithPagingV3.GenerateFrom(selectStmt, modelMap);
            MatterModelMapV3.processFiltersOnCalcFields(uvm, paging, selectStmt);
            SelectGenerateWithPagingV3.GeneratePaging(selectStmt, modelMap, paging);
            DomainCommon.CreateRestrictionsAndWhereV3(uvm, modelMap, selectStmt, "pk");

            var myCommon = new LorraTia.DataAccessLayer.Query.Common(connInfo);


            // The alias comes from static state on MatterModelMapV3, so the uid column reference
            // depends on whatever table that holds when this line runs.
            string Alias = MatterModelMapV3.currentTable.DBTableAlias;
            string FieldName = MatterModelMapV3.MatterModelMapToLorraTiaDB["uid"];
            //note: mdb doesn't get table name in the field name.
            SelectGenerateWithPagingV3.GetIDField(selectStmt, "[" + Alias + "].[" + FieldName + "]");

            // GetIDField must run before GetSQL; otherwise the full column list would be returned.
            var taskList = myCommon.QueryAbacusDB(selectStmt.GetSQL(), selectStmt.paramList);

            return taskList;
        }

        /// <summary>
        /// Finds matters linked to a contact and marked for client-portal sharing. It does this
        /// through two parenthesised filters, the first carrying the AND connector that joins it to
        /// the second.
        /// </summary>
        public List<Dictionary<string, string>> GetMatterUCPVMByContactUidAndCpShareV3(UserViewModel uvm, string contactUid, JSResponse<List<Dictionary<string, string>>> jsr)
        {
            // A fresh Paging means no caller page settings apply, and the total count is set on
            // this local object only.
            var paging = new Paging();
            
            var rf1 = new complexFilter { fieldName = "xref_contactuid", operation = "=", filterValue = contactUid, openParen = true, closeParen = true, connector = "AND", caseSensitive = true };
            // The share flag is compared as the string "true", matching the string-valued filters
            // used throughout.
            var rf2 = new complexFilter { fieldName = "xref_cpShare", operation = "=", filterValue = "true", openParen = true, closeParen = true, caseSensitive = true };

            // A new Paging may have no filter list, so one is created before adding.
            if (paging.complexFilters == null) paging.complexFilters = new List<complexFilter>();

            paging.complexFilters.Add(rf1);
            paging.complexFilters.Add(rf2);

            return GetMatterClientPortalViewModelDetailV3(uvm, paging, jsr);
        }

        /// <summary>
        /// Returns the first matter whose uid matches, or null when no row comes back.
        /// </summary>
        public Dictionary<string, string> GetMatterClientPortalViewModelByUidV3(UserViewModel uvm, string matterUid, JSResponse<Dictionary<string, string>> jsr)
        {
            var paging = new Paging();

            var rf1 = new complexFilter { fieldName = "uid", operation = "=", filterValue = matterUid, openParen = true, closeParen = true, caseSensitive = true };

            if (paging.complexFilters == null) paging.complexFilters = new List<complexFilter>();

            paging.complexFilters.Add(rf1);
            // The detail query is typed for list responses, so a list-typed response is used
            // internally. Its error, paging and success values are copied into the caller's jsr
            // afterwards.
            JSResponse<List<Dictionary<string, string>>> jsrMatter = new JSResponse<List<Dictionary<string, string>>>();
            var res = GetMatterClientPortalViewModelDetailV3(uvm, paging, jsrMatter).FirstOrDefault();

            // This copy is skipped if the detail query throws on invalid input, leaving jsr
            // unchanged.
            jsr.error = jsrMatter.error;
            jsr.paging = jsrMatter.paging;
            jsr.success = jsrMatter.success;

            return res;
        }

        /// <summary>
        /// Same as the uid lookup but matches caseNum. When several matters share a case number,
        /// only the first returned row is kept.
        /// </summary>
        public Dictionary<string, string> GetMatterClientPortalViewModelByCasenumV3(UserViewModel uvm, string casenum, JSResponse<Dictionary<string, string>> jsr)
        {
            var paging = new Paging();

            var rf1 = new complexFilter { fieldName = "caseNum", operation = "=", filterValue = casenum, openParen = true, closeParen = true, caseSensitive = true };

            if (paging.complexFilters == null) paging.complexFilters = new List<complexFilter>();

            paging.complexFilters.Add(rf1);
            JSResponse<List<Dictionary<string, string>>> jsrMatter = new JSResponse<List<Dictionary<string, string>>>();
            var res = GetMatterClientPortalViewModelDetailV3(uvm, paging, jsrMatter).FirstOrDefault();

            jsr.error = jsrMatter.error;
            jsr.paging = jsrMatter.paging;
            jsr.success = jsrMatter.success;

            return res;
        }

        /// <summary>
        /// Same caseNum lookup as above, inlined so it can call the CreateRestrictionsAndWhereV3
        /// overload with two false flags instead of the one used by the detail query.
        /// </summary>
        public Dictionary<string, string> GetMatterClientPortalViewModelByCasenum_NoRestrictionsV3(UserViewModel uvm, string casenum, JSResponse<Dictionary<string, string>> jsr)
        {
            var paging = new Paging();
            var connInfo = manageUserViewModels.getUserConnectionInfo(uvm);
            var selectStmt = new SelectStmtV3();

            var rf1 = new complexFilter { fieldName = "caseNum", operation = "=", filterValue = casenum, openParen = true, closeParen = true, caseSensitive = true };
            if (paging.complexFilters == null) paging.complexFilters = new List<complexFilter>();
            paging.complexFilters.Add(rf1);

            var modelMap = MatterClientPortalViewModelMapV3.GetModelMap_ForDetailV3();

            // if the parameters are not valid throw
            if (!(validatePaging.ValidatePagingInput<Dictionary<string, string>>(uvm, modelMap, paging, jsr)))
            {
                throw new MissingFieldException();
            }

            bool includePagingFields = true;
            SelectGenerateWithPagingV3.GenerateSelect(selectStmt, modelMap, includePagingFields, false);

            // User-defined field generation writes to a throwaway response, so nothing from it
            // reaches the caller's jsr.
            JSResponse<List<Dictionary<string, string>>> jsInternalUdfList = new JSResponse<List<Dictionary<string, string>>>();
            SelectGenerateWithPagingV3.GenerateSelectForUserDefinedFields(selectStmt, modelMap, paging, jsInternalUdfList);
            SelectGenerateWithPagingV3.GenerateFrom(selectStmt, modelMap);
            MatterModelMapV3.processFiltersOnCalcFields(uvm, paging, selectStmt);
            SelectGenerateWithPagingV3.GeneratePaging(selectStmt, modelMap, paging);

            DomainCommon.CreateRestrictionsAndWhereV3(uvm, modelMap, selectStmt, false, false, "pk");

            var myCommon = new LorraTia.DataAccessLayer.Query.Common(connInfo);
            string sql = selectStmt.GetSQL();

            var matterList = myCommon.QueryAbacusDB(sql, selectStmt.paramList);

            //  Get the record count.
            var common = new LorraTia.DataAccessLayer.Query.Common(connInfo);
            if (paging != null)
            {
                SelectGenerateWithPagingV3.GetRecordCount(selectStmt);
                int recordCount = common.ScalarQueryAbacusDB<Int32>(selectStmt.GetSQL(), selectStmt.paramList);

                paging.totalRecordCount = recordCount;
            }

            processCalcField(uvm, matterList);

            // Returns null when no matter matches.
            return matterList.FirstOrDefault();
        }

        //---- private methods
        private List<Dictionary<string, string>> GetMatterClientPortalViewModelDetailV3(UserViewModel uvm, Paging paging, JSResponse<List<Dictionary<string, string>>> jsr)
        {
            var connInfo = manageUserViewModels.getUserConnectionInfo(uvm);

            var selectStmt = new SelectStmtV3();
            var modelMap = MatterClientPortalViewModelMapV3.GetModelMap_ForDetailV3();

            // if the parameters are not valid throw
            if (!(validatePaging.ValidatePagingInput<List<Dictionary<string, string>>>(uvm, modelMap, paging, jsr)))
            {
                throw new MissingFieldException();
            }

            bool includePagingFields = true;
            SelectGenerateWithPagingV3.GenerateSelect(selectStmt, modelMap, includePagingFields, false);
            SelectGenerateWithPagingV3.GenerateSelectForUserDefinedFields(selectStmt, modelMap, paging, jsr);
            SelectGenerateWithPagingV3.GenerateFrom(selectStmt, modelMap);
            MatterModelMapV3.processFiltersOnCalcFields(uvm, paging, selectStmt);
            SelectGenerateWithPagingV3.GeneratePaging(selectStmt, modelMap, paging);
            DomainCommon.CreateRestrictionsAndWhereV3(uvm, modelMap, selectStmt, "pk");

            var myCommon = new LorraTia.DataAccessLayer.Query.Common(connInfo);
            string sql = selectStmt.GetSQL();

            var matterList = myCommon.QueryAbacusDB(sql, selectStmt.paramList);

            //  Get the record count.
            var common = new LorraTia.DataAccessLayer.Query.Common(connInfo);
            if (paging != null)
            {
                SelectGenerateWithPagingV3.GetRecordCount(selectStmt);
                int recordCount = common.ScalarQueryAbacusDB<Int32>(selectStmt.GetSQL(), selectStmt.paramList);

                paging.totalRecordCount = recordCount;
            }

            processCalcField(uvm, matterList);

            return matterList;
        }

        /// <summary>
        /// For each row, converts the raw timeStamp column with DateUtils into a local date string,
        /// then parses that string back and adds the company's DB-to-UTC minute offset. For
        /// example, 10:00 local with an offset of 300 gives 15:00 UTC. A row without a timeStamp
        /// key makes the dictionary indexer throw KeyNotFoundException.
        /// </summary>
        private void processCalcField(UserViewModel uvm, List<Dictionary<string, string>> tableList)
        {
            foreach (var task in tableList)
            {
                task["calcTimeStampLocal"] = DateUtils.ConvertCurrentTimestampToDate(task["timeStamp"], 3).ToString();
                // The round trip goes through ToString and DateTime.Parse, so both use the current
                // culture's date format. A negative offset moves the UTC value earlier.
                task["calcTimeStampUTC"] = DateTime.Parse(task["calcTimeStampLocal"]).AddMinutes(uvm.userCompany.TimeZoneOffset_DbToUTC).ToString();  
            }                
        }
    }
}
