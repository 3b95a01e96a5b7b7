/*
 * Loads audit-trail rows for the client portal through the user's database connection, then fills
 * computed columns in each returned row. Both query methods build the statement in the same order:
 * the view's fields, extra name and time-ticket columns, the from clause, DomainCommon
 * restrictions for the user, the calculated-field filters from
 * AuditTrailLawModelMap.processFiltersOnCalcFields, then filters, sort and paging.
 * processCalcField then adds local and UTC times and two name formats to each row. The paged
 * method also sets paging.totalRecordCount from a second query, while the contact lookup builds
 * its own two-filter paging and calls the detail query, which sets no count.
 */
using System;
using System.Collections.Generic;
using LorraTia.Domain.User.Model;
using LorraTia.DataAccessLayer.Common;
using LorraTia.Common.Models;
using LorraTia.DataAccessLayer.Query;
using LorraTia.Domain.AuditTrail.Model;
using LorraTia.Domain.Common;
using LorraTia.Domain.User.Service;
using LorraTia.DataAccessLayer.Commands;
using LorraTia.Domain.TimeTicket.Model;
using LorraTia.Common;
using LorraTia.DataAccessLayer.Models;

namespace LorraTia.Domain.AuditTrail.Service
{
    public class ManageAuditTrailClientPortalViewModel : IManageAuditTrailClientPortalViewModel
    {
        /// <summary>
        /// Used here only to get the connection for the given user.
        /// </summary>
        private IManageUserViewModels manageUserViewModels = new ManageUserViewModels();

        public List<Dictionary<string, string>> GetAuditTrailClientPortalViewModelwMultiTablePaging(UserViewModel uvm, Paging paging)
        {
            ConnectionInfo connectionInfo = manageUserViewModels.getUserConnectionInfo(uvm);
            SelectStmt stmt = new SelectStmt();
            ViewSql viewSql = AuditTrailClientPortalViewModelMap.GetModelMap();
            // Add in needed fields
            SelectGenerateWithPaging.GenerateSelect(stmt, viewSql);
            // Builds both name formats in SQL from trimmed NAMES first and last; processCalcField
            // also sets lowercase keys of these names from each row's firstname and lastname.
            stmt.Select += ", CONCAT(trim(NAMES.first) , ' ' , trim(NAMES.last)) as calcfirstNamelastName, CONCAT(trim(NAMES.last) , ', ' , trim(NAMES.first)) as calcLastNameFirstName";

            if (uvm.userCompany.hasAccountingAccess)
            {
                // Only for users with accounting access, this adds the uid of at most one time
                // ticket, thanks to LIMIT 1, whose abdb_uid equals '04' joined to the audit row's
                // uid.
                stmt.Select += ", (select " +
                                        TimeTicketModelMap.TimeTicketModelMapToLorraTiaDB["uid"] + " from " +
                                        TableMap.GetTableMap("TimeTicket").DBTableName +
                                        " where " + TimeTicketModelMap.TimeTicketModelMapToLorraTiaDB["abdb_uid"] +
                                        " = CONCAT('04' , " + TableMap.GetTableMap("AuditTrail").DBTableAlias + "." + AuditTrailLawModelMap.AuditTrailModelMapToLorraTiaDB["uid"] +
                                        ") LIMIT 1) as calcTimeticket_uid ";
            }

            SelectGenerateWithPaging.GenerateFrom(stmt, viewSql);
            DomainCommon.CreateRestrictions(uvm, viewSql, stmt);
            // Field-level restrictions here use NAMES.[u_id], while the detail query uses
            // CLIENTS.[u_id].
            DomainCommon.CreateRestrictions_FieldLevel(uvm, viewSql, stmt, "NAMES.[u_id]", "MATTERS.[u_id]");

            // Process Client Portal filters.
            SelectStmt stmtClientPortalFilters = AuditTrailLawModelMap.processFiltersOnCalcFields(uvm, paging);
            // Add in needed filters, sort and paging
            SelectGenerateWithPaging.GeneratePaging(stmt, viewSql, stmtClientPortalFilters, paging);
            // Launch Query.

            LorraTia.DataAccessLayer.Query.Common query = new LorraTia.DataAccessLayer.Query.Common(connectionInfo);
            string sqlStmt = stmt.GetSQL();
            // The parameter list carries both the generated filter values and the calculated-field
            // ones merged by GeneratePaging.
            List<Dictionary<string, string>> results = query.QueryAbacusDB(sqlStmt, stmt.paramList);
            processCalcField(uvm, results);
            if (paging != null)
            {
                // The count is built from the same stmt, so it must come after the page query has
                // run; its parameters are reused unchanged.
                SelectGenerateWithPaging.GetRecordCount(stmt);
                int totalRecordCount = query.ScalarQueryAbacusDB<int>(stmt.GetSQL(), stmt.paramList);
                paging.totalRecordCount = totalRecordCount;
            }
            return results;
        }

