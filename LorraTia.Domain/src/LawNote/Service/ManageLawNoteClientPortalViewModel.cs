using LorraTia.Common.Models;
using LorraTia.DataAccessLayer.Common;
using LorraTia.DataAccessLayer.Models;
using LorraTia.DataAccessLayer.Query;

using LorraTia.Domain.Common;
using LorraTia.Domain.LawNote.Model;
using LorraTia.Domain.TimeTicket.Model;
using LorraTia.Domain.User.Model;
using LorraTia.Domain.User.Service;
using System;
using System.Collections.Generic;


namespace LorraTia.Domain.LawNote.Service
{
    /// <summary>
    /// This class manages various queries related to viewing/accessing LawNoteClientPortalViewModels via Client Portal
    /// </summary>
    public class ManageLawNoteClientPortalViewModel : IManageLawNoteClientPortalViewModel
    {
        private IManageUserViewModels manageUserViewModels = new ManageUserViewModels();

        // These process and return Law Notes that contain multiple tables, Paged data

        /// <summary>
        /// This method gets the Law Note LawNoteClientPortalViewModel for a User via the information supplied via the Paging model.
        /// </summary>
        /// <param name="uvm">The User Object</param>
        /// <param name="paging">The Paging object</param>
        /// <returns>A list of Law NotesViewModel if the action is successful.</returns>
        /// <returns>An empty list if no Law Notes are found with supplied criteria.</returns>
        public List<Dictionary<string, string>> GetLawNoteClientPortalViewModelwMultiTablePaging(UserViewModel uvm, Paging paging)
        {
            ConnectionInfo connInfo = manageUserViewModels.getUserConnectionInfo(uvm);

            SelectStmt stmt = new SelectStmt();
            ViewSql viewSql = LawNoteClientPortalViewModelMap.GetModelMap();

            SelectGenerateWithPaging.GenerateSelect(stmt, viewSql);
            // These name columns are built in SQL for the list query. The detail query selects
            // empty strings instead and relies on processCalcField; processCalcField overwrites
            // both columns in every row anyway.
            stmt.Select += ", CONCAT(trim(NAMES.first) , ' ' , trim(NAMES.last)) as calcFirstNameLastName, CONCAT(trim(NAMES.last) , ', ' , trim(NAMES.first)) as calcLastNameFirstName";

            // if User has Accounting Access, then add select statement to the LawNote. This indicates that the specific LawBill has been completely generated.
            if (uvm.userCompany.hasAccountingAccess)
            {
                // Adds calcTimeticket_uid: the uid of a time ticket whose abdb_uid equals '04'
                // followed by this law note's uid. LIMIT 1 keeps it a scalar if several match. The
                // column is null when there is no such ticket, and absent for users without
                // accounting access.
                stmt.Select += ", (select " + TimeTicketModelMap.TimeTicketModelMapToLorraTiaDB["uid"] + " from " + TableMap.GetTableMap("TimeTicket").DBTableName + " where " + TimeTicketModelMap.TimeTicketModelMapToLorraTiaDB["abdb_uid"] + " = CONCAT('04' , " + TableMap.GetTableMap("LawNote").DBTableAlias + "." + LawNoteModelMap.LawNoteModelMapToLorraTiaDB["uid"] + ") LIMIT 1) as calcTimeticket_uid ";
            }

            SelectGenerateWithPaging.GenerateFrom(stmt, viewSql);
            // The restrictions go on before paging is generated, so the WHERE clause limits the
            // user's rows before sorting and slicing.
            DomainCommon.CreateRestrictions(uvm, viewSql, stmt, "pk");
            DomainCommon.CreateRestrictions_FieldLevel(uvm, viewSql, stmt, "NAMES.[u_id]", "MATTERS.[u_id]", true);

            // Process any search criteria as filters.
            SelectStmt searchStmt = LawNoteModelMap.processFiltersOnCalcFields(uvm, paging);
            // Finish the query generation with sort order, pagination, etc.
            SelectGenerateWithPaging.GeneratePaging(stmt, viewSql, searchStmt, paging);

            //====================================================

            LorraTia.DataAccessLayer.Query.Common q = new LorraTia.DataAccessLayer.Query.Common(connInfo);
            string sql = stmt.GetSQL();
            List<Dictionary<string, string>> results = q.QueryAbacusDB(sql, stmt.paramList);

            // The calc fields are filled after the query returns. Filters on calc fields are
            // turned into SQL by processFiltersOnCalcFields and are not applied to these converted
            // values.
            this.processCalcField(uvm, results);

            if (paging != null)
            {
                // GetRecordCount rewrites stmt in place into the count query, so this must run
                // after the page query has been sent. Its parameters are reused from that query.
                SelectGenerateWithPaging.GetRecordCount(stmt);
                int recCount = q.ScalarQueryAbacusDB<int>(stmt.GetSQL(), stmt.paramList);
                paging.totalRecordCount = recCount;
            }

            return results;
        }

