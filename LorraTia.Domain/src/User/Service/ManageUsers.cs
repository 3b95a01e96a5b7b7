/*
 * Reads users from the company database named by the caller's view model and writes
 * password-attempt updates. Each query takes its connection details from the view model, builds a
 * select from the user map, runs it, maps the rows to UserModel and then filters the list or picks
 * one entry. Lookups by web user id and by app operator add parameterized conditions and, by
 * default, also require the active flag.
 */
using LorraTia.DataAccessLayer.Commands;
using LorraTia.DataAccessLayer.Common;
using LorraTia.DataAccessLayer.Models;
using LorraTia.DataAccessLayer.Query;
using LorraTia.Domain.Common.Service;
using LorraTia.Domain.User.Model;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using LorraTia.Common.Models;

namespace LorraTia.Domain.User.Service
{
    public class ManageUsers : IManageUsers
    {
        /// <summary>
        /// Supplies the connection info for the current user's company on every call.
        /// </summary>
        IManageUserViewModels manageUserViewModels = new ManageUserViewModels();

        public List<UserModel> GetUsers(UserViewModel uvm)
        {
            ConnectionInfo cnInfo = manageUserViewModels.getUserConnectionInfo(uvm);

            SelectStmt selectStmt = UserModelMap.mapUserModelToDB(uvm);
            RunSQLQuery sqlq = new RunSQLQuery();
            List<Dictionary<string, string>> dbFields = sqlq.GetAll(selectStmt, cnInfo);
            List<UserModel> userModels = UserModelMap.mapDBToUserModel(dbFields);

            // The select has no where clause, so every user row is fetched and inactive users are
            // dropped in memory.
            var userModelsActive = userModels.Where(
                e => e.active == true)?.ToList();

            return userModelsActive;
        }

        public List<UserModel> GetUsersByName(UserViewModel uvm, string name)
        {
            ConnectionInfo cnInfo = manageUserViewModels.getUserConnectionInfo(uvm);

            SelectStmt selectStmt = UserModelMap.mapUserModelToDB(uvm);
            RunSQLQuery sqlq = new RunSQLQuery();
            List<Dictionary<string, string>> dbFields = sqlq.GetAll(selectStmt, cnInfo);
            List<UserModel> userModels = UserModelMap.mapDBToUserModel(dbFields);

            // Matching is a case-sensitive substring search on either name, applied in memory
            // after all rows are fetched. An empty name matches every active user, since "" is
            // contained in "Smith". A null name makes Contains throw ArgumentNullException.
            var userModelsActive = userModels.Where(
                e => (
                    e.lastname.Contains(name) ||
                    e.firstname.Contains(name)
                ) &&
                e.active == true)?.ToList();

            return userModelsActive;
        }

        public UserModel GetUserByWebUserId(UserViewModel uvm, bool OnlyActiveUsers = true)
        {
            ConnectionInfo cnInfo = manageUserViewModels.getUserConnectionInfo(uvm);

            Dictionary<string, string> mapper = UserModelMap.UserModelMapToLorraTiaDB;

            string connect = null;
            bool openParen = false;
            // With only the id condition, the parameter has no connector or parenthesis. When
            // active users are required, the first parameter carries the AND connector and the
            // opening parenthesis, and the active parameter carries the closing one.
            if (OnlyActiveUsers)
            {
                connect = "AND";
                openParen = true;
            }

            List<SqlParams> queryParams = new List<SqlParams>()
            {
                new SqlParams()
                {
                    // The web user id comparison is marked case-insensitive. The app operator
                    // lookup below leaves CaseSensitive unset.
                    paramName = mapper["webUserID"],
                    paramValue = uvm.user.webUserID,
                    operation = "=",
                    connector = connect,
                    openParen = openParen,
                    CaseSensitive = false
                }
            };

            if (OnlyActiveUsers)
            {
                queryParams.Add(
                    new SqlParams()
                    {
                        paramName = mapper["active"],
                        paramValue = "true",
                        operation = "=",
                        Type = DbType.Boolean,
                        closeParen = true
                    }
                );
            }

            SelectStmt selectStmt = UserModelMap.mapUserModelToDB(uvm, queryParams);
            RunSQLQuery sqlq = new RunSQLQuery();
            // The same parameter list is passed both to building the statement and to running it.
            List<Dictionary<string, string>> dbFields = sqlq.GetAll(selectStmt, cnInfo, queryParams);
            // If several rows match, the first one returned is used; no match gives null.
            UserModel userModel = UserModelMap.mapDBToUserModel(dbFields).FirstOrDefault();

            return userModel;
        }

        public UserModel GetUserByAppOperator(UserViewModel uvm, string appOperator, bool OnlyActiveUsers = true)
        {
            ConnectionInfo cnInfo = manageUserViewModels.getUserConnectionInfo(uvm);
            Dictionary<string, string> mapper = UserModelMap.UserModelMapToLorraTiaDB;

            string connect = null;
            bool openParen = false;
            if (OnlyActiveUsers)
            {
                connect = "AND";
                openParen = true;
            }

            List<SqlParams> queryParams = new List<SqlParams>()
            {
                new SqlParams()
                {
                    paramName = mapper["appOperator"],
                    paramValue = appOperator,
                    operation = "=",
                    connector = connect,
                    openParen = openParen
                }
            };

            if (OnlyActiveUsers)
            {
                queryParams.Add(
                    new SqlParams()
                    {
                        paramName = mapper["active"],
                        paramValue = "true",
                        operation = "=",
                        Type = DbType.Boolean,
                        closeParen = true
                    }
                );
            }


            SelectStmt selectStmt = UserModelMap.mapUserModelToDB(uvm, queryParams);
            RunSQLQuery sqlq = new RunSQLQuery();
            List<Dictionary<string, string>> dbFields = sqlq.GetAll(selectStmt, cnInfo, queryParams);
            UserModel userModel = UserModelMap.mapDBToUserModel(dbFields).FirstOrDefault();

            return userModel;
        }

        public bool SaveUserPwdAttempts(UserViewModel uvm, dynamic uid, dynamic model, JSResponse<UserModel> jsr)
        {
            ConnectionInfo cnInfo = manageUserViewModels.getUserConnectionInfo(uvm);
            // Because model is dynamic, setting pk is resolved at runtime and throws a binder
            // exception if the object's runtime type has no settable pk.
            model.pk = uid;
            UpdateStmt updateStmt = UserModelMap.mapUpdate(model, cnInfo);
            
            LorraTia.DataAccessLayer.Commands.Common common = new LorraTia.DataAccessLayer.Commands.Common(cnInfo);
            bool didItWork = common.UpdateAbacusDBwParams(updateStmt.GetSQL(), updateStmt.paramList, UserModelMap.currentTable);

            IManageCommon manageCommon = new ManageCommon();
            // After the update, the same row is passed to FillNulls, identified by the table's pk
            // column and uid.
            bool didItWork2 = manageCommon.FillNulls(uvm, UserModelMap.currentTable, UserModelMap.UserModelMapToLorraTiaDB["pk"], uid);

            return true;
        }
    }
}
