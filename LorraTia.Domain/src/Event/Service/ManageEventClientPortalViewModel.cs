/*
 * Queries client-portal event rows for the signed-in user and fills in derived time and name
 * fields on each returned row. The list method builds a paged SELECT from the list model map
 * through SelectGenerateWithPaging. It adds name placeholders and, for companies with accounting
 * access, a time-ticket lookup column, then applies user restrictions and calc-field filters
 * before running the query. It also stores the total count on the Paging object. The contact
 * lookup builds a Paging holding two filters and runs the same steps against the detail map,
 * without user-defined fields or a count. Both paths hand their rows to processCalcField, which
 * rewrites every row in place.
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
    public class ManageEventClientPortalViewModel : IManageEventClientPortalViewModel
    {
        /// <summary>
        /// Used only to resolve the per-user ConnectionInfo at the start of each query method.
        /// </summary>
        private IManageUserViewModels manageUserViewModels = new ManageUserViewModels();

        /// <summary>
        /// Each row maps column alias to string value. A null paging skips the count query, and jsr
        /// is only forwarded to the user-defined-field step.
        /// </summary>
        public List<Dictionary<string, string>> GetEventClientPortalViewModelwMultiTablePaging(UserViewModel uvm, Paging paging, JSResponse<List<Dictionary<string, string>>> jsr = null)
        {
            var selectStmt = new SelectStmt();
            ConnectionInfo connInfo = manageUserViewModels.getUserConnectionInfo(uvm);

            var viewSql = EventClientPortalViewModelMap.GetModelMap_ForList();
            SelectGenerateWithPaging.GenerateSelect(selectStmt, viewSql);

            // Empty placeholders; processCalcField overwrites both aliases on every row after the
            // query returns.
            selectStmt.Select += ", '' as calcFirstNameLastName, '' as calcLastNameFirstName ";
            // The subquery returns the first TimeTicket uid whose abdb_uid equals the literal '02'
            // joined to the event row's uid column. LIMIT 1 keeps it single-valued. Without
            // accounting access the calcTimeticket_uid key is absent from the rows.
            if (uvm.userCompany.hasAccountingAccess)
                selectStmt.Select += ", (select " + TimeTicketModelMap.TimeTicketModelMapToLorraTiaDB["uid"] + " from " + TableMap.GetTableMap("TimeTicket").DBTableName + " where " + TimeTicketModelMap.TimeTicketModelMapToLorraTiaDB["abdb_uid"] + " = CONCAT('02' , " + TableMap.GetTableMap("Event").DBTableAlias + "." + LawNoteModelMap.LawNoteModelMapToLorraTiaDB["uid"] + ") LIMIT 1) as calcTimeticket_uid ";


            SelectGenerateWithPaging.GenerateSelectForUserDefinedFields(selectStmt, viewSql, paging, jsr, connInfo);
            SelectGenerateWithPaging.GenerateFrom(selectStmt, viewSql);

            // Restrictions are added to the statement before the calc-field filters and paging
            // clauses are generated.
            DomainCommon.CreateRestrictions2(uvm, viewSql, selectStmt, primaryTable: "pk");

            ///processFiltersOnCalcFields first for paging
            SelectStmt postFilter = EventModelMap.processFiltersOnCalcFields(uvm, paging);
            // The filter statement built from calc fields is passed into paging so it applies to
            // the paged query.
            SelectGenerateWithPaging.GeneratePaging(selectStmt, viewSql, postFilter, paging);

            var abQuery = new LorraTia.DataAccessLayer.Query.Common(connInfo);
            string sql = selectStmt.GetSQL();

            List<Dictionary<string, string>> result = abQuery.QueryAbacusDB(sql, selectStmt.paramList);
            // Mutates the result dictionaries in place; result is returned as is afterward.
            processCalcField(uvm, result);

            if (paging != null)
            {
                // GetRecordCount rewrites selectStmt into its count form, so it must run after the
                // row query. The same paramList is reused for the scalar query.
                SelectGenerateWithPaging.GetRecordCount(selectStmt);
                int recordCount = 0;
                recordCount = abQuery.ScalarQueryAbacusDB<int>(selectStmt.GetSQL(), selectStmt.paramList);
                paging.totalRecordCount = recordCount;
            }
            return result;
        }
        /// <summary>
        /// Returns detail rows whose contactUid equals the given value and whose cpShare equals
        /// "true". Both comparisons are case-sensitive, and the result is not paged by the caller.
        /// </summary>
        public List<Dictionary<string, string>> GetEventUCPVMByContactUidAndCpShare(UserViewModel uvm, string contactUid)
        {
            Paging paging = new Paging();
            // Each filter opens and closes its own parenthesis group. Only this first one carries
            // the AND connector, which links it to the cpShare filter added after it.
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

            // Uses a fresh Paging, so no count is computed and totalRecordCount is not read.
            return GetEventClientPortalViewModelDetail(uvm, paging);
        }

        /// <summary>
        /// Unlike the list query, this one uses the detail map and CreateRestrictions and adds no
        /// user-defined fields. It runs only the row query.
        /// </summary>
        private List<Dictionary<string, string>> GetEventClientPortalViewModelDetail(UserViewModel uvm, Paging paging)
        {
            var selectStmt = new SelectStmt();
            ConnectionInfo connInfo = manageUserViewModels.getUserConnectionInfo(uvm);

            var viewSql = EventClientPortalViewModelMap.GetModelMap_ForDetail();
 
            SelectGenerateWithPaging.GenerateSelect(selectStmt, viewSql);

            selectStmt.Select += ", '' as calcFirstNameLastName, '' as calcLastNameFirstName ";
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
        /// Every row must contain time, when, timeStamp, firstname and lastname, since the indexer
        /// throws KeyNotFoundException otherwise. The firstname and lastname values must be
        /// non-null for Trim.
        /// </summary>
        private void processCalcField(UserViewModel uvm, List<Dictionary<string, string>> tableList)
        {
            // Looked up once per call before the loop, so an unknown zone id throws even when
            // tableList is empty.
            TimeZoneInfo tzi = TimeZoneInfo.FindSystemTimeZoneById(uvm.userCompany.TimeZone);

            foreach (Dictionary<string, string> table in tableList)
            {
                DateTime workingDateTime;
                // With no time, the UTC fields are plain copies of the local value, with no zone
                // conversion. If when does not parse, the calcWhen and DOW keys are not written
                // for the row.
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
                    // Any integer parses, including negatives. Strings such as "9:30" or "morning"
                    // fail and fall to the TEXT branch.
                    bool isTimeInMorningMinutesPastMidnight = Int32.TryParse(table["time"], out workingInt);
                    if (isTimeInMorningMinutesPastMidnight) //it's a number!
                    {
                        table["calcTimeType"] = "TIME";
                        // Minutes past midnight: 540 becomes a 9-hour span.
                        TimeSpan timeSpan = new TimeSpan(0, workingInt, 0);
                        table["calcStartTimeLocal"] = DateUtils.mpmMinutesPastMidnightTo24HrTime(workingInt);

                        if (DateTime.TryParse(table["when"], out workingDateTime))
                        {
                            // The span is added to the parsed when value, so a date at midnight
                            // plus 540 gives 09:00 local.
                            table["calcWhenDateTimeLocal"] = (workingDateTime.Add(timeSpan)).ToString();
                            table["calcWhenDateTimeLocal"] = DateTime.SpecifyKind(DateTime.Parse(table["calcWhenDateTimeLocal"]), DateTimeKind.Unspecified).ToString();

                            // ConvertTimeToUtc reads the value as wall-clock time in tzi. For a
                            // zone at UTC−5, 09:00 local becomes 14:00, and calcStartTimeUTC is
                            // "14:00:00".
                            table["calcWhenDateTimeUTC"] = TimeZoneInfo.ConvertTimeToUtc(DateTime.Parse(table["calcWhenDateTimeLocal"]), tzi).ToString();
                            table["calcStartTimeUTC"] = DateTime.Parse(table["calcWhenDateTimeUTC"]).ToString("HH:mm:ss");

                            // The two weekdays can differ. With time 1380 (23:00) in a UTC−5 zone,
                            // UTC is 04:00 the following day.
                            table["calcStartDOWLocal"] = DateTime.Parse(table["calcWhenDateTimeLocal"]).DayOfWeek.ToString();
                            table["calcStartDOWUTC"] = DateTime.Parse(table["calcWhenDateTimeUTC"]).DayOfWeek.ToString();
                        }
                    }
                    else //it's text ('morning','afternoon','evening') or someone put in a weird number, can't convert to canonical timespan
                    {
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
                // The local timestamp is shifted by the company's DB-to-UTC offset in minutes; an
                // offset of 300 adds five hours.
                table["calcTimeStampLocal"] = DateUtils.ConvertCurrentTimestampToDate(table["timeStamp"]).ToString();
                DateTime calcTimeStampLocal = DateTime.Parse(table["calcTimeStampLocal"]);
                calcTimeStampLocal = calcTimeStampLocal.AddMinutes(uvm.userCompany.TimeZoneOffset_DbToUTC);
                table["calcTimeStampUTC"] = calcTimeStampLocal.ToString() as string;

                //quick fix for this not really being a calcField...should be part of the query, see fieldEvaluateCustom sql from C#...
                table["calcFirstNameLastName"] = (table["firstname"].Trim() + " " + table["lastname"].Trim()).Trim();
                // Gives "Lee, Ann", or just "Lee" when firstname is blank, so no dangling comma.
                table["calcLastNameFirstName"] = string.IsNullOrWhiteSpace(table["firstname"]) ? table["lastname"].Trim() : table["lastname"].Trim() + ", " + table["firstname"].Trim();
            }
        }
    }
}