        /// <summary>
        /// This method gets the Law Note NOTE LawNoteClientPortalViewModel for a User via the information supplied via the Paging model.
        /// </summary>
        /// <param name="uvm">The User Object</param>
        /// <param name="paging">The Paging object</param>
        /// <returns>A list of Law NotesViewModel if the action is successful.</returns>
        /// <returns>An empty list if no Law Notes are found with supplied criteria.</returns>
        public List<Dictionary<string, string>> GetLawNoteNOTEClientPortalViewModelwMultiTablePaging(UserViewModel uvm, Paging paging)
        {
            // A null paging is replaced locally. The record count is then set only on that local
            // object and is lost to the caller.
            if (paging == null) paging = new Paging();
            if (paging.complexFilters == null) paging.complexFilters = new List<complexFilter>();
            else
            {
                if (paging.complexFilters.Count > 0)
                {
                    // The type filter is appended after the caller's filters. Setting the last
                    // caller filter's connector to AND joins it to the new filter, so a caller's
                    // OR there is overwritten. This changes the caller's Paging object.
                    paging.complexFilters[paging.complexFilters.Count - 1].connector = "AND";
                }
            }
            // Case-insensitive NOTLIKE "PHONE" keeps every note whose type does not match PHONE.
            // Its pair below uses LIKE with the same value, so the two lists split the notes
            // between them.
            paging.complexFilters.Add(new complexFilter { fieldName = "type", operation = "NOTLIKE", filterValue = "PHONE", openParen = false, closeParen = false, caseSensitive = false });

            return GetLawNoteClientPortalViewModelDetail(uvm , paging);

        }


        /// <summary>
        /// This method gets the Law Note PHONE LawNoteClientPortalViewModel for a User via the information supplied via the Paging model.
        /// </summary>
        /// <param name="uvm">The User Object</param>
        /// <param name="paging">The Paging object</param>
        /// <returns>A list of Law NotesViewModel if the action is successful.</returns>
        /// <returns>An empty list if no Law Notes are found with supplied criteria.</returns>
        public List<Dictionary<string, string>> GetLawNotePHONEClientPortalViewModelwMultiTablePaging(UserViewModel uvm, Paging paging)
        {
            if (paging == null) paging = new Paging();
            if (paging.complexFilters == null) paging.complexFilters = new List<complexFilter>();
            else
            {
                if (paging.complexFilters.Count > 0)
                {
                    paging.complexFilters[paging.complexFilters.Count - 1].connector = "AND";
                }
            }
            paging.complexFilters.Add(new complexFilter { fieldName = "type", operation = "LIKE", filterValue = "PHONE", openParen = false, closeParen = false, caseSensitive = false });

            return GetLawNoteClientPortalViewModelDetail(uvm, paging);

        }

        /// <summary>
        /// This method generates the LawNoteClientPortalViewModel for a specific user given the specific contact uid, and cpshare = 1.
        /// </summary>
        /// <param name="uvm">The User Object</param>
        /// <param name="contactUid">The Contact uid</param>
        /// <returns>A list of LawNotesViewModels.</returns>
        public List<Dictionary<string, string>> GetLawNoteUCPVMByContactUidAndCpShare(UserViewModel uvm, string contactUid)
        {
            Paging paging = new Paging();
            // cf1 carries the AND that joins it to cf2. cf2 is last, so it needs no connector.
            // Each is wrapped in its own parentheses.
            complexFilter cf1 = new complexFilter { fieldName = "contactUid", operation = "=", filterValue = contactUid, openParen = true, closeParen = true, connector = "AND", caseSensitive = true };
            // The filter value is the string "true". How it maps onto the cpShare column is left
            // to the filter processing.
            complexFilter cf2 = new complexFilter { fieldName = "cpShare", operation = "=", filterValue = "true", openParen = true, closeParen = true, caseSensitive = true };
            // A new Paging may already create the list. The null check covers the case where it
            // does not.
            if (paging.complexFilters == null) paging.complexFilters = new List<complexFilter>();
            paging.complexFilters.Add(cf1);
            paging.complexFilters.Add(cf2);

            return GetLawNoteClientPortalViewModelDetail(uvm, paging);
        }