        public List<Dictionary<string, string>> GetAuditTrailUCPVMByContactUidAndCpShare(UserViewModel uvm, string contactUid)
        {
           // The paging object is built here and never given to the caller, so the filters added
           // to it affect only this one query.
           Paging paging = new Paging();

            // Case-sensitive equality on the contact uid, enclosed in its own parentheses and
            // joined to the next filter by AND.
            complexFilter contactUid_Filter = new complexFilter
            {
                fieldName = "contactUid",
                operation = "=",
                filterValue = contactUid,
                openParen = true,
                closeParen = true,
                connector = "AND",
                caseSensitive = true
            };


            // Only rows whose cpShare equals the text "true" match; as the last filter it needs no
            // connector.
            complexFilter CpShare_Filter = new complexFilter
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
            paging.complexFilters.Add(contactUid_Filter);
            paging.complexFilters.Add(CpShare_Filter);

            return GetAuditTrailClientPortalViewModelDetail(uvm, paging);
            

        }

        private List<Dictionary<string, string>> GetAuditTrailClientPortalViewModelDetail(UserViewModel uvm, Paging paging)
        {
            SelectStmt stmt = new SelectStmt();
            ConnectionInfo connectionInfo = manageUserViewModels.getUserConnectionInfo(uvm);
            ViewSql viewSql = AuditTrailClientPortalViewModelMap.GetModelMap_ForDetail();
            // Add in needed fields
            SelectGenerateWithPaging.GenerateSelect(stmt, viewSql);
            // Empty placeholders stand in for the name columns, which this view doesn't build in
            // SQL; processCalcField fills the lowercase keys.
            stmt.Select += ", '' as calcFirstNameLastName, '' as calcLastNameFirstName ";

            if (uvm.userCompany.hasAccountingAccess)
            {
                stmt.Select += ", (select " +
                                        TimeTicketModelMap.TimeTicketModelMapToLorraTiaDB["uid"] + " from " +
                                        TableMap.GetTableMap("TimeTicket").DBTableName +
                                        " where " + TimeTicketModelMap.TimeTicketModelMapToLorraTiaDB["abdb_uid"] +
                                        " = CONCAT('04' , " + TableMap.GetTableMap("AuditTrail").DBTableAlias + "." + AuditTrailLawModelMap.AuditTrailModelMapToLorraTiaDB["uid"] +
                                        ") LIMIT 1) as calcTimeticket_uid ";
            }

            SelectGenerateWithPaging.GenerateFrom(stmt, viewSql);
            DomainCommon.CreateRestrictions(uvm, viewSql, stmt);
            DomainCommon.CreateRestrictions_FieldLevel(uvm, viewSql, stmt, "CLIENTS.[u_id]", "MATTERS.[u_id]");

            // Process Client Portal filters.
            SelectStmt stmtClientPortalFilters = AuditTrailLawModelMap.processFiltersOnCalcFields(uvm, paging);

            // Add in needed filters, sort and paging
            SelectGenerateWithPaging.GeneratePaging(stmt, viewSql, stmtClientPortalFilters, paging);
            // Launch Query.

            LorraTia.DataAccessLayer.Query.Common query = new LorraTia.DataAccessLayer.Query.Common(connectionInfo);
            string sqlStmt = stmt.GetSQL();
            List<Dictionary<string, string>> results = query.QueryAbacusDB(sqlStmt, stmt.paramList);
            processCalcField(uvm, results);
            return results;
        }

