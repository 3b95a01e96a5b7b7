/*
 * Reads user group rows over the user's connection: either all of them, or only those whose column
 * mapped from who matches an operator. Both methods get the connection info, build a select
 * through UserGroupModelMap, run it with RunSQLQuery and map the rows to UserGroupModel objects.
 */
using LorraTia.DataAccessLayer.Commands;
using LorraTia.DataAccessLayer.Common;
using LorraTia.DataAccessLayer.Query;
using LorraTia.Domain.Setting.Model;
using LorraTia.Domain.User.Model;
using LorraTia.Domain.User.Service;
using System.Collections.Generic;

namespace LorraTia.Domain.Setting.Service
{
    public class ManageUserGroup : IManageUserGroup
    {
        IManageUserViewModels manageUserViewModels = new ManageUserViewModels();

        public List<UserGroupModel> GetSettingsForUserGroup(UserViewModel uvm)
        {
            var ci = manageUserViewModels.getUserConnectionInfo(uvm);

            var sqlStmt = UserGroupModelMap.mapUserGroupModelToDB();

            List<Dictionary<string, string>> results = new RunSQLQuery().GetAll(sqlStmt, ci);

            return UserGroupModelMap.mapDBToUserGroupModel(results);
        }

        public List<UserGroupModel> GetSettingsForUserGroupByAppOperator(UserViewModel uvm, string appOperator)
        {
            var ci = manageUserViewModels.getUserConnectionInfo(uvm);

            var fieldsMap = UserGroupModelMap.UserGroupModelMapToLorraTiaDB;

            var sqlParams = new List<SqlParams>
            {
                new SqlParams {paramName = fieldsMap["who"],paramValue = appOperator,operation = "=",openParen = true,closeParen = true, CaseSensitive = false}
            };

            var sqlStmt = UserGroupModelMap.mapUserGroupModelToDB(sqlParams);

            // The same parameter list goes to both the statement builder and the query runner.
            List<Dictionary<string, string>> results = new RunSQLQuery().GetAll(sqlStmt, ci, sqlParams);

            return UserGroupModelMap.mapDBToUserGroupModel(results);
        }
    }
}
