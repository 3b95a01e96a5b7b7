/*
 * Runs a paged, multi-table query for inactive mobile time tickets. It builds the select and from
 * parts from a view map, adds client and matter restrictions for the user, turns timestamp filters
 * into a separate where statement, applies paging and runs the query on the user's connection.
 * When paging is given it also stores a total record count on the paging object. Rows come back as
 * column-name to string dictionaries.
 */
using System.Collections.Generic;

using LorraTia.Common.Models;
using LorraTia.Common;

using LorraTia.DataAccessLayer.Models;
using LorraTia.DataAccessLayer.Common;
using LorraTia.DataAccessLayer.Commands;
using LorraTia.DataAccessLayer.Query;

using LorraTia.Domain.User.Service;

using LorraTia.Domain.Common;
using LorraTia.Domain.TimeTicket.Model;
using LorraTia.Domain.TimeTicketInactive.Model;
using LorraTia.Domain.User.Model;
using Newtonsoft.Json;
using LorraTia.Domain.ActivityCode.Model;
using LorraTia.Domain.ActivityCode.Service;
using System.Net.Http;
using System.Net.Http.Headers;
using LorraTia.Domain.Common.Service;
using ABCommon = LorraTia.DataAccessLayer.Query.Common;

namespace LorraTia.Domain.TimeTicket.Service
{
    public class ManageTimeTicketInactiveMobileViewModel : IManageTimeTicketInactiveMobileViewModel
    {

        IManageUserViewModels manageUserViewModels = new ManageUserViewModels();

        public List<Dictionary<string, string>> GetTimeTicketInactiveMobileViewModelwMultiTablePaging(UserViewModel uvm, Paging paging)
        {
            SelectStmt stmt = new SelectStmt();
            var connInfo = manageUserViewModels.getUserConnectionInfo(uvm);

            ViewSql viewModelSql = TimeTicketInactiveMobileViewModelMap.GetModelMap();

            SelectGenerateWithPaging.GenerateSelect(stmt, viewModelSql);
            SelectGenerateWithPaging.GenerateFrom(stmt, viewModelSql);

            /*  Apply client security */
            DomainCommon.CreateRestrictions(uvm, viewModelSql, stmt, "[Unique Identifier]");
            // Field-level restrictions are keyed on the CLIENTS and MATTERS u_id columns and are
            // added to stmt before paging is generated.
            DomainCommon.CreateRestrictions_FieldLevel(uvm, viewModelSql, stmt, "CLIENTS.[u_id]", "MATTERS.[u_id]", true);

            /*  Apply local calctimestamps filters to query */
            SelectStmt calcTimeStampWhere = TimeTicketInactiveModelMap.processFiltersOnCalcFields(uvm, paging);

            /* process paging with anything related to calctimestamp filters */
            SelectGenerateWithPaging.GeneratePaging(stmt, viewModelSql, calcTimeStampWhere, paging);

            ABCommon qry = new ABCommon(connInfo);

            var sql = stmt.GetSQL();
            var parms = (ICollection<SqlParams>)stmt.paramList;

            List<Dictionary<string, string>> lst = qry.QueryAbacusDB(sql, parms);

            // The count runs only when paging is requested, and reaches the caller through
            // paging.totalRecordCount rather than the returned list.
            if (paging != null)
            {
                SelectStmt stmt2 = SelectGenerateWithPaging.GetRecordCount(stmt);

                int count = qry.ScalarQueryAbacusDB<int>(stmt.GetSQL(), (ICollection<SqlParams>)stmt.paramList);

                paging.totalRecordCount = count;
            }


            return (lst);
            
        }


        
    }

}