        #region getLawNoteClientPortalViewModel Detail

        //==================================================================================================================================
        // getLawNoteClientPortalViewModel Detail
        //==================================================================================================================================

        /// <summary>
        /// This method gets the detail LawNoteClientPortalViewModel for a User via the information supplied via the Paging model.
        /// </summary>
        /// <param name="uvm">The User Object</param>
        /// <param name="paging">The Paging object</param>
        /// <returns>A list of LawNotesViewModels.</returns>
        private List<Dictionary<string, string>> GetLawNoteClientPortalViewModelDetail(UserViewModel uvm, Paging paging)
        {
            SelectStmt stmt = new SelectStmt();
            ConnectionInfo connInfo = manageUserViewModels.getUserConnectionInfo(uvm);
            ViewSql viewSql = LawNoteClientPortalViewModelMap.GetModelMap_ForDetail();

            SelectGenerateWithPaging.GenerateSelect(stmt, viewSql);
            // Placeholders keep the column set the same as the list query. processCalcField fills
            // both values from firstname and lastname.
            stmt.Select += ", '' as calcFirstNameLastName, '' as calcLastNameFirstName ";

            // if User has Accounting Access, then add select statement to the LawNote. This indicates that the specific LawBill has been completely generated.
            if (uvm.userCompany.hasAccountingAccess)
            {
                stmt.Select += ", (select " + TimeTicketModelMap.TimeTicketModelMapToLorraTiaDB["uid"] + " from " + TableMap.GetTableMap("TimeTicket").DBTableName + " where " + TimeTicketModelMap.TimeTicketModelMapToLorraTiaDB["abdb_uid"] + " = CONCAT('04' , " + TableMap.GetTableMap("LawNote").DBTableAlias + "." + LawNoteModelMap.LawNoteModelMapToLorraTiaDB["uid"] + ") LIMIT 1) as calcTimeticket_uid ";
            }

            SelectGenerateWithPaging.GenerateFrom(stmt, viewSql);
            DomainCommon.CreateRestrictions(uvm, viewSql, stmt, "pk");
            DomainCommon.CreateRestrictions_FieldLevel(uvm, viewSql, stmt, "NAMES.[u_id]", "MATTERS.[u_id]", true);

            // Process any search criteria as filters.
            SelectStmt searchStmt = LawNoteModelMap.processFiltersOnCalcFields(uvm, paging);
            // Finish the query generation with sort order, pagination, etc.
            SelectGenerateWithPaging.GeneratePaging(stmt, viewSql, searchStmt, paging);

            //====================================================

            LorraTia.DataAccessLayer.Query.Common q = new LorraTia.DataAccessLayer.Query.Common(connInfo);
            string sql = stmt.GetSQL();
            List<Dictionary<string, string>> results = q.QueryAbacusDB(sql, stmt.paramList);

            this.processCalcField(uvm, results);

            if (paging != null)
            {
                SelectGenerateWithPaging.GetRecordCount(stmt);
                int recCount = q.ScalarQueryAbacusDB<int>(stmt.GetSQL(), stmt.paramList);
                paging.totalRecordCount = recCount;
            }

            return results;
        }


        #endregion



