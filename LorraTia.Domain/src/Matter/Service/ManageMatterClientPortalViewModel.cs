/*
 * Builds and runs parameterized SELECT queries that return client-portal matter rows as string
 * dictionaries, one per row keyed by column name. Each query method works on a fresh SelectStmt in
 * the same order: choose a column map, validate the paging input against it where required,
 * generate the select list and from clause, add user restrictions and paging, then run the SQL on
 * the user's connection. Every result list then passes through processCalcField, which adds local
 * and UTC timestamp columns to each row. The uid, case-number and contact lookups put their
 * filters into a new Paging and reuse the private detail query, while the unrestricted case-number
 * lookup repeats that query without user restrictions.
 */
using LorraTia.Common.Models;
using LorraTia.DataAccessLayer.Common;
using LorraTia.DataAccessLayer.Models;
using LorraTia.DataAccessLayer.Query;
using LorraTia.Domain.Common;
using LorraTia.Domain.Common.Validate;
using LorraTia.Domain.Matter.Model;
using LorraTia.Domain.User.Model;
using LorraTia.Domain.User.Service;
using System;
using System.Linq;
using System.Collections.Generic;
using LorraTia.Common;
using LorraTia.DataAccessLayer.Commands;

namespace LorraTia.Domain.Matter.Service
{
    public class ManageMatterClientPortalViewModel : IManageMatterClientPortalViewModel
    {
        public List<Dictionary<string, string>> GetMatterClientPortalViewModel(UserViewModel uvm, Paging paging, JSResponse<List<Dictionary<string, string>>> jsr)
        {
            SelectStmt selectStmt = new SelectStmt();
            ConnectionInfo connectionInfo = manageUserViewModels.getUserConnectionInfo(uvm);

            var viewSqlMap = MatterClientPortalViewModelMap.GetModelMap();

            //Validate Sorting and Filter
            if (!validatePaging.ValidatePagingInput(uvm, viewSqlMap, paging, jsr))
            {
                // Invalid sort or filter input stops the method here, before any SQL is built or
                // run.
                throw new MissingFieldException();
            }

            SelectGenerateWithPaging.GenerateSelect(selectStmt, viewSqlMap);
            SelectGenerateWithPaging.GenerateSelectForUserDefinedFields(selectStmt, viewSqlMap, paging, jsr, connectionInfo);
            // Adds two display-name columns from the trimmed XREF_NAMES first and last names, e.g.
            // first "Ann " and last " Lee" give "Ann Lee" and "Lee, Ann". It is appended after the
            // generated columns and before GenerateFrom so it lands in the select list, and the
            // query depends on the from clause exposing the XREF_NAMES alias.
            selectStmt.Select += ", CONCAT(trim(XREF_NAMES.first) , ' ' , trim(XREF_NAMES.last)) as firstNamelastName, CONCAT(trim(XREF_NAMES.last) , ', ' , trim(XREF_NAMES.first)) as lastNameFirstName";
            SelectGenerateWithPaging.GenerateFrom(selectStmt, viewSqlMap);
            // Adds the user's row restrictions keyed on the map's "pk" field; the _NoRestrictions
            // lookup is the one query in this class that leaves this step out.
            DomainCommon.CreateRestrictions(uvm, viewSqlMap, selectStmt, "pk");
            // Filters on calculated fields are built into a separate statement, which
            // GeneratePaging receives alongside the main one.
            SelectStmt calcFieldsSS = MatterModelMap.processFiltersOnCalcFields(uvm, paging);
            SelectGenerateWithPaging.GeneratePaging(selectStmt, viewSqlMap, calcFieldsSS, paging);

            LorraTia.DataAccessLayer.Query.Common qc = new LorraTia.DataAccessLayer.Query.Common(connectionInfo);

            // The page SQL is captured here because GetRecordCount below reworks the same
            // selectStmt and GetSQL is called on it again for the count.
            string sql = selectStmt.GetSQL();

            List<Dictionary<string, string>> queryResult = qc.QueryAbacusDB(sql, selectStmt.paramList);
            processCalcField(uvm, queryResult);

            if (paging != null)
            {
                SelectGenerateWithPaging.GetRecordCount(selectStmt);
                // The count query binds the same paramList, so it uses the same filter values as
                // the page query.
                int totalcount = qc.ScalarQueryAbacusDB<int>(selectStmt.GetSQL(), selectStmt.paramList);
                paging.totalRecordCount = totalcount;
            }

            return queryResult;            
        }
        /// <summary>
        /// Variant over the map that includes matter extension columns; unlike the method above it
        /// does no paging validation and adds no user-defined field columns.
        /// </summary>
        public List<Dictionary<string, string>> GetMatterClientPortalViewModelwMatterExt(UserViewModel uvm, Paging paging)
        { 
            SelectStmt selectStmt = new SelectStmt();
            ConnectionInfo connectionInfo = manageUserViewModels.getUserConnectionInfo(uvm);

            var viewSqlMap = MatterClientPortalViewModelMap.GetModelMapwMatterExt();

            SelectGenerateWithPaging.GenerateSelect(selectStmt, viewSqlMap);
            selectStmt.Select += ", CONCAT(trim(XREF_NAMES.first) , ' ' , trim(XREF_NAMES.last)) as firstNamelastName, CONCAT(trim(XREF_NAMES.last) , ', ' , trim(XREF_NAMES.first)) as lastNameFirstName";
            SelectGenerateWithPaging.GenerateFrom(selectStmt, viewSqlMap);
            DomainCommon.CreateRestrictions(uvm, viewSqlMap, selectStmt, "pk");
            SelectStmt calcFieldsSS = MatterModelMap.processFiltersOnCalcFields(uvm, paging);
            SelectGenerateWithPaging.GeneratePaging(selectStmt, viewSqlMap, calcFieldsSS, paging);

            LorraTia.DataAccessLayer.Query.Common qc = new LorraTia.DataAccessLayer.Query.Common(connectionInfo);

            string sql = selectStmt.GetSQL();

            List<Dictionary<string, string>> queryResult = qc.QueryAbacusDB(sql, selectStmt.paramList);
            processCalcField(uvm, queryResult);

            if (paging != null)
            {
                SelectGenerateWithPaging.GetRecordCount(selectStmt);
                int totalcount = qc.ScalarQueryAbacusDB<int>(selectStmt.GetSQL(), selectStmt.paramList);
                paging.totalRecordCount = totalcount;
            }

            return queryResult;
        }
        /// <summary>
        /// Returns every detail row for one contact whose client-portal share flag is true, with no
        /// record count.
        /// </summary>
        public List<Dictionary<string, string>> GetMatterUCPVMByContactUidAndCpShare(UserViewModel uvm, string contactUid, JSResponse<List<Dictionary<string, string>>> jsr)
        {
            Paging paging = new Paging();

            //Filter for contact uid
            complexFilter cf = new complexFilter
            {

                fieldName = "xref_contactuid",
                operation = "=",
                filterValue = contactUid,
                openParen = true,
                closeParen = true,
                connector = "AND",
                caseSensitive = true
            };

            //Filter for cpshare
            complexFilter cf2 = new complexFilter
            {

                fieldName = "xref_cpShare",
                operation = "=",
                filterValue = "true",
                openParen = true,
                closeParen = true,
                caseSensitive = true
            };

            // Covers a new Paging whose complexFilters list is still unset.
            if (paging.complexFilters == null) paging.complexFilters = new List<complexFilter>();

            paging.complexFilters.Add(cf);
            paging.complexFilters.Add(cf2);

            return GetMatterClientPortalViewModelDetail(uvm, paging, jsr);
        }
        public Dictionary<string, string> GetMatterClientPortalViewModelByUid(UserViewModel uvm, string matterUid, JSResponse<Dictionary<string, string>> jsr)
        {
            Paging paging = new Paging();

            complexFilter cf = new complexFilter
            {

                fieldName = "uid",
                operation = "=",
                filterValue = matterUid,
                openParen = true,
                closeParen = true,
                caseSensitive = true
            };

            if (paging.complexFilters == null) paging.complexFilters = new List<complexFilter>();

            paging.complexFilters.Add(cf);

            // The detail query takes a list-typed response, so a local one is used and its error,
            // paging and success values are copied back into the caller's single-row jsr.
            JSResponse<List<Dictionary<string, string>>> jsr1 = new JSResponse<List<Dictionary<string, string>>>();
            // FirstOrDefault yields null when no matter has that uid; any further matching rows
            // are dropped.
            Dictionary<string, string> matterVM = GetMatterClientPortalViewModelDetail(uvm, paging, jsr1).FirstOrDefault();
            jsr.error = jsr1.error;
            jsr.paging = jsr1.paging;
            jsr.success = jsr1.success;

            return matterVM;
        }

