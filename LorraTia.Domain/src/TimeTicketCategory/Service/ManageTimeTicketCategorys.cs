/*
 * Reads time ticket categories from the database that belongs to a user. Each method gets the
 * connection from the user service, builds an unfiltered SELECT through
 * TimeTicketCategoryModelMap, runs it with RunSQLQuery and maps the rows to models. The lookup by
 * uid loads every category and then picks the match in memory.
 */
using LorraTia.DataAccessLayer.Models;
using LorraTia.DataAccessLayer.Query;
using LorraTia.Domain.User.Service;
using LorraTia.Domain.User.Model;
using System.Collections.Generic;
using LorraTia.Domain.TimeTicketCategory.Model;
using System.Linq;

namespace LorraTia.Domain.TimeTicketCategory.Service
{
    public class ManageTimeTicketCategorys : IManageTimeTicketCategorys
    {
        private IManageUserViewModels manageUserViewModels = new ManageUserViewModels();
        /// <summary>
        /// Returns a list of Time Ticket Category
        /// </summary>
        /// <param name="uvm"></param>
        /// <returns></returns>
        public List<TimeTicketCategoryModel> GetTimeTicketCategorys(UserViewModel uvm)
        {
            // The connection comes from the user view model, so the same call can reach a
            // different database for each user.
            ConnectionInfo connectionInfo = manageUserViewModels.getUserConnectionInfo(uvm);

            // An empty filter selects every category and adds no joins.
            var selectStmt = TimeTicketCategoryModelMap.mapTimeTicketCategoryModelToDB("");

            var results = new RunSQLQuery().GetAll(selectStmt, connectionInfo);
            List<TimeTicketCategoryModel> returnResults = TimeTicketCategoryModelMap.mapDBToTimeTicketCategoryModel(results);

            // Returns a new list that holds the same model objects.
            return returnResults.Select(s => s).ToList();
        }

        /// <summary>
        /// Returns a List of TimeTicketCategory filtered by an uid
        /// </summary>
        /// <param name="uvm"></param>
        /// <param name="uid"></param>
        /// <returns></returns>
        public TimeTicketCategoryModel GetTimeTicketCategoryByUid(UserViewModel uvm, string uid)
        {
            ConnectionInfo connectionInfo = manageUserViewModels.getUserConnectionInfo(uvm);

            // The query has no filter, so the code is matched after every row has been loaded.
            var selectStmt = TimeTicketCategoryModelMap.mapTimeTicketCategoryModelToDB("");

            var results = new RunSQLQuery().GetAll(selectStmt, connectionInfo);
            List<TimeTicketCategoryModel> returnResults = TimeTicketCategoryModelMap.mapDBToTimeTicketCategoryModel(results);

            // Matches on categoryCode with case-sensitive string equality. It returns null when
            // nothing matches, which the existence validation treats as not found.
            return returnResults.Where(e => e.categoryCode == uid)
              .FirstOrDefault();
        }

    }
}
