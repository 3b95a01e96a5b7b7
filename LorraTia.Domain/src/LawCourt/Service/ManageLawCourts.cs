/*
 * Reads law courts from the database for a given user. Each method first resolves that user's
 * connection and then builds a select through LawCourtModelMap. It runs the select with
 * RunSQLQuery.GetAll and maps the resulting rows back into models. GetLawCourts applies no filter.
 * GetLawCourtByUid and GetLawCourtById each add one equality parameter on the mapped column and
 * return the first matching row, or null when no row matches.
 */
using LorraTia.DataAccessLayer.Commands;
using LorraTia.DataAccessLayer.Models;
using LorraTia.DataAccessLayer.Query;
using LorraTia.Domain.LawCourt.Model;
using LorraTia.Domain.User.Model;
using LorraTia.Domain.User.Service;
using System.Collections.Generic;
using System.Linq;

namespace LorraTia.Domain.LawCourt.Service
{
    public class ManageLawCourts : IManageLawCourts
    {
        IManageUserViewModels manageUserViewModels = new ManageUserViewModels();

        public List<LawCourtModel> GetLawCourts(UserViewModel uvm)
        {
            ConnectionInfo conInfo = manageUserViewModels.getUserConnectionInfo(uvm);

            var sQL = LawCourtModelMap.mapLawCourtCodeModelToDB();

            RunSQLQuery runSQLQuery = new RunSQLQuery();
            List<Dictionary<string, string>> dbFields = runSQLQuery.GetAll(sQL, conInfo,null);


            List<LawCourtModel> lawCourts = LawCourtModelMap.mapDBToLawCourtModel(dbFields);

            // The identity Select followed by ToList gives a new list that holds the same model
            // instances.
            List<LawCourtModel> returnCourts = lawCourts.Select(e => e).ToList();

            return returnCourts;
        }

        public LawCourtModel GetLawCourtByUid(UserViewModel uvm, string uid)
        {
            ConnectionInfo conInfo = manageUserViewModels.getUserConnectionInfo(uvm);
            Dictionary<string, string> LawCourtModelMapToLorraTiaDB = LawCourtModelMap.LawCourtModelMapToLorraTiaDB;

            // The parameter is keyed by the mapped column name (u_id), not the property name, and
            // is flagged CaseSensitive true, unlike the id lookup below.
            List<SqlParams> SQLParams = new List<SqlParams>()
            {
                new SqlParams() {paramName = LawCourtModelMapToLorraTiaDB["uid"], paramValue = uid, operation = "=", openParen = true, closeParen = true, CaseSensitive = true}
            };
            var sQL = LawCourtModelMap.mapLawCourtCodeModelToDB(SQLParams);

            RunSQLQuery runSQLQuery = new RunSQLQuery();
            // The same parameter list goes to both the builder and the runner, so the placeholder
            // in the generated WHERE gets its value.
            List<Dictionary<string, string>> dbFields = runSQLQuery.GetAll(sQL, conInfo, SQLParams);

            // FirstOrDefault yields null when no row matches; ValidateLawCourt depends on that
            // null to report a missing court.
            var ret = LawCourtModelMap.mapDBToLawCourtModel(dbFields).FirstOrDefault();

            return ret;
        }
        public LawCourtModel GetLawCourtById(UserViewModel uvm, string id)
        {
            ConnectionInfo conInfo = manageUserViewModels.getUserConnectionInfo(uvm);
            Dictionary<string, string> LawCourtModelMapToLorraTiaDB = LawCourtModelMap.LawCourtModelMapToLorraTiaDB;

            // Looks up by the id column with CaseSensitive false.
            List<SqlParams> SQLParams = new List<SqlParams>()
            {
                new SqlParams() {paramName = LawCourtModelMapToLorraTiaDB["id"], paramValue = id, operation = "=", openParen = true, closeParen = true, CaseSensitive = false}
            };
            var sQL = LawCourtModelMap.mapLawCourtCodeModelToDB(SQLParams);

            RunSQLQuery runSQLQuery = new RunSQLQuery();
            List<Dictionary<string, string>> dbFields = runSQLQuery.GetAll(sQL, conInfo, SQLParams);

            var ret = LawCourtModelMap.mapDBToLawCourtModel(dbFields).FirstOrDefault();

            return ret;
        }

    }
}
