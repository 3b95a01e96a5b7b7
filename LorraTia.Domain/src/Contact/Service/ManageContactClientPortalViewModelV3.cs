/*
 * Builds a SQL select for the requesting user's contact list step by step on one SelectStmtV3. It
 * then runs the statement on that user's connection and returns each result row as a string-keyed
 * dictionary.
 */
using LorraTia.Common;
using LorraTia.Common.Models;
using LorraTia.DataAccessLayer.Common;
using LorraTia.Domain.Common;
using LorraTia.Domain.Contact.Model;
using LorraTia.Domain.User.Service;
using LorraTia.Domain.User.Model;
using LorraTia.Domain.User.Validate;
using System.Collections.Generic;
using System.Web;
using LorraTia.DataAccessLayer.Query;

namespace LorraTia.Domain.Contact.Service
{
    public class ManageContactClientPortalViewModelV3 : IManageContactClientPortalViewModelV3
    {
        /// <summary>
        /// The select list, user-defined field columns, from clause, calculated-field filters,
        /// paging and restrictions are added to selectStmt in that order before GetSQL reads it.
        /// jsr is passed only to the user-defined field step.
        /// </summary>
        public List<Dictionary<string, string>> GeContactUidsV3(UserViewModel uvm, Paging paging, JSResponse<List<Dictionary<string, string>>> jsr = null)
        {
            SelectStmtV3 selectStmt = new SelectStmtV3();

            var connectionInfo = manageUserViewModels.getUserConnectionInfo(uvm);


            var modelMap = ContactClientPortalViewModelMapV3.GetModelMap_ForListV3(uvm);

            SelectGenerateWithPagingV3.GenerateSelect(selectStmt, modelMap, true,false);

            SelectGenerateWithPagingV3.GenerateSelectForUserDefinedFields(selectStmt, modelMap, paging, jsr);

            SelectGenerateWithPagingV3.GenerateFrom(selectStmt, modelMap);
            ContactModelMapV3.processFiltersOnCalcFields(uvm, paging, selectStmt);
            SelectGenerateWithPagingV3.GeneratePaging(selectStmt, modelMap, paging);

            DomainCommon.CreateRestrictionsAndWhereV3(uvm, modelMap, selectStmt, "pk");
            DataAccessLayer.Query.Common query = new DataAccessLayer.Query.Common(connectionInfo);
            // The ID field is passed as the bracketed table alias and uid column, so an alias X
            // and column Y give [X].[Y].
            SelectGenerateWithPagingV3.GetIDField(selectStmt, "[" + ContactModelMapV3.currentTable.DBTableAlias + "].[" + ContactModelMapV3.ContactModelMapToLorraTiaDB["uid"] + "]");

            List<Dictionary<string, string>> outModel = query.QueryAbacusDB(selectStmt.GetSQL(), (ICollection<DataAccessLayer.Commands.SqlParams>)selectStmt.paramList);

            return outModel;
        }

        #region class methods
        private IManageUserViewModels manageUserViewModels = new ManageUserViewModels();

        #endregion
    }
}