        private void processCalcField(UserViewModel uvm, List<Dictionary<string, string>> tableList)
        {

            // Throws TimeZoneNotFoundException when the company's zone id is unknown to the
            // system, before any row is changed.
            TimeZoneInfo targetZone = TimeZoneInfo.FindSystemTimeZoneById(uvm.userCompany.TimeZone);

            foreach (Dictionary<string, string> dicRow in tableList)
            {
                // Keys are lowercased, so the query results must use lowercase column names; an
                // empty time means no start time, and the when value is copied unchanged into both
                // the local and UTC fields.
                if (string.IsNullOrWhiteSpace(dicRow[("time").ToLower()]))
                {
                    dicRow[("calcTimeType").ToLower()] = "NULL";
                    dicRow[("calcStartTimeLocal").ToLower()] = null;
                    dicRow[("calcStartTimeUTC").ToLower()] = null;
                    DateTime when = DateTime.Parse(dicRow[("when").ToLower()]);
                    dicRow[("calcWhenDateTimeLocal").ToLower()] = when.ToString();
                    dicRow[("calcWhenDateTimeUTC").ToLower()] = when.ToString();
                }
                else
                {
                    int timeInMin;
                    // time holds minutes past midnight; a value that isn't a whole number is
                    // marked TEXT and handled like an empty one.
                    bool success = int.TryParse(dicRow[("time").ToLower()], out timeInMin);
                    if (success)
                    {
                        dicRow[("calcTimeType").ToLower()] = "TIME";
                        TimeSpan timeInTimeSpan = new TimeSpan(0, timeInMin, 0);
                        dicRow[("calcStartTimeLocal").ToLower()] = DateUtils.mpmMinutesPastMidnightTo24HrTime(timeInMin);
                        //update Calc When field.
                        DateTime dateTimeWhen = DateTime.Parse(dicRow[("when").ToLower()]);
                        // For example, a time of 570 adds 9 hours 30 minutes to when, giving 09:30
                        // local; in a zone five hours behind UTC the UTC field becomes 14:30 and
                        // calcStartTimeUTC becomes "14:30:00".
                        dicRow[("calcWhenDateTimeLocal").ToLower()] = dateTimeWhen.Add(timeInTimeSpan).ToString();
                        dicRow[("calcWhenDateTimeLocal").ToLower()] = DateTime.SpecifyKind(DateTime.Parse(dicRow[("calcWhenDateTimeLocal").ToLower()]), DateTimeKind.Unspecified).ToString();
                        // Converted using the company's zone, so daylight saving is applied for
                        // that date.
                        dicRow[("calcWhenDateTimeUTC").ToLower()] = TimeZoneInfo.ConvertTimeToUtc(DateTime.Parse(dicRow[("calcWhenDateTimeLocal").ToLower()]), targetZone).ToString();
                        dicRow[("calcStartTimeUTC").ToLower()] = DateTime.Parse(dicRow[("calcWhenDateTimeUTC").ToLower()]).ToString("HH:mm:ss");
                    }
                    else
                    {
                        dicRow[("calcTimeType").ToLower()] = "TEXT";
                        dicRow[("calcStartTimeLocal").ToLower()] = null;
                        dicRow[("calcStartTimeUTC").ToLower()] = null;
                        DateTime when = DateTime.Parse(dicRow[("when").ToLower()]);
                        dicRow[("calcWhenDateTimeLocal").ToLower()] = when.ToString();
                        dicRow[("calcWhenDateTimeUTC").ToLower()] = when.ToString();
                    }
                }
                //update calcTimeStampLocal
                dicRow[("calcTimeStampLocal").ToLower()] = DateUtils.ConvertCurrentTimestampToDate(dicRow[("timeStamp").ToLower()]).ToString();
                // Adds the same offset that processFiltersOnCalcFields subtracts, so an offset of
                // 300 maps 10:00 to 15:00 here and a filter on 15:00 back to 10:00.
                dicRow[("calcTimeStampUTC").ToLower()] = DateTime.Parse(dicRow[("calcTimeStampLocal").ToLower()]).AddMinutes(uvm.userCompany.TimeZoneOffset_DbToUTC).ToString();
                //FirstName LastName
                dicRow[("calcFirstNameLastName").ToLower()] = dicRow[("firstname").ToLower()].Trim() + " " + dicRow[("lastname").ToLower()].Trim();
                // With a blank first name only the trimmed last name is used, so no comma is left
                // dangling.
                dicRow[("calcLastNameFirstName").ToLower()] = string.IsNullOrWhiteSpace(dicRow[("firstname").ToLower()]) ? dicRow[("lastname").ToLower()].Trim() : dicRow[("lastname").ToLower()].Trim() + ", " + dicRow[("firstname").ToLower()].Trim();
            }
        }
    }
}