        /// <summary>
        /// Processes the row queried to generate CalcFields that are used in Viewmodel
        /// </summary>
        /// <param name="uvm">The User Object</param>
        /// <param name="tableList">the results of the query</param>
        private void processCalcField(UserViewModel uvm, List<Dictionary<string,string>> tableList)
        {

            // Throws when the company's TimeZone id is not a known system zone, even if no row
            // needs a conversion.
            TimeZoneInfo tzi = TimeZoneInfo.FindSystemTimeZoneById(uvm.userCompany.TimeZone);

            foreach (Dictionary<string, string> dict in tableList)
            {

                // if time is not present in row, then set all times to null
                if (string.IsNullOrWhiteSpace(dict["time"]))
                {
                    dict["calcTimeType"] = "NULL";
                    dict["calcStartTimeLocal"] = null;
                    dict["calcStartTimeUTC"] = null;
                    // Without a numeric time, local and UTC show the same value: the when date is
                    // not shifted to UTC. If when does not parse, both fields are left as queried.
                    if (DateTime.TryParse(dict["when"], out DateTime whenDisplay_LocalCalc))
                    {
                        dict["calcWhenDateTimeLocal"] = whenDisplay_LocalCalc.ToString();
                        dict["calcWhenDateTimeUTC"] = whenDisplay_LocalCalc.ToString();
                    }

                }
                else
                {

                    // See if time is numeric.  If yes then create corresponding Calc fields.  if No then set Calc fields to null.
                    bool parsed_numeric = Int32.TryParse(dict["time"], out int time_mpm);
                    // A numeric time is minutes past midnight. For example 90 becomes a 1h30m
                    // span, so a when of midnight gives a local 01:30. Non-integers such as "9:30"
                    // or "90.5" fall to TEXT.
                    if (parsed_numeric)
                    {
                        dict["calcTimeType"] = "TIME";
                        TimeSpan ts = new TimeSpan(0, time_mpm, 0);
                        dict["calcStartTimeLocal"] = LorraTia.Common.DateUtils.mpmMinutesPastMidnightTo24HrTime(time_mpm);

                        if (DateTime.TryParse(dict["when"], out DateTime whenDisplay_LocalCalcNum))
                        {
                            dict["calcWhenDateTimeLocal"] = whenDisplay_LocalCalcNum.Add(ts).ToString();
                            // The value is marked Unspecified so that ConvertTimeToUtc treats it
                            // as a time in tzi, not in the server's zone. The value goes through
                            // string form between steps, so it depends on the server culture
                            // parsing back what it printed.
                            dict["calcWhenDateTimeLocal"] = DateTime.SpecifyKind(DateTime.Parse(dict["calcWhenDateTimeLocal"]), DateTimeKind.Unspecified).ToString();
                            dict["calcWhenDateTimeUTC"] = TimeZoneInfo.ConvertTimeToUtc(DateTime.Parse(dict["calcWhenDateTimeLocal"]), tzi).ToString();
                            // The UTC start time is the time-of-day part only. A local 23:30 in a
                            // zone ahead of UTC can fall on the previous UTC day.
                            dict["calcStartTimeUTC"] = DateTime.Parse(dict["calcWhenDateTimeUTC"]).ToString("HH:mm:ss");
                        }


                    }
                    else
                    {
                        dict["calcTimeType"] = "TEXT";
                        dict["calcStartTimeLocal"] = null;
                        dict["calcStartTimeUTC"] = null;
                        if (DateTime.TryParse(dict["when"], out DateTime whenDisplay_LocalCalcText))
                        {
                            dict["calcWhenDateTimeLocal"] = whenDisplay_LocalCalcText.ToString();
                            dict["calcWhenDateTimeUTC"] = whenDisplay_LocalCalcText.ToString();
                        }

                    }
                }

                // convert timeStamp to calcTimeStampLocal
                dict["calcTimeStampLocal"] = LorraTia.Common.DateUtils.ConvertCurrentTimestampToDate(dict["timeStamp"], 3).ToString();
                // convert calcTimeStampLocal to calcTimeStampUTC
                dict["calcTimeStampUTC"] = DateTime.Parse(dict["calcTimeStampLocal"]).AddMinutes(uvm.userCompany.TimeZoneOffset_DbToUTC).ToString();

                // calcFirstNameLastName and calcLastNameFirstName
                dict["calcFirstNameLastName"] = dict["firstname"].Trim() + " " + dict["lastname"].Trim();
                // A blank first name gives just the last name, with no leading ", ".
                // calcFirstNameLastName has no such check and keeps a leading space.
                dict["calcLastNameFirstName"] = string.IsNullOrWhiteSpace(dict["firstname"]) ? dict["lastname"].Trim() : dict["lastname"].Trim() + ", " + dict["firstname"].Trim();

            }

        }




    }


}
