/*
 * Reads activity codes from the database for a user. Each method gets that user's connection info
 * and builds a select from ActivityCodeModelMap. It runs the select with RunSQLQuery.GetAll and
 * maps the returned rows, dictionaries of column name to string, back into ActivityCodeModel
 * objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LorraTia.Common;


using LorraTia.Domain.ActivityCode.Model;

using LorraTia.Domain.User.Model;
using LorraTia.Domain.User.Service;
using LorraTia.DataAccessLayer.Commands;
using LorraTia.DataAccessLayer.Common;
using LorraTia.DataAccessLayer.Models;
using LorraTia.DataAccessLayer.Query;

namespace LorraTia.Domain.ActivityCode.Service
{
    //gets and sets for ActivityCodes
    public class ManageActivityCodes : IManageActivityCodes
    {
        IManageUserViewModels manageUserViewModels = new ManageUserViewModels();
        
        //method for getting ActivityCodes
        public List<ActivityCodeModel> GetActivityCodes(UserViewModel uvm)
        {
            
            DataAccessLayer.Models.ConnectionInfo cnn = manageUserViewModels.getUserConnectionInfo(uvm);
            // The string overload with an empty where selects every mapped column of the activity
            // code table with no filter, so all codes come back.
            SelectStmt SQL = ActivityCodeModelMap.mapActivityCodeModelToDB("");
            List<Dictionary<string, string>> results = new RunSQLQuery().GetAll(SQL, cnn, null);

            List<ActivityCodeModel> activityCodes = ActivityCodeModelMap.mapDBToActivityCodeModel(results);
            var lstActivityCodes = activityCodes.Select(e => e).ToList();

            return lstActivityCodes;
        }

        public ActivityCodeModel GetActivityCodeByUid(UserViewModel uvm, string uid)
        {
            DataAccessLayer.Models.ConnectionInfo cnn = manageUserViewModels.getUserConnectionInfo(uvm);
            Dictionary<string, string> activityCodeDbFieldNames = ActivityCodeModelMap.ActivityCodeModelMapToLorraTiaDB;
            List<SqlParams> sqlParams = new List<SqlParams>
            {
                new SqlParams
                {
                    // Column name and value are both upper-cased, so a uid of "ab12" is compared
                    // as "AB12" against ACTIVITY_CODE with the "=" operation.
                    paramName = activityCodeDbFieldNames["activityCode"].ToUpper(),
                    paramValue = uid.ToUpper(),
                    operation = "=",
                    openParen = true,
                    closeParen = true,
                }
            };
            SelectStmt SQL = ActivityCodeModelMap.mapActivityCodeModelToDB(sqlParams);
            // The same parameter list goes both into the generated where clause and to GetAll.
            List<Dictionary<string, string>> results = new RunSQLQuery().GetAll(SQL, cnn, sqlParams);
            // No matching row gives null, and if several rows match only the first is returned.
            var activityCodeModel = ActivityCodeModelMap.mapDBToActivityCodeModel(results).FirstOrDefault();

            return activityCodeModel;
        }

    }
}