        /// <summary>
        /// Same single-row lookup as by uid, filtering on caseNum instead.
        /// </summary>
        public Dictionary<string, string> GetMatterClientPortalViewModelByCasenum(UserViewModel uvm, string casenum, JSResponse<Dictionary<string, string>> jsr)
        {
            Paging paging = new Paging();

            complexFilter cf = new complexFilter
            {

                fieldName = "caseNum",
                operation = "=",
                filterValue = casenum,
                openParen = true,
                closeParen = true,
                caseSensitive = true
            };

            if (paging.complexFilters == null) paging.complexFilters = new List<complexFilter>();

            paging.complexFilters.Add(cf);

            JSResponse<List<Dictionary<string, string>>> jsr1 = new JSResponse<List<Dictionary<string, string>>>();
            Dictionary<string, string> matterVM = GetMatterClientPortalViewModelDetail(uvm, paging, jsr1).FirstOrDefault();
            jsr.error = jsr1.error;
            jsr.paging = jsr1.paging;
            jsr.success = jsr1.success;

            return matterVM;
        }

        /// <summary>
        /// Repeats the detail query for one case number but never calls CreateRestrictions, so the
        /// user's row restrictions are not applied; it also returns no record count.
        /// </summary>
        public Dictionary<string, string> GetMatterClientPortalViewModelByCasenum_NoRestrictions(UserViewModel uvm, string casenum, JSResponse<Dictionary<string, string>> jsr)
        {
            Paging paging = new Paging();

            complexFilter cf = new complexFilter
            {

                fieldName = "caseNum",
                operation = "=",
                filterValue = casenum,
                openParen = true,
                closeParen = true,
                caseSensitive = true
            };

            if (paging.complexFilters == null) paging.complexFilters = new List<complexFilter>();

            paging.complexFilters.Add(cf);

            SelectStmt selectStmt = new SelectStmt();
            ConnectionInfo connectionInfo = manageUserViewModels.getUserConnectionInfo(uvm);

            var viewSqlMap = MatterClientPortalViewModelMap.GetModelMap_ForDetail();

            //Validate Sorting and Filter
            if (!validatePaging.ValidatePagingInput(uvm, viewSqlMap, paging, jsr))
            {
                throw new MissingFieldException();
            }

            SelectGenerateWithPaging.GenerateSelect(selectStmt, viewSqlMap);
            JSResponse<List<Dictionary<string, string>>> jsr1 = new JSResponse<List<Dictionary<string, string>>>();
            // User-defined field generation reports into this local list-typed response, which is
            // not copied back into jsr.
            SelectGenerateWithPaging.GenerateSelectForUserDefinedFields(selectStmt, viewSqlMap, paging, jsr1, connectionInfo);
            SelectGenerateWithPaging.GenerateFrom(selectStmt, viewSqlMap);
            SelectStmt calcFieldsSS = MatterModelMap.processFiltersOnCalcFields(uvm, paging);
            SelectGenerateWithPaging.GeneratePaging(selectStmt, viewSqlMap, calcFieldsSS, paging);

            LorraTia.DataAccessLayer.Query.Common qc = new LorraTia.DataAccessLayer.Query.Common(connectionInfo);

            string sql = selectStmt.GetSQL();

            List<Dictionary<string, string>> queryResult = qc.QueryAbacusDB(sql, selectStmt.paramList);
            processCalcField(uvm, queryResult);
            Dictionary<string, string> matterVM = queryResult.FirstOrDefault();

            return matterVM;
        }

