/*
 * Builds and runs the paged time-ticket query for the mobile view and returns rows as
 * column-to-value dictionaries. It follows the client portal query step by step: a mapped select
 * list, then computed type-description, timekeeper-name and local-timestamp columns, then the FROM
 * clause, restrictions, field-level client and matter filters, calculated-field filters and
 * paging. It differs from that query in two ways. It adds no separate UTC timestamp column, and it
 * applies restrictions with CreateRestrictions2 and a bracketed key column. A non-null paging
 * object also receives the total record count from a follow-up count query.
 */
using LorraTia.Common.Models;
using LorraTia.DataAccessLayer.Commands;
using LorraTia.DataAccessLayer.Common;
using LorraTia.DataAccessLayer.Models;
using LorraTia.DataAccessLayer.Query;
using LorraTia.Domain.Common;
using LorraTia.Domain.Matter.Service;
using LorraTia.Domain.TimeTicket.Model;
using LorraTia.Domain.User.Model;
using LorraTia.Domain.User.Service;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LorraTia.Domain.TimeTicket.Service
{
    public class ManageTimeTicketMobileViewModel : IManageTimeTicketMobileViewModel
    {
        /// <summary>
        /// Supplies the per-user connection info for the query.
        /// </summary>
        IManageUserViewModels manageUserViewModels = new ManageUserViewModels();

        public List<Dictionary<string, string>> GetTimeTicketMobileViewModelwMultiTablePaging(UserViewModel uvm, Paging paging)
        {

            SelectStmt selectClause = new SelectStmt();
            ConnectionInfo connectionInfo = manageUserViewModels.getUserConnectionInfo(uvm);
            ViewSql modelMap = TimeTicketMobileViewModelMap.GetModelMap();

            // Generates the mapped columns first, because the computed columns are appended to
            // this text.
            SelectGenerateWithPaging.GenerateSelect(selectClause, modelMap);


            //// additional computed fields for field level
            selectClause.Select += ", CASE WHEN TIMETICKET.[Type] =\'BL\' THEN 'Billable' WHEN TIMETICKET.[Type] = 'FR' THEN 'Fixed Charge' WHEN  TIMETICKET.[Type] =\'NC\' THEN 'No Charge' WHEN  TIMETICKET.[Type] = 'NB' THEN 'Not Billable' END As typeDesc ";

            // Produces 'First Last' and 'Last, First' with each part trimmed. A NULL name part is
            // skipped by CONCAT and does not null the whole value.
            selectClause.Select += ", CONCAT(trim(TIMEKEEPER.[first_name]) , ' ' , trim(TIMEKEEPER.[last_name])) as calcTimeKeeperFirstNameLastName, CONCAT(trim(TIMEKEEPER.[last_name]) , ', ' , trim(TIMEKEEPER.[first_name])) as calcTimeKeeperLastNameFirstName ";

            // to compute our local datetime
            selectClause.Select +=
            @", COALESCE(UTCModifiedDate, UTCCreatedDate) + 
               CAST(
                 (DATE_PART('day', LOCALTIMESTAMP(0) - (current_timestamp(0) at time zone 'UTC')) * 24 +
               DATE_PART('hour', LOCALTIMESTAMP(0) - (current_timestamp(0) at time zone 'UTC'))) *60 +
               DATE_PART('minute', LOCALTIMESTAMP(0) - (current_timestamp(0) at time zone 'UTC')) 
                 as integer  )   *interval '1 minute'  calcTimeStampLocal ";

            // this will return localtime from UTC time

            SelectGenerateWithPaging.GenerateFrom(selectClause, modelMap);

            // Passes the key column already bracketed, unlike the client-portal variant, which
            // passes it without brackets.
            DomainCommon.CreateRestrictions2(uvm, modelMap, selectClause, "[unique_identifier]");

            DomainCommon.CreateRestrictions_FieldLevel(uvm, modelMap, selectClause, "CLIENTS.[u_id]", "MATTERS.[u_id]", true);

            // process filters on calculated fields
            SelectStmt whereClause = TimeTicketModelMap.processFiltersOnCalcFields(uvm, paging);

            // Must follow the restrictions and filters so the page limits apply to the fully
            // filtered set.
            SelectGenerateWithPaging.GeneratePaging(selectClause, modelMap, whereClause, paging);

            LorraTia.DataAccessLayer.Query.Common queryAbacusDataAccess = new LorraTia.DataAccessLayer.Query.Common(connectionInfo);
            String query = selectClause.GetSQL();

            // Returns only the current page of rows, or every row when no paging object is given.
            List<Dictionary<String, string>> theResult = queryAbacusDataAccess.QueryAbacusDB(query, selectClause.paramList);

            // now get paging info
            if (paging != null)
            {
                // Reuses the same statement and parameters but turns it into a count query, so the
                // total ignores the page limits.
                SelectGenerateWithPaging.GetRecordCount(selectClause);
                Int32 totalRecordsCounted = queryAbacusDataAccess.ScalarQueryAbacusDB<Int32>(selectClause.GetSQL(), selectClause.paramList);
                paging.totalRecordCount = totalRecordsCounted;
            }

            return theResult;

        }


    }
}
