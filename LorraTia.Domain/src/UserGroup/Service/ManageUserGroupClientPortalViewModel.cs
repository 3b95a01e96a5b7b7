/*
 * Runs filtered, paged queries against the user group membership view. Each query follows the same
 * steps on one SelectStmt: generate the select and from parts from the ViewSql map, add the
 * caller's restrictions keyed on "pk", then apply paging together with the filters from
 * processFiltersOnCalcFields. The SQL is executed on a connection derived from the user view
 * model. The public list method also fills paging.totalRecordCount, while the admin lookups wrap a
 * single case-sensitive equality filter in a new Paging and pass it to the private detail method,
 * which returns rows only.
 */
using System.Collections.Generic;
using System.Linq;
using LorraTia.DataAccessLayer.Commands;
using LorraTia.DataAccessLayer.Common;
using LorraTia.DataAccessLayer.Query;
using LorraTia.Domain.Common;
using LorraTia.Domain.User.Model;
using LorraTia.Domain.User.Service;
using LorraTia.Domain.UserGroup.Model;

namespace LorraTia.Domain.UserGroup.Service
{
    /// <summary>
    /// Manages the UserGroupClientPortalViewModel
    /// </summary>
    public class ManageUserGroupClientPortalViewModel : IManageUserGroupClientPortalViewModel
    {
        /// <summary>
        /// Created once per service instance and used only to derive the connection info from the
        /// user view model.
        /// </summary>
        private IManageUserViewModels manageUserViewModels = new ManageUserViewModels();

        /// <summary>
        /// Gets the  UserGroup Client Portal View Model
        /// </summary>
        public List<Dictionary<string, string>> GetUserGroupClientPortalViewModel(UserViewModel uvm, LorraTia.Common.Models.Paging paging)
        {
            SelectStmt totalQuery = new SelectStmt();
            var connectionInfo = manageUserViewModels.getUserConnectionInfo(uvm);
            var viewSql = UserGroupClientPortalViewModelMap.GetModelMap_GroupMembership();
            
            // Each generator works on the same totalQuery, so the select, from, restriction and
            // paging steps run in this order.
            SelectGenerateWithPaging.GenerateSelect(totalQuery, viewSql);
            SelectGenerateWithPaging.GenerateFrom(totalQuery, viewSql);
            DomainCommon.CreateRestrictions(uvm, viewSql, totalQuery, "pk");
            // The filters built from uvm and paging are handed to GeneratePaging together with the
            // paging values.
            var filterQuery = Setting.Model.UserGroupModelMap.processFiltersOnCalcFields(uvm, paging);
            SelectGenerateWithPaging.GeneratePaging(totalQuery, viewSql, filterQuery, paging);

            
            var manageQueryExec = new LorraTia.DataAccessLayer.Query.Common(connectionInfo);
            var sql = totalQuery.GetSQL();
            // Rows are fetched before the count step, because totalQuery is then passed to
            // GetRecordCount and its SQL is read again with the same paramList.
            var results = manageQueryExec.QueryAbacusDB(sql, totalQuery.paramList);


            
            // When paging is null, no count query runs and totalRecordCount is left unset, so only
            // the rows are returned.
            if (paging != null)
            {
                SelectGenerateWithPaging.GetRecordCount(totalQuery);
                var count = manageQueryExec.ScalarQueryAbacusDB<int>(totalQuery.GetSQL(), totalQuery.paramList);
                paging.totalRecordCount = count;
                
            }
            return results;
        }


        #region Admin Screen

        /// <summary>
        /// Gets the user group client portal view models by operator
        /// </summary>
        public List<Dictionary<string, string>> GetUserGroupCPVMByOperator(UserViewModel uvm, string appOperator)
        {
            // The new Paging carries nothing but this filter. complexFilters is created here if
            // the constructor left it null.
            var filter = new LorraTia.Common.Models.Paging();
            // For example, an appOperator of "ABC" yields one parenthesized filter, who = "ABC",
            // matched case-sensitively.
            var complexFilter = new LorraTia.Common.Models.complexFilter()
            {
                fieldName = "who",
                operation = "=",
                filterValue = appOperator,
                openParen = true,
                closeParen = true,
                caseSensitive = true
            };
            if (filter.complexFilters == null)
                filter.complexFilters = new List<LorraTia.Common.Models.complexFilter>();
            filter.complexFilters.Add(complexFilter);
            return GetUserGroupClientPortalViewModelDetail(uvm, filter);

        }

        /// <summary>
        /// Gets a user group client portal view model by uid
        /// </summary>
        public Dictionary<string, string> GetUserGroupCPVMByUid(UserViewModel uvm, string uid)
        {
            var filter = new LorraTia.Common.Models.Paging();
            var complexFilter = new LorraTia.Common.Models.complexFilter()
            {
                fieldName = "uid",
                operation = "=",
                filterValue = uid,
                openParen = true,
                closeParen = true,
                caseSensitive = true
            };
            if (filter.complexFilters == null)
                filter.complexFilters = new List<LorraTia.Common.Models.complexFilter>();
            filter.complexFilters.Add(complexFilter);
            // FirstOrDefault returns null when no row has this uid; if several rows match, only
            // the first is returned.
            return GetUserGroupClientPortalViewModelDetail(uvm, filter).FirstOrDefault();


        }


        /// <summary>
        /// Gets the  UserGroup Client Portal View Model Detail
        /// </summary>
        private List<Dictionary<string, string>> GetUserGroupClientPortalViewModelDetail(UserViewModel uvm, LorraTia.Common.Models.Paging paging)
        {
            // Builds the query with the same steps as GetUserGroupClientPortalViewModel but skips
            // the record count, so paging.totalRecordCount is never set here.
            SelectStmt totalQuery = new SelectStmt();
            var connectionInfo = manageUserViewModels.getUserConnectionInfo(uvm);
            var viewSql = UserGroupClientPortalViewModelMap.GetModelMap_GroupMembership();

            SelectGenerateWithPaging.GenerateSelect(totalQuery, viewSql);
            SelectGenerateWithPaging.GenerateFrom(totalQuery, viewSql);
            DomainCommon.CreateRestrictions(uvm, viewSql, totalQuery, "pk");
            var filterQuery = Setting.Model.UserGroupModelMap.processFiltersOnCalcFields(uvm, paging);
            SelectGenerateWithPaging.GeneratePaging(totalQuery, viewSql, filterQuery, paging);


            var manageQueryExec = new LorraTia.DataAccessLayer.Query.Common(connectionInfo);
            var sql = totalQuery.GetSQL();
            var results = manageQueryExec.QueryAbacusDB(sql, totalQuery.paramList);

            return results;
        }

        #endregion
    }
}