        /// <summary>
        /// Shared query behind the uid, case-number and contact lookups: it uses the detail column
        /// map, applies validation and user restrictions, and returns all matching rows without
        /// counting them.
        /// </summary>
        private List<Dictionary<string, string>> GetMatterClientPortalViewModelDetail(UserViewModel uvm, Paging paging, JSResponse<List<Dictionary<string, string>>> jsr)
        {
            SelectStmt selectStmt = new SelectStmt();
            ConnectionInfo connectionInfo = manageUserViewModels.getUserConnectionInfo(uvm);

            var viewSqlMap = MatterClientPortalViewModelMap.GetModelMap_ForDetail();

            //Validate Sorting and Filter
            if (!validatePaging.ValidatePagingInput(uvm, viewSqlMap, paging, jsr))
            {
                throw new MissingFieldException();
            }

            SelectGenerateWithPaging.GenerateSelect(selectStmt, viewSqlMap);
            SelectGenerateWithPaging.GenerateSelectForUserDefinedFields(selectStmt, viewSqlMap, paging, jsr, connectionInfo);
            SelectGenerateWithPaging.GenerateFrom(selectStmt, viewSqlMap);
            DomainCommon.CreateRestrictions(uvm, viewSqlMap, selectStmt, "pk");
            SelectStmt calcFieldsSS = MatterModelMap.processFiltersOnCalcFields(uvm, paging);
            SelectGenerateWithPaging.GeneratePaging(selectStmt, viewSqlMap, calcFieldsSS, paging);

            LorraTia.DataAccessLayer.Query.Common qc = new LorraTia.DataAccessLayer.Query.Common(connectionInfo);

            string sql = selectStmt.GetSQL();

            List<Dictionary<string, string>> queryResult = qc.QueryAbacusDB(sql, selectStmt.paramList);
            processCalcField(uvm, queryResult);

            return queryResult;
        }

        /// <summary>
        /// Adds the two computed columns to each row in place. An empty list is left unchanged, and
        /// a row without a "timeStamp" key makes the dictionary indexer throw KeyNotFoundException.
        /// </summary>
        private void processCalcField(UserViewModel uvm, List<Dictionary<string, string>> tableList)
        {
            foreach (Dictionary<string, string> row in tableList)
            {
                row["calcTimeStampLocal"] = DateUtils.ConvertCurrentTimestampToDate(row["timeStamp"], 3).ToString();
                // The local value is parsed back from its string form and shifted by the company's
                // database-to-UTC offset in minutes, e.g. 10:00 with an offset of 300 becomes
                // 15:00 the same day.
                row["calcTimeStampUTC"] = DateTime.Parse(row["calcTimeStampLocal"]).AddMinutes(uvm.userCompany.TimeZoneOffset_DbToUTC).ToString();
            }
        }

        /// <summary>
        /// Per-instance helpers used by every query method: one resolves the user's database
        /// connection, the other checks sort and filter input against a column map.
        /// </summary>
        IManageUserViewModels manageUserViewModels = new ManageUserViewModels();
        IValidatePaging validatePaging = new ValidatePaging();

        
    }
}
