/*
 * Queries client-portal events for the signed-in user and fills derived time and name fields into
 * the rows. The two list methods share a V3 pipeline. It builds a SelectStmtV3 from a
 * user-specific list map with auto-mapped columns and user-defined fields, then adds calc-field
 * filters and paging before the restrictions and where clause.
 * GetEventClientPortalViewModelwMultiTablePagingV3 runs the full row query, post-processes the
 * rows and stores a total count. GetEventUidsV3 narrows the same statement to the event uid column
 * and returns it raw. The contact lookup instead goes through SelectStmt and
 * SelectGenerateWithPaging with the detail map, and processCalcField rewrites each returned row in
 * place.
 */
using LorraTia.Common;
using LorraTia.Common.Models;
using LorraTia.Domain.Common;
using LorraTia.Domain.Event.Model;
using LorraTia.Domain.User.Model;
using LorraTia.Domain.User.Service;
using LorraTia.DataAccessLayer.Commands;
using LorraTia.DataAccessLayer.Common;
using LorraTia.DataAccessLayer.Models;
using LorraTia.DataAccessLayer.Query;
using System;
using System.Collections.Generic;
using LorraTia.Domain.TimeTicket.Model;
using LorraTia.Domain.LawNote.Model;

namespace LorraTia.Domain.Event.Service
{
    public class ManageEventClientPortalViewModelV3 : IManageEventClientPortalViewModelV3
    {
        /// <summary>
        /// Only used to resolve the per-user ConnectionInfo at the start of each query method.
        /// </summary>
        private IManageUserViewModels manageUserViewModels = new ManageUserViewModels();

        /// <summary>
        /// Each row maps column alias to string value. A null paging skips the count query, and jsr
        /// goes only to the user-defined-field step.
        /// </summary>
        public List<Dictionary<string, string>> GetEventClientPortalViewModelwMultiTablePagingV3(UserViewModel uvm, Paging paging, JSResponse<List<Dictionary<string, string>>> jsr = null)
        {
            var selectStmt = new SelectStmtV3();
            ConnectionInfo connInfo = manageUserViewModels.getUserConnectionInfo(uvm);

            // The map is built from uvm here, unlike the detail path, which takes a
            // user-independent map.
            var viewSql = EventClientPortalViewModelMapV3.GetModelMap_ForListV3(uvm);
            SelectGenerateWithPagingV3.GenerateSelect(selectStmt, viewSql: viewSql, autoMap: true);
            SelectGenerateWithPagingV3.GenerateSelectForUserDefinedFields(selectStmt, viewSql, paging, jsr);

            SelectGenerateWithPagingV3.GenerateFrom(selectStmt, viewSql);

            ///processFiltersOnCalcFields first for paging
            EventModelMapV3.processFiltersOnCalcFields(uvm, paging, selectStmt);
            SelectGenerateWithPagingV3.GeneratePaging(selectStmt, viewSql, paging);

            // Restrictions and the where clause are added after paging has been generated on this
            // path.
            DomainCommon.CreateRestrictionsAndWhereV3(uvm, viewSql, selectStmt, primaryTable: "pk");

            var abQuery = new LorraTia.DataAccessLayer.Query.Common(connInfo);
            string sql = selectStmt.GetSQL();

            List<Dictionary<string, string>> result = abQuery.QueryAbacusDB(sql, selectStmt.paramList);
            // Mutates the result dictionaries in place before they are returned.
            processCalcField(uvm, result);

            if (paging != null)
            {
                // GetRecordCount rewrites selectStmt into its count form, so it must follow the
                // row query. The same paramList feeds the scalar count.
                SelectGenerateWithPagingV3.GetRecordCount(selectStmt);
                int recordCount = 0;
                recordCount = abQuery.ScalarQueryAbacusDB<int>(selectStmt.GetSQL(), selectStmt.paramList);
                paging.totalRecordCount = recordCount;
            }
            return result;
        }

