/*
 * Reads law links from the user's database and keeps only those whose app is 'BO'.
 */
using LorraTia.DataAccessLayer.Commands;
using LorraTia.DataAccessLayer.Models;
using LorraTia.DataAccessLayer.Query;
using LorraTia.Domain.LawLink.Model;
using LorraTia.Domain.User.Model;
using LorraTia.Domain.User.Service;
using System.Collections.Generic;
using System.Linq;

namespace LorraTia.Domain.LawLink.Service
{
    public class ManageLawLinks : IManageLawLinks
    {
        private IManageUserViewModels manageUserViewModels = new ManageUserViewModels();

        /// <summary>
        /// Selects every row with no where clause, then filters on app in memory.
        /// </summary>
        public List<LawLinkModel> GetLawLinks(UserViewModel uvm)
        {
            ConnectionInfo conn = manageUserViewModels.getUserConnectionInfo(uvm);
            var selectClause = LawLinkModelMap.mapLawLinkModelToDB();
            var dbResults = new RunSQLQuery().GetAll(selectClause, conn);
            List<LawLinkModel> mapped = LawLinkModelMap.mapDBToLawLinkModel(dbResults);
            return mapped.Where(e => e.app == "BO").ToList();
        }

        public LawLinkModel GetLawLinkByLinkId(UserViewModel uvm, string linkId)
        {
            ConnectionInfo conn = manageUserViewModels.getUserConnectionInfo(uvm);
            var LawLinkModelMapDict = LorraTia.Domain.LawLink.Model.LawLinkModelMap.LawLinkModelMapToLorraTiaDB;
            // Builds the condition (id = linkId AND app = 'BO'). The parenthesis opens on the
            // first parameter and closes on the second. The same list is passed to the query run
            // so that its values are bound.
            List<SqlParams> sqlParams = new List<SqlParams>()
            {
                new SqlParams() { paramName = LawLinkModelMapDict["linkId"],    paramValue = linkId,    operation = "=",    connector = "AND",  openParen = true},
                new SqlParams() { paramName = LawLinkModelMapDict["app"],       paramValue = "BO",      operation = "=",    closeParen = true}
            };
            var selectClause = LawLinkModelMap.mapLawLinkModelToDB(sqlParams);
            var dbResults = new RunSQLQuery().GetAll(selectClause, conn, sqlParams);
            // Returns the first matching link, or null when none matches.
            return LawLinkModelMap.mapDBToLawLinkModel(dbResults).FirstOrDefault();
        }
    }
}
