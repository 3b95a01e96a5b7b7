/*
 * Maps user option rows between the database and UserOptionModel, and builds select, insert,
 * update and delete statements for them through the shared generators. A seven-entry dictionary
 * pairs property names with columns. Each statement method passes that dictionary along with
 * currentTable, the table properties for "UserOption". MapUserOptionDefaults fills application and
 * appOperator on a model from a UserViewModel.
 */
using LorraTia.DataAccessLayer.Commands;
using LorraTia.DataAccessLayer.Common;
using LorraTia.Domain.User.Model;
using System;
using System.Collections.Generic;

namespace LorraTia.Domain.Setting.Model
{
    public static class UserOptionModelMap
    {
        /// <summary>
        /// Keys are UserOptionModel property names and values are column names. uid maps to the
        /// uniqueidentifier column, and "uid" is the key property name that the insert, update and
        /// delete generators receive.
        /// </summary>
        static Dictionary<String, String> userOptionModelMapToLorraTiaDB = new Dictionary<String, String>()
        {
            {  "uid", "uniqueidentifier"},
            { "appOperator", "userid"},
            { "application", "application"},
            { "section", "section"},
            { "settingName", "name"},
            { "settingValue", "value"},
            { "settingData", "data"}
        };

        public static Dictionary<String, String> UserOptionModelMapToLorraTiaDB
        {
            get
            {
                return userOptionModelMapToLorraTiaDB;
            }
        }


        public static List<UserOptionModel> mapDBToUserOptionModel(List<Dictionary<String, String>> dbFields)
        {
            List<UserOptionModel> mapedLorraTiaAPI = new List<UserOptionModel>();

            Dictionary<String, String> mapToDBDict = UserOptionModelMapToLorraTiaDB;

            foreach (Dictionary<String, String> dbField in dbFields)

            {
                long outRecord;

                // uid is parsed with Int64.TryParse, so a non-numeric or empty column gives null.
                // Every other column is copied as text, and a row lacking any mapped column throws
                // KeyNotFoundException.
                UserOptionModel lorraTiaFields = new UserOptionModel()
                {
                    uid = Int64.TryParse(dbField[mapToDBDict["uid"]], out outRecord) ? (long?)outRecord : null,
                    appOperator = dbField[mapToDBDict["appOperator"]],
                    application = dbField[mapToDBDict["application"]],
                    section = dbField[mapToDBDict["section"]],
                    settingName = dbField[mapToDBDict["settingName"]],
                    settingValue = dbField[mapToDBDict["settingValue"]],
                    settingData = dbField[mapToDBDict["settingData"]]
                };
                mapedLorraTiaAPI.Add(lorraTiaFields);
            }
            return mapedLorraTiaAPI;
        }

        public static SelectStmt mapUserOptionModelToDB(List<SqlParams> sqlParams = null)
        {
            String where = "";

            // A null parameter list skips WhereGenerate and passes an empty where string to
            // SelectGenerate.
            if (sqlParams != null)
            {
                where = WhereGenerate.mapGenerateWhereClause(sqlParams, currentTable);
            }

            return SelectGenerate.mapSelect(userOptionModelMapToLorraTiaDB, currentTable, where, sqlParams);
        }

        public static void MapUserOptionDefaults(UserViewModel uvm, UserOptionModel vm)
        {
            // Only a null, empty or whitespace application is replaced with "WEBAPI". appOperator
            // is overwritten from the user record on every call, even when it is already set.
            vm.application = String.IsNullOrWhiteSpace(vm.application) ? "WEBAPI" : vm.application;
            vm.appOperator = uvm.user.appOperator;
        }


        public static UpdateStmt mapUpdate(UserOptionModel vm, UserOptionModel origVm)

        {

            // call common map update fuction

            return UpdateGenerate.mapUpdate<UserOptionModel>(vm, origVm, userOptionModelMapToLorraTiaDB, currentTable, vm.uid, "uid");
        }


        public static InsertStmt mapInsert(UserOptionModel vm)

        {

            // call common map insert function

            return InsertGenerate.mapInsert<UserOptionModel>(vm, userOptionModelMapToLorraTiaDB, currentTable, vm.uid, "uid");
        }

        public static DeleteStmt mapDelete(object uid)
        {

            // call common map delete function

            return DeleteGenerate.mapDelete(userOptionModelMapToLorraTiaDB, currentTable, uid, "uid");



        }

        public static TableProperties currentTable = TableMap.GetTableMap("UserOption");
    }
}
