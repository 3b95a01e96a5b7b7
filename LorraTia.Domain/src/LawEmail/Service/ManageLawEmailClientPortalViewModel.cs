/*
 * Loads a page of law email rows for the client portal from the user's own database and adds
 * calculated name and time fields to each row. The query is built step by step on one SelectStmt:
 * the select list from the view map plus two name columns, then FROM, then restrictions keyed on
 * pk, then filters on calculated fields and paging. After the rows are read, processCalcField adds
 * time fields to them in place. When paging is given, the same statement is rewritten into a count
 * query to fill paging.totalRecordCount.
 */
using System;
using System.Collections.Generic;

using LorraTia.DataAccessLayer.Common;
using LorraTia.Common.Models;
using LorraTia.DataAccessLayer.Query;
using LorraTia.DataAccessLayer.Models;
using LorraTia.DataAccessLayer.Commands;
using LorraTia.Domain.Matter.Model;
using LorraTia.Domain.Common;
using LorraTia.Domain.LawEmail.Model;
using LorraTia.Domain.User.Model;
using LorraTia.Common;
using LorraTia.Domain.User.Service;

namespace LorraTia.Domain.LawEmail.Service
{
    public class ManageLawEmailClientPortalViewModel : IManageLawEmailClientPortalViewModel
    {

        /// <summary>
        /// Supplies the connection details for the user's database on each call.
        /// </summary>
        private IManageUserViewModels manageUserViewModels = new ManageUserViewModels();

        /// <summary>
        /// Returns one dictionary per row, keyed by column alias. Paging may be null, and then no
        /// total count is fetched.
        /// </summary>
        public List<Dictionary<string, string>> GetLawEmailClientPortalViewModelwMultiTablePaging(UserViewModel uvm, Paging paging)
        {
            SelectStmt selectStmt = new SelectStmt();
            ConnectionInfo db = manageUserViewModels.getUserConnectionInfo(uvm);

            ViewSql viewSql = LawEmailClientPortalViewModelMap.GetModelMap();

            SelectGenerateWithPaging.GenerateSelect(selectStmt, viewSql);
            // Appended after GenerateSelect has built the select list. Both aliases use NAMES
            // columns, so the generated FROM must include NAMES. For first ' Ann ' and last ' Lee
            // ' they yield 'Ann Lee' and 'Lee, Ann'.
            selectStmt.Select += ", CONCAT(trim(NAMES.first) , ' ' , trim(NAMES.last)) as calcfirstNamelastName, CONCAT(trim(NAMES.last) , ', ' , trim(NAMES.first)) as calcLastNameFirstName";
            SelectGenerateWithPaging.GenerateFrom(selectStmt, viewSql);

            // Create Restrictions
            DomainCommon.CreateRestrictions(uvm, viewSql, selectStmt, "pk");

            //creates where clause for Law Note Filter
            SelectStmt selectStmtCalcFields = LawEmailModelMap.processFiltersOnCalcFields(uvm, paging);
            // Filters on calculated fields come from a separate statement and are merged with
            // paging into the main query here.
            SelectGenerateWithPaging.GeneratePaging(selectStmt, viewSql, selectStmtCalcFields, paging);

            LorraTia.DataAccessLayer.Query.Common dbQuery = new LorraTia.DataAccessLayer.Query.Common(db);
            String query = selectStmt.GetSQL();
            // Parameters travel in selectStmt.paramList, separately from the SQL text.
            var queryResults = dbQuery.QueryAbacusDB(query, selectStmt.paramList);

            // Rows are changed in place before being returned.
            processCalcField(uvm, queryResults); 

            if (paging != null)
            {
                // Rewrites the same statement into a count query, so it has to come after the row
                // query has run. The parameter list is reused as it is.
                SelectGenerateWithPaging.GetRecordCount(selectStmt);
                int totalCount = dbQuery.ScalarQueryAbacusDB<int>(selectStmt.GetSQL(), selectStmt.paramList);
                paging.totalRecordCount = totalCount;
            }

            return queryResults;
        }