        /// <summary>
        /// Builds the same filtered, paged and restricted statement as the list method. It then
        /// narrows the output to the event uid, skipping calc fields and the count.
        /// </summary>
        public List<Dictionary<string, string>> GetEventUidsV3(UserViewModel uvm, Paging paging, JSResponse<List<Dictionary<string, string>>> jsr = null)
        {
            var selectStmt = new SelectStmtV3();
            ConnectionInfo connInfo = manageUserViewModels.getUserConnectionInfo(uvm);

            var viewSql = EventClientPortalViewModelMapV3.GetModelMap_ForListV3(uvm);
            SelectGenerateWithPagingV3.GenerateSelect(selectStmt, viewSql: viewSql, autoMap: true);

            SelectGenerateWithPagingV3.GenerateSelectForUserDefinedFields(selectStmt, viewSql, paging, jsr);
            SelectGenerateWithPagingV3.GenerateFrom(selectStmt, viewSql);

            ///processFiltersOnCalcFields first for paging
            EventModelMapV3.processFiltersOnCalcFields(uvm, paging, selectStmt);
            SelectGenerateWithPagingV3.GeneratePaging(selectStmt, viewSql, paging);

            DomainCommon.CreateRestrictionsAndWhereV3(uvm, viewSql, selectStmt, primaryTable: "pk");

            // A bracket-quoted alias and column pair, for example [alias].[uid], built from the
            // event table alias and the mapped uid column.
            string eventUidDBField = "[" + EventModelMapV3.currentTable.DBTableAlias + "].[" + EventModelMapV3.EventModelMapToLorraTiaDB["uid"] + "]";
            // Applied after restrictions so the narrowed statement keeps every filter and the
            // paging already added.
            SelectGenerateWithPagingV3.GetIDField(selectStmt, eventUidDBField);

            var abQuery = new LorraTia.DataAccessLayer.Query.Common(connInfo);
            string sql = selectStmt.GetSQL();
            List<Dictionary<string, string>> result = abQuery.QueryAbacusDB(sql, selectStmt.paramList);

            return result;
        }
        /// <summary>
        /// Returns detail rows where contactUid equals the argument and cpShare equals "true", both
        /// matched case-sensitively.
        /// </summary>
        public List<Dictionary<string, string>> GetEventUCPVMByContactUidAndCpShareV3(UserViewModel uvm, string contactUid)
        {
            Paging paging = new Paging();
            // Each filter is its own parenthesized group; the AND connector on this first one ties
            // it to the cpShare filter added next.
            complexFilter complexOpenParenFilter = new complexFilter()
            {
                fieldName = "contactUid",
                operation = "=",
                filterValue = contactUid,
                openParen = true,
                closeParen = true,
                connector = "AND",
                caseSensitive = true
            };

            complexFilter complexCloseParenFilter = new complexFilter()
            {
                fieldName = "cpShare",
                operation = "=",
                filterValue = "true",
                openParen = true,
                closeParen = true,
                caseSensitive = true
            };
            if (paging.complexFilters == null)
                paging.complexFilters = new List<complexFilter>();
            paging.complexFilters.Add(complexOpenParenFilter);

            paging.complexFilters.Add(complexCloseParenFilter);

            // A fresh Paging is passed, so there is no count and totalRecordCount goes unused.
            return GetEventClientPortalViewModelDetail(uvm, paging);
        }

        /// <summary>
        /// Uses SelectStmt, SelectGenerateWithPaging, the detail map and CreateRestrictions rather
        /// than the V3 builders. It builds no user-defined fields, and restrictions come before
        /// paging here.
        /// </summary>
        private List<Dictionary<string, string>> GetEventClientPortalViewModelDetail(UserViewModel uvm, Paging paging)
        {
            var selectStmt = new SelectStmt();
            ConnectionInfo connInfo = manageUserViewModels.getUserConnectionInfo(uvm);

            var viewSql = EventClientPortalViewModelMap.GetModelMap_ForDetail();

            SelectGenerateWithPaging.GenerateSelect(selectStmt, viewSql);

            selectStmt.Select += ", '' as calcFirstNameLastName, '' as calcLastNameFirstName ";
            // The first TimeTicket uid whose abdb_uid equals '02' joined to the event row's uid
            // column. LIMIT 1 keeps the subquery single-valued, and the column only exists with
            // accounting access.
            if (uvm.userCompany.hasAccountingAccess)
                selectStmt.Select += ", (select " + TimeTicketModelMap.TimeTicketModelMapToLorraTiaDB["uid"] + " from " + TableMap.GetTableMap("TimeTicket").DBTableName + " where " + TimeTicketModelMap.TimeTicketModelMapToLorraTiaDB["abdb_uid"] + " = CONCAT('02' , " + TableMap.GetTableMap("Event").DBTableAlias + "." + LawNoteModelMap.LawNoteModelMapToLorraTiaDB["uid"] + ") LIMIT 1) as calcTimeticket_uid ";

            SelectGenerateWithPaging.GenerateFrom(selectStmt, viewSql);

            DomainCommon.CreateRestrictions(uvm, viewSql, selectStmt, primaryTable: "pk");

            ///processFiltersOnCalcFields first for paging
            SelectStmt postFilter = EventModelMap.processFiltersOnCalcFields(uvm, paging);
            SelectGenerateWithPaging.GeneratePaging(selectStmt, viewSql, postFilter, paging);

            var abQuery = new LorraTia.DataAccessLayer.Query.Common(connInfo);
            string sql = selectStmt.GetSQL();

            List<Dictionary<string, string>> result = abQuery.QueryAbacusDB(sql, selectStmt.paramList);
            processCalcField(uvm, result);
            return result;
        }

