/*
 * Builds and runs SQL queries for contact client-portal views, then fills in calculated name and
 * timestamp columns on every returned row. Each query is assembled in one SelectStmt from a
 * ViewSql model map in a fixed order: select list, calculated-column placeholders, optional
 * user-defined fields, FROM, user restrictions, then filters and paging. The user's connection
 * info comes from the ManageUserViewModels field. List methods run a second count query when
 * paging is given. Single-contact lookups add one case-sensitive equality filter and go through
 * the shared detail query, except the _NoRestrictions variant, which builds its own query without
 * restrictions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LorraTia.DataAccessLayer.Common;
using LorraTia.Common.Models;
using LorraTia.Domain.User.Model;
using LorraTia.Domain.Contact.Model;
using LorraTia.Domain.Common;
using LorraTia.Domain.Matter.Model;
using LorraTia.Domain.Matter.Service;
using LorraTia.DataAccessLayer.Query;
using LorraTia.Domain.User.Service;
using LorraTia.Common;
using LorraTia.DataAccessLayer.Models;

namespace LorraTia.Domain.Contact.Service
{
    public class ManageContactClientPortalViewModel : IManageContactClientPortalViewModel
    {
        /// <summary>
        /// Used only to resolve the ConnectionInfo for the calling user; each public method asks it
        /// again.
        /// </summary>
        private IManageUserViewModels manageUserViewModels = new ManageUserViewModels();

        /// <summary>
        /// Returns one page of contacts as column-name to value dictionaries; when paging is
        /// non-null it also writes the total match count into paging.totalRecordCount.
        /// </summary>
        public List<Dictionary<string, string>> GetContactClientPortalViewModelwMultiTablePaging(UserViewModel uvm, Paging paging, JSResponse<List<Dictionary<string, string>>> jsr)
        {
            SelectStmt ss = new SelectStmt();
            ConnectionInfo ci = manageUserViewModels.getUserConnectionInfo(uvm);

            ViewSql vs = ContactClientPortalViewModelMap.GetModelMap_ForList();
            SelectGenerateWithPaging.GenerateSelect(ss, vs);
            // Empty placeholder columns reserve the calculated fields in the result set;
            // processCalcField overwrites their values after the query runs.
            ss.Select += ", '' as calcFirstNameLastName, '' as calcLastNameFirstName, '' as calcTimeStampLocal, '' as calcTimeStampUTC ";
            // Called after the base select and placeholders so that user-defined field columns are
            // appended to the same select list; it also gets jsr and the connection.
            SelectGenerateWithPaging.GenerateSelectForUserDefinedFields(ss, vs, paging, jsr, ci);
            SelectGenerateWithPaging.GenerateFrom(ss, vs);

            // Adds the user's restriction clauses to the WHERE part; the "pk" argument is handed
            // through to CreateRestrictions unchanged.
            DomainCommon.CreateRestrictions(uvm, vs, ss, "pk");

            // Filters on calculated fields are built into a separate statement and passed to
            // GeneratePaging together with the main one.
            SelectStmt selectStmt = ContactModelMap.processFiltersOnCalcFields(uvm, paging);
            SelectGenerateWithPaging.GeneratePaging(ss, vs, selectStmt, paging);
            LorraTia.DataAccessLayer.Query.Common dalc = new LorraTia.DataAccessLayer.Query.Common(ci);
            var query = ss.GetSQL();
            List<Dictionary<string, string>> TableList = dalc.QueryAbacusDB(query, ss.paramList);
            processCalcField(uvm, TableList);

            // GetRecordCount rewrites ss in place, so the page query must already have been read
            // from it; the count query reuses the same parameter list.
            if (paging != null)
            {
                SelectGenerateWithPaging.GetRecordCount(ss);
                int recordCount = dalc.ScalarQueryAbacusDB<int>(ss.GetSQL(), ss.paramList);
                paging.totalRecordCount = recordCount;
            }

            return TableList;
        }

        /// <summary>
        /// Same pipeline as the list query but with the Oladdin model map; passing
        /// useLawQueryRestrictions = false leaves only the contact restriction SQL out of this
        /// query.
        /// </summary>
        public List<Dictionary<string, string>> GetContactOladdinViewModelwPaging(UserViewModel uvm, Paging paging, JSResponse<List<Dictionary<string, string>>> jsr, bool useLawQueryRestrictions = true)
        {
            SelectStmt ss = new SelectStmt();
            ConnectionInfo ci = manageUserViewModels.getUserConnectionInfo(uvm);

            ViewSql vs = ContactClientPortalViewModelMap.GetModelMap_ForOladdin();
            SelectGenerateWithPaging.GenerateSelect(ss, vs);
            ss.Select += ", '' as calcFirstNameLastName, '' as calcLastNameFirstName, '' as calcTimeStampLocal, '' as calcTimeStampUTC ";
            SelectGenerateWithPaging.GenerateSelectForUserDefinedFields(ss, vs, paging, jsr, ci);
            SelectGenerateWithPaging.GenerateFrom(ss, vs);

            // The restriction lives on the shared UserViewModel, so it is cleared only around
            // CreateRestrictions and put back right after, keeping later queries on the same uvm
            // restricted.
            var savedRestrictions = "";
            if (!useLawQueryRestrictions)
            {
                savedRestrictions = uvm.restrictions.contactRestrictionSQL;
                uvm.restrictions.contactRestrictionSQL = null;
            }

            DomainCommon.CreateRestrictions(uvm, vs, ss, "pk");

            if (!useLawQueryRestrictions)
            {
                uvm.restrictions.contactRestrictionSQL = savedRestrictions;
            }

            SelectStmt selectStmt = ContactModelMap.processFiltersOnCalcFields(uvm, paging);
            SelectGenerateWithPaging.GeneratePaging(ss, vs, selectStmt, paging);
            LorraTia.DataAccessLayer.Query.Common dalc = new LorraTia.DataAccessLayer.Query.Common(ci);
            var query = ss.GetSQL();
            List<Dictionary<string, string>> TableList = dalc.QueryAbacusDB(query, ss.paramList);
            processCalcField(uvm, TableList);

            if (paging != null)
            {
                SelectGenerateWithPaging.GetRecordCount(ss);
                int recordCount = dalc.ScalarQueryAbacusDB<int>(ss.GetSQL(), ss.paramList);
                paging.totalRecordCount = recordCount;
            }

            return TableList;
        }

        /// <summary>
        /// Looks up one contact by uid with an exact, case-sensitive match; returns null when no
        /// row matches, including when the user's restrictions hide it.
        /// </summary>
        public Dictionary<string, string> GetContactClientPortalViewModelByUid(UserViewModel uvm, string contactUid)
        {
            Paging paging = new Paging();
            var usernameFilter = new complexFilter { fieldName = "uid", operation = "=", filterValue = contactUid, openParen = true, closeParen = true, caseSensitive = true };
            // Guards against a Paging whose constructor leaves complexFilters null.
            if (paging.complexFilters == null) paging.complexFilters = new List<complexFilter>();
            paging.complexFilters.Add(usernameFilter);

            JSResponse<List<Dictionary<string, string>>> jsr = new JSResponse<List<Dictionary<string, string>>>();
            return GetContactClientPortalViewModelDetail(uvm, paging, jsr).FirstOrDefault();
        }
        /// <summary>
        /// Page size 1 and page 1 return the first contact in the default paging order, or null
        /// when the user can see no contacts.
        /// </summary>
        public Dictionary<string, string> GetContactClientPortalViewModelFirstContact(UserViewModel uvm)
        {
            Paging paging = new Paging();
            paging.recordsPerPage = 1;
            paging.pageNum = 1;
            JSResponse<List<Dictionary<string, string>>> jsr = new JSResponse<List<Dictionary<string, string>>>();
            return GetContactClientPortalViewModelDetail(uvm, paging, jsr).FirstOrDefault();
        }
        /// <summary>
        /// Detail query shared by the single-contact lookups: no user-defined fields and no count
        /// query, so paging.totalRecordCount is not set.
        /// </summary>
        private List<Dictionary<string, string>> GetContactClientPortalViewModelDetail(UserViewModel uvm, Paging paging, JSResponse<List<Dictionary<string, string>>> jsr)
        {
            SelectStmt ss = new SelectStmt();

            ViewSql vs = ContactClientPortalViewModelMap.GetModelMap_ForDetail();
            SelectGenerateWithPaging.GenerateSelect(ss, vs);
            ss.Select += ", '' as calcFirstNameLastName, '' as calcLastNameFirstName, '' as calcTimeStampLocal, '' as calcTimeStampUTC ";
            SelectGenerateWithPaging.GenerateFrom(ss, vs);

            DomainCommon.CreateRestrictions(uvm, vs, ss, "pk");

            SelectStmt selectStmt = ContactModelMap.processFiltersOnCalcFields(uvm, paging);
            SelectGenerateWithPaging.GeneratePaging(ss, vs, selectStmt, paging);
            ConnectionInfo ci = manageUserViewModels.getUserConnectionInfo(uvm);
            LorraTia.DataAccessLayer.Query.Common dalc = new LorraTia.DataAccessLayer.Query.Common(ci);
            var query = ss.GetSQL();
            List<Dictionary<string, string>> TableList = dalc.QueryAbacusDB(query, ss.paramList);
            processCalcField(uvm, TableList);
            return TableList;
        }
        /// <summary>
        /// Same lookup keyed on contactNum; the inner list response's error, paging and success
        /// values are copied to the caller's jsr.
        /// </summary>
        public Dictionary<string, string> GetContactClientPortalViewModelByContactnum(UserViewModel uvm, string contactnum, JSResponse<Dictionary<string, string>> jsr)
        {
            Paging paging = new Paging();
            var usernameFilter = new complexFilter { fieldName = "contactNum", operation = "=", filterValue = contactnum, openParen = true, closeParen = true, caseSensitive = true };
            if (paging.complexFilters == null) paging.complexFilters = new List<complexFilter>();
            paging.complexFilters.Add(usernameFilter);

            JSResponse<List<Dictionary<string, string>>> jsrList = new JSResponse<List<Dictionary<string, string>>>();
            Dictionary<string, string> data = GetContactClientPortalViewModelDetail(uvm, paging, jsrList).FirstOrDefault();

            jsr.error = jsrList.error;
            jsr.paging = jsrList.paging;
            jsr.success = jsrList.success;

            return data;
        }
        /// <summary>
        /// Skips CreateRestrictions, so the contact is found by contactNum no matter what the
        /// user's restrictions would allow.
        /// </summary>
        public Dictionary<string, string> GetContactClientPortalViewModelByContactnum_NoRestrictions(UserViewModel uvm, string contactnum, JSResponse<Dictionary<string, string>> jsr)
        {
            Paging paging = new Paging();
            var usernameFilter = new complexFilter { fieldName = "contactNum", operation = "=", filterValue = contactnum, openParen = true, closeParen = true, caseSensitive = true };
            if (paging.complexFilters == null) paging.complexFilters = new List<complexFilter>();
            paging.complexFilters.Add(usernameFilter);

            JSResponse<List<Dictionary<string, string>>> jsrList = new JSResponse<List<Dictionary<string, string>>>();
            SelectStmt ss = new SelectStmt();

            ViewSql vs = ContactClientPortalViewModelMap.GetModelMap_ForDetail();
            SelectGenerateWithPaging.GenerateSelect(ss, vs);
            ss.Select += ", '' as calcFirstNameLastName, '' as calcLastNameFirstName, '' as calcTimeStampLocal, '' as calcTimeStampUTC ";
            SelectGenerateWithPaging.GenerateFrom(ss, vs);

            SelectStmt selectStmt = ContactModelMap.processFiltersOnCalcFields(uvm, paging);
            SelectGenerateWithPaging.GeneratePaging(ss, vs, selectStmt, paging);
            ConnectionInfo ci = manageUserViewModels.getUserConnectionInfo(uvm);
            LorraTia.DataAccessLayer.Query.Common dalc = new LorraTia.DataAccessLayer.Query.Common(ci);
            var query = ss.GetSQL();
            List<Dictionary<string, string>> TableList = dalc.QueryAbacusDB(query, ss.paramList);
            processCalcField(uvm, TableList);
            return TableList.FirstOrDefault();
        }

        /// <summary>
        /// Each row must hold timeStamp, firstname and lastname keys, or the dictionary indexer
        /// throws KeyNotFoundException. For example, firstname " Ann " and lastname "Lee" give "Ann
        /// Lee" and "Lee, Ann"; a blank firstname gives "Lee" for both names.
        /// </summary>
        private void processCalcField(UserViewModel uvm, List<Dictionary<string, string>> tableList)
        {
            foreach (var row in tableList)
            {
                // The stored timeStamp is converted with mode 1 to a local date string; the UTC
                // value below is parsed back from that string, so both must use the current
                // culture's date format or the parse fails.
                row["calctimestamplocal"] = DateUtils.ConvertCurrentTimestampToDate(row["timeStamp"], 1).ToString();
                // Adds the company's DB-to-UTC offset in minutes; for example, a local value of
                // 10:00 with an offset of 300 becomes 15:00.
                row["calctimestamputc"] = DateTime.Parse(row["calctimestamplocal"]).AddMinutes(uvm.userCompany.TimeZoneOffset_DbToUTC).ToString();
                row["calcfirstnamelastname"] = (row["firstname"].Trim() + " " + row["lastname"].Trim()).Trim();
                row["calclastnamefirstname"] = string.IsNullOrWhiteSpace(row["firstname"]) ? row["lastname"].Trim() : row["lastname"].Trim() + ", " + row["firstname"].Trim();
            }
        }
    }
}
