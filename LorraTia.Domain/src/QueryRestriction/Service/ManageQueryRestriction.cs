/*
 * Reads query restriction rows over the connection resolved for the given user, and hands back the
 * restriction SQL stored on the user for a table alias. Each read builds a select through
 * QueryRestrictionModelMap, runs it with RunSQLQuery and maps the string rows back into models.
 * The filtered lookup passes the same SqlParams both to the select builder and to the query
 * runner.
 */
using LorraTia.Common.Models;
using LorraTia.DataAccessLayer.Commands;
using LorraTia.DataAccessLayer.Common;
using LorraTia.DataAccessLayer.Models;
using LorraTia.DataAccessLayer.Query;
using LorraTia.Domain.QueryRestriction.Model;
using LorraTia.Domain.User.Model;
using LorraTia.Domain.User.Service;
using LorraTia.Domain.Zip.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LorraTia.Domain.QueryRestriction.Service
{
    public class ManageQueryRestriction : IManageQueryRestriction
    {

        /// <summary>
        /// Each instance creates its own ManageUserViewModels, which this class uses only to
        /// resolve the connection for the passed user.
        /// </summary>
        IManageUserViewModels manageUserViewModels = new ManageUserViewModels();

        public List<QueryRestrictionModel> GetQueryRestrictions(UserViewModel uvm)
        {
            ConnectionInfo conn = this.manageUserViewModels.getUserConnectionInfo(uvm);

            SelectStmt selectStmt = QueryRestrictionModelMap.mapQueryRestrictionModelToDB();

            List<Dictionary<string, string>> results = new RunSQLQuery().GetAll(selectStmt, conn, null);
            List<QueryRestrictionModel> model = QueryRestrictionModelMap.mapDBToQueryRestrictionModel(results);
            // Only restrictions whose tableAlias is exactly MATTERS, EVENTS or NAMES are kept. The
            // comparison is case-sensitive, so a row stored as "matters" is dropped.
            List<QueryRestrictionModel> tempModel = model.Where(e => (e.tableAlias == "MATTERS" || e.tableAlias == "EVENTS" || e.tableAlias == "NAMES")).ToList();
            tempModel = tempModel.Select(e =>
            {
                // Double quotes become single quotes, so name = "X" turns into name = 'X'. The
                // kept models are changed in place.
                e.queryString = e.queryString.Replace('"', '\'');
                return e;
            }).ToList();
            return tempModel;

        }

        public List<QueryRestrictionModel> GetQueryRestrictionsByIDAndAlias(UserViewModel uvm, string restrictionID, string tableAlias)
        {
            ConnectionInfo conn = this.manageUserViewModels.getUserConnectionInfo(uvm);

            Dictionary<string, string> QueryRestrictionModelMapToLorraTiaDB = QueryRestrictionModelMap.QueryRestrictionModelMapToLorraTiaDB;
            // The first condition opens a parenthesis and carries the AND connector, and the
            // second closes it. Together they form one group that requires both the id and the
            // tableAlias to match.
            List<SqlParams> sqlParams = new List<SqlParams> {
                new SqlParams {
                    paramName = QueryRestrictionModelMapToLorraTiaDB["id"],
                    paramValue = restrictionID,
                    operation = "=",
                    connector = "AND",
                    openParen =  true,

                },
                new SqlParams {
                    paramName = QueryRestrictionModelMapToLorraTiaDB["tableAlias"],
                    paramValue = tableAlias,
                    operation = "=",
                    closeParen = true,
                }
            };
            SelectStmt selectStmt = QueryRestrictionModelMap.mapQueryRestrictionModelToDB(sqlParams);

            // The same sqlParams list that shaped the where clause goes to GetAll, whereas the
            // unfiltered read passes null.
            List<Dictionary<string, string>> results = new RunSQLQuery().GetAll(selectStmt, conn, sqlParams);
            return QueryRestrictionModelMap.mapDBToQueryRestrictionModel(results);
        }


        public string GetConvertedSQL(UserViewModel uvm, string DBTableAlias)
        {
            // A null user, or a user without restrictions, yields an empty string. An unrecognised
            // alias falls through to null, so callers can receive two different empty results.
            Restrictions restrictions = uvm == null ? null : uvm.restrictions;
            if (restrictions == null)
            {
                return "";
            }
            // The alias is upper-cased before matching, so "events" and "Events" both return
            // eventRestrictionSQL. NAMES returns the contact restriction SQL.
            switch (DBTableAlias.ToUpper())
            {
                case "EVENTS":
                    {
                        return restrictions.eventRestrictionSQL;
                    }
                case "MATTERS":
                    {
                        return restrictions.matterRestrictionSQL; 
                    }
                case "NAMES":
                    {
                        return restrictions.contactRestrictionSQL; 
                    }
            }
            return null;
        }
    }
}