        /// <summary>
        /// Requires the keys time, when, timeStamp, firstname and lastname in every row, or the
        /// indexer throws. The name values must be non-null because they are trimmed.
        /// </summary>
        private void processCalcField(UserViewModel uvm, List<Dictionary<string, string>> tableList)
        {
            // Resolved once before the loop, so an unknown zone id throws even for an empty
            // tableList.
            TimeZoneInfo tzi = TimeZoneInfo.FindSystemTimeZoneById(uvm.userCompany.TimeZone);

            foreach (Dictionary<string, string> table in tableList)
            {
                DateTime workingDateTime;
                // A blank time gives type NULL with UTC copied from local unconverted. An
                // unparseable when leaves the calcWhen and DOW keys unwritten.
                if (string.IsNullOrWhiteSpace(table["time"]))
                {
                    table["calcTimeType"] = "NULL";
                    table["calcStartTimeLocal"] = null;
                    table["calcStartTimeUTC"] = null;
                    if (DateTime.TryParse(table["when"], out workingDateTime))
                    {
                        table["calcWhenDateTimeLocal"] = workingDateTime.ToString();
                        table["calcWhenDateTimeUTC"] = workingDateTime.ToString();
                        table["calcStartDOWLocal"] = DateTime.Parse(table["calcWhenDateTimeLocal"]).DayOfWeek.ToString();
                        table["calcStartDOWUTC"] = DateTime.Parse(table["calcWhenDateTimeUTC"]).DayOfWeek.ToString();
                    }
                }
                else
                {
                    int workingInt;
                    // Negative integers also parse; "9:30", "morning" or decimals fail and take
                    // the TEXT branch.
                    bool isTimeInMorningMinutesPastMidnight = Int32.TryParse(table["time"], out workingInt);
                    if (isTimeInMorningMinutesPastMidnight) //it's a number!
                    {
                        table["calcTimeType"] = "TIME";
                        // For example, 90 minutes past midnight becomes 1.5 hours, giving a 01:30
                        // start.
                        TimeSpan timeSpan = new TimeSpan(0, workingInt, 0);
                        table["calcStartTimeLocal"] = DateUtils.mpmMinutesPastMidnightTo24HrTime(workingInt);

                        if (DateTime.TryParse(table["when"], out workingDateTime))
                        {
                            // The span is added to the parsed when, so a midnight date plus 90
                            // gives 01:30 local.
                            table["calcWhenDateTimeLocal"] = (workingDateTime.Add(timeSpan)).ToString();
                            table["calcWhenDateTimeLocal"] = DateTime.SpecifyKind(DateTime.Parse(table["calcWhenDateTimeLocal"]), DateTimeKind.Unspecified).ToString();

                            // ConvertTimeToUtc treats the value as wall-clock time in tzi. In a
                            // UTC+2 zone, 01:30 local becomes 23:30 the previous day, so
                            // calcStartTimeUTC is "23:30:00".
                            table["calcWhenDateTimeUTC"] = TimeZoneInfo.ConvertTimeToUtc(DateTime.Parse(table["calcWhenDateTimeLocal"]), tzi).ToString();
                            table["calcStartTimeUTC"] = DateTime.Parse(table["calcWhenDateTimeUTC"]).ToString("HH:mm:ss");

                            // As in the UTC+2 example above, the UTC weekday falls one day before
                            // the local weekday.
                            table["calcStartDOWLocal"] = DateTime.Parse(table["calcWhenDateTimeLocal"]).DayOfWeek.ToString();
                            table["calcStartDOWUTC"] = DateTime.Parse(table["calcWhenDateTimeUTC"]).DayOfWeek.ToString();
                        }
                    }
                    else //it's text ('morning','afternoon','evening') or someone put in a weird number, can't convert to canonical timespan
                    {
                        // Text or unparseable times keep no start time, and their UTC date is an
                        // unconverted copy of local.
                        table["calcTimeType"] = "TEXT";
                        table["calcStartTimeLocal"] = null;
                        table["calcStartTimeUTC"] = null;
                        DateTime checkDateTime;
                        if (DateTime.TryParse(table["when"], out checkDateTime))
                        {
                            table["calcWhenDateTimeLocal"] = checkDateTime.ToString();
                            table["calcWhenDateTimeUTC"] = checkDateTime.ToString();
                            table["calcStartDOWLocal"] = DateTime.Parse(table["calcWhenDateTimeLocal"]).DayOfWeek.ToString();
                            table["calcStartDOWUTC"] = DateTime.Parse(table["calcWhenDateTimeUTC"]).DayOfWeek.ToString();
                        }
                    }
                }
                // The local timestamp is shifted by TimeZoneOffset_DbToUTC minutes to get the UTC
                // string; an offset of -120 subtracts two hours.
                table["calcTimeStampLocal"] = DateUtils.ConvertCurrentTimestampToDate(table["timeStamp"]).ToString();
                DateTime calcTimeStampLocal = DateTime.Parse(table["calcTimeStampLocal"]);
                calcTimeStampLocal = calcTimeStampLocal.AddMinutes(uvm.userCompany.TimeZoneOffset_DbToUTC);
                table["calcTimeStampUTC"] = calcTimeStampLocal.ToString() as string;

                //quick fix for this not really being a calcField...should be part of the query, see fieldEvaluateCustom sql from C#...
                table["calcFirstNameLastName"] = (table["firstname"].Trim() + " " + table["lastname"].Trim()).Trim();
                // Yields "Lee, Ann", or only "Lee" when firstname is blank, avoiding a trailing
                // comma.
                table["calcLastNameFirstName"] = string.IsNullOrWhiteSpace(table["firstname"]) ? table["lastname"].Trim() : table["lastname"].Trim() + ", " + table["firstname"].Trim();
            }
        }
    }
}
