/*
 * Builds and runs one paged SQL query of time tickets for the client portal and returns each row
 * as a dictionary of column name to value. The select list comes from the view map and is widened
 * with computed columns: a type description, two timekeeper name forms and UTC and local
 * timestamps. User restrictions, field-level client and matter filters, calculated-field filters
 * and paging are then added to the same SelectStmt before it runs on the user's own connection.
 * When paging is supplied, the statement is then turned into a count query and the total is stored
 * on the paging object.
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
using System.Web;
using System.Web.UI;

namespace LorraTia.Domain.TimeTicket.Service
{
    public class ManageTimeTicketClientPortalViewModel : IManageTimeTicketClientPortalViewModel
    {
        /// <summary>
        /// Used only to resolve the database connection for the requesting user.
        /// </summary>
        private IManageUserViewModels manageUserViewModels = new ManageUserViewModels();

        public List<Dictionary<string, string>> GetTimeTicketClientPortalViewModel(UserViewModel uvm, Paging paging)
        {

            SelectStmt selectClause = new SelectStmt();
            ConnectionInfo connectionInfo = manageUserViewModels.getUserConnectionInfo(uvm);
            ViewSql modelMap = TimeTicketClientPortalViewModelMap.GetModelMap();

            // The computed columns below are appended to the Select text this call produces, each
            // with a leading comma. The CASE gives a NULL typeDesc for any code other than BL, FR,
            // NC or NB, because it has no ELSE.
            SelectGenerateWithPaging.GenerateSelect(selectClause, modelMap);


            //// additional computed fields for field level
            selectClause.Select += ", CASE WHEN TIMETICKET.[Type] =\'BL\' THEN 'Billable' WHEN TIMETICKET.[Type] = 'FR' THEN 'Fixed Charge' WHEN  TIMETICKET.[Type] =\'NC\' THEN 'No Charge' WHEN  TIMETICKET.[Type] = 'NB' THEN 'Not Billable' END As typeDesc ";

            // Two display forms, with padding trimmed: first 'Ann ' and last 'Lee' give 'Ann Lee'
            // and 'Lee, Ann'.
            selectClause.Select += ", CONCAT(trim(TIMEKEEPER.[first_name]) , ' ' , trim(TIMEKEEPER.[last_name])) as calcTimeKeeperFirstNameLastName, CONCAT(trim(TIMEKEEPER.[last_name]) , ', ' , trim(TIMEKEEPER.[first_name])) as calcTimeKeeperLastNameFirstName ";

            // to compute our local datetime
            selectClause.Select += ", COALESCE(UTCModifiedDate, UTCCreatedDate) calcTimeStampUTC ";
            // The server's local offset from UTC is turned into whole minutes and added to the
            // timestamp. At UTC-5 the parts are day 0 and hour -5, so (0*24 - 5)*60 + 0 = -300
            // minutes, and 14:00 UTC becomes 09:00.
            selectClause.Select +=
            @", COALESCE(UTCModifiedDate, UTCCreatedDate) + 
               CAST(
                 (DATE_PART('day', LOCALTIMESTAMP(0) - (current_timestamp(0) at time zone 'UTC')) * 24 +
               DATE_PART('hour', LOCALTIMESTAMP(0) - (current_timestamp(0) at time zone 'UTC'))) *60 +
               DATE_PART('minute', LOCALTIMESTAMP(0) - (current_timestamp(0) at time zone 'UTC')) 
                 as integer  )   *interval '1 minute'  calcTimeStampLocal ";

            // this will return localtime from UTC time

            SelectGenerateWithPaging.GenerateFrom(selectClause, modelMap);

            DomainCommon.CreateRestrictions(uvm, modelMap, selectClause, "unique_identifier");

            DomainCommon.CreateRestrictions_FieldLevel(uvm, modelMap, selectClause, "CLIENTS.[u_id]", "MATTERS.[u_id]", true);


            // process filters on calculated fields
            SelectStmt whereClause = TimeTicketModelMap.processFiltersOnCalcFields(uvm, paging );

            // Paging is built last so it wraps the complete FROM, the restrictions and the
            // calculated-field filters.
            SelectGenerateWithPaging.GeneratePaging(selectClause, modelMap, whereClause, paging);

            LorraTia.DataAccessLayer.Query.Common queryAbacusDataAccess = new LorraTia.DataAccessLayer.Query.Common(connectionInfo);
            String query = selectClause.GetSQL();

            // Runs with the parameter list that the generator calls above filled in.
            List<Dictionary<String, string>> theResult = queryAbacusDataAccess.QueryAbacusDB(query, selectClause.paramList);

            // now get paging info
            if (paging != null)
            {
                // GetRecordCount rewrites selectClause in place, so it has to come after the page
                // query's SQL was taken. The count query reuses the same parameters.
                SelectGenerateWithPaging.GetRecordCount(selectClause);
                Int32 totalRecordsCounted = queryAbacusDataAccess.ScalarQueryAbacusDB<Int32>(selectClause.GetSQL(), selectClause.paramList);
                paging.totalRecordCount = totalRecordsCounted;
            }

            return theResult;

        }

    }
}