        /// <summary>
        /// Sorts each row into one of three time types by its 'time' value and fills the calc
        /// fields. Every row must have 'time' and 'when' keys, and 'when' must parse as a date, or
        /// the dictionary lookup or DateTime.Parse throws.
        /// </summary>
        private void processCalcField(UserViewModel uvm, List<Dictionary<string, string>> tableList)
        {
            // The zone is the one configured for the user's company. An unknown id makes
            // FindSystemTimeZoneById throw before any row is handled.
            TimeZoneInfo easternZone = TimeZoneInfo.FindSystemTimeZoneById(uvm.userCompany.TimeZone);

            foreach (Dictionary<string, string> lawEmailData in tableList)
            {

                // A blank time gets type NULL and no start times, and the 'when' value is copied
                // unchanged into both the local and the UTC field.
                if (String.IsNullOrWhiteSpace(lawEmailData["time"]))
                {
                    lawEmailData["calcTimeType"] = "NULL";
                    lawEmailData["calcStartTimeLocal"] = null;
                    lawEmailData["calcStartTimeUTC"] = null;
                    DateTime dt = DateTime.Parse(lawEmailData["when"]);
                    lawEmailData["calcWhenDateTimeLocal"] = dt.ToString();
                    lawEmailData["calcWhenDateTimeUTC"] = dt.ToString();
                    continue;
                }

                int mpm;
                // A whole number is read as minutes past midnight. For '90' the span is 1 hour 30
                // minutes, so a 'when' date at midnight becomes 01:30 local.
                bool isMPM = Int32.TryParse(lawEmailData["time"], out mpm);
                if (isMPM)
                {
                    lawEmailData["calcTimeType"] = "TIME";
                    TimeSpan span = new TimeSpan(0, mpm, 0);
                    lawEmailData["calcStartTimeLocal"] = DateUtils.mpmMinutesPastMidnightTo24HrTime(mpm);


                    DateTime date = DateTime.Parse(lawEmailData["when"]);
                    lawEmailData["calcWhenDateTimeLocal"] = date.Add(span).ToString();

                    // Reparsed with Kind Unspecified so that ConvertTimeToUtc treats it as a time
                    // in the company zone.
                    lawEmailData["calcWhenDateTimeLocal"] = DateTime.SpecifyKind(DateTime.Parse(lawEmailData["calcWhenDateTimeLocal"]), DateTimeKind.Unspecified).ToString();

                    // Converts the local time from the company zone to UTC. A local time that
                    // falls in a daylight-saving gap makes ConvertTimeToUtc throw.
                    lawEmailData["calcWhenDateTimeUTC"] = TimeZoneInfo.ConvertTimeToUtc(DateTime.Parse(lawEmailData["calcWhenDateTimeLocal"]), easternZone).ToString();

                    // The UTC start time is the clock part of the converted value. For example,
                    // 01:30 local in a zone five hours behind UTC gives 06:30:00.
                    lawEmailData["calcStartTimeUTC"] = DateTime.Parse(lawEmailData["calcWhenDateTimeUTC"]).ToString("HH:mm:ss");
                }
                else
                {
                    // Any other non-blank text gets type TEXT and is handled like the blank case,
                    // with 'when' copied unchanged to both fields.
                    lawEmailData["calcTimeType"] = "TEXT";
                    lawEmailData["calcStartTimeLocal"] = null;
                    lawEmailData["calcStartTimeUTC"] = null;
                    DateTime dt = DateTime.Parse(lawEmailData["when"]);
                    lawEmailData["calcWhenDateTimeLocal"] = dt.ToString();
                    lawEmailData["calcWhenDateTimeUTC"] = dt.ToString();
                    continue;
                }

            }
        }
    }
}
