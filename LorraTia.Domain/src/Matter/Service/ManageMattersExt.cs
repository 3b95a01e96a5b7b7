/*
 * Loads extended matter records for a user and maps them to MatterExtModel objects. Both public
 * methods build the statement from MatterExtModelMap using the user's combined matter and
 * ethical-wall restriction SQL, then add a client-level restriction and rewrite its client column
 * reference to NAMES.[id] before running the query on the user's connection. The list method also
 * fills the total record count when paging is given, while the single-record method fetches
 * without paging and picks the match in memory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LorraTia.Domain.Matter.Model;
using LorraTia.Common.Models;
using LorraTia.Domain.User.Model;
using LorraTia.Domain.User.Service;
using LorraTia.Domain.Common;
using LorraTia.DataAccessLayer.Common;
using LorraTia.DataAccessLayer.Models;
using LorraTia.DataAccessLayer.Query;
using LorraTia.DataAccessLayer.Commands;
using LorraTia.DataAccessLayer;
using LorraTia.Domain.QueryRestriction.Service;
using LorraTia.Common;

namespace LorraTia.Domain.Matter.Service
{
    public class ManageMattersExt : IManageMattersExt
    {
        IManageQueryRestriction manageQueryRestriction = new ManageQueryRestriction();
        IManageUserViewModels manageUserViewModels = new ManageUserViewModels();

        public List<MatterExtModel> GetMattersExt(UserViewModel uvm, Paging paging)
        {
            ConnectionInfo ci = manageUserViewModels.getUserConnectionInfo(uvm);

            // The ?. operators pass null for both restriction strings when the user has no
            // restrictions object.
            string matterRestrictionXSQL = DomainCommon.CombineRestrictions(uvm, uvm.restrictions?.matterRestrictionSQL, uvm.restrictions?.ethicalWallMatterRestrictionSQL);

            SelectStmt selectStmt = MatterExtModelMap.mapMatterExtModelToDB(matterRestrictionXSQL, paging);

            // The client column name comes from the model map and is wrapped in brackets for the
            // field-level restriction.
            string sqlClientFieldName = "[" + MatterExtModelMap.MatterExtModelMapToLorraTiaDB["clientId"] + "]";
            DomainCommon.CreateRestrictions_FieldLevel(uvm, null, selectStmt, sqlClientFieldName, null, false);
            // String.Replace is case-sensitive, so only the exact text "[clientid]" in the WHERE
            // clause becomes NAMES.[id]; this must run after CreateRestrictions_FieldLevel has
            // written the clause.
            selectStmt.Where = selectStmt.Where.Replace("[clientid]", "NAMES.[id]");

            LorraTia.DataAccessLayer.Query.Common qc = new LorraTia.DataAccessLayer.Query.Common(ci);

            RunSQLQuery q = new RunSQLQuery();
            List<Dictionary<string, string>> lVal = q.GetAll(selectStmt, ci, selectStmt.paramList);

            List<MatterExtModel> matterList = MatterExtModelMap.mapDBToMatterExtModel(lVal);

            if (paging != null)
            {
                // The count runs through qc with the same paramList as the row query.
                MatterExtModelMap.GetRecordCount(selectStmt);
                int totalcount = qc.ScalarQueryAbacusDB<int>(selectStmt.GetSQL(), selectStmt.paramList);
                paging.totalRecordCount = totalcount;
            }

            return matterList;
        }

        public MatterExtModel GetMattersExtByUid(UserViewModel uvm, string matterNum)
        {
            ConnectionInfo ci = manageUserViewModels.getUserConnectionInfo(uvm);

            string matterRestrictionXSQL = DomainCommon.CombineRestrictions(uvm, uvm.restrictions?.matterRestrictionSQL, uvm.restrictions?.ethicalWallMatterRestrictionSQL);

            SelectStmt selectStmt = MatterExtModelMap.mapMatterExtModelToDB(matterRestrictionXSQL, null);

            string sqlClientFieldName = "[" + MatterExtModelMap.MatterExtModelMapToLorraTiaDB["clientId"] + "]";
            DomainCommon.CreateRestrictions_FieldLevel(uvm, null, selectStmt, sqlClientFieldName, null, false);
            selectStmt.Where = selectStmt.Where.Replace("[clientid]", "NAMES.[id]");
            LorraTia.DataAccessLayer.Query.Common qc = new LorraTia.DataAccessLayer.Query.Common(ci);

            RunSQLQuery q = new RunSQLQuery();
            List<Dictionary<string, string>> lVal = q.GetAll(selectStmt, ci);
            List<MatterExtModel> matterList = MatterExtModelMap.mapDBToMatterExtModel(lVal);

            // With null paging every restricted row is loaded and the match on matterNum is found
            // in memory; no match yields null, and duplicates resolve to the first mapped row.
            MatterExtModel matterEx = matterList.Where(v => v.matterNum == matterNum).FirstOrDefault();

            return matterEx;
        }

        /// <summary>
        /// Matter table properties are loaded once for the type; their DBTableAlias scopes the
        /// restriction lookup below.
        /// </summary>
        static TableProperties currentTable = TableMap.GetTableMap("Matter");

        private string GetConvertedSQL(UserViewModel uvm)
        {
            IManageUserViewModels manageUserViewModels = new ManageUserViewModels();
            // Passes a null restriction ID when uvm is null; with no matching restriction the
            // method returns an empty string, and otherwise the stored xSQL query string is
            // converted to SQL.
            QueryRestriction.Model.QueryRestrictionModel qrm = manageQueryRestriction.GetQueryRestrictionsByIDAndAlias(uvm, uvm!=null ? uvm.restrictions?.matterRestrictionID:null, currentTable.DBTableAlias).FirstOrDefault();

            if (qrm == null)
            {
                return "";
            }

            string xsql = qrm.queryString;
            string sql = xSQLUtilities.ConvertXsqlToSql(xsql);

            return sql;
        }
    }
}
