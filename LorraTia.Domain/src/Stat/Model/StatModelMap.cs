/*
 * Translates between StatModel and the Stat table. It maps property names to column names, turns
 * query rows into models, and builds select, insert, update and delete statements through the
 * shared generators. It also fills in the defaults that ManageStats applies before saving. The
 * single static column map is the source of every column name used here.
 */
using System;
using System.Collections.Generic;
using LorraTia.DataAccessLayer.Commands;
using LorraTia.DataAccessLayer.Common;
using LorraTia.Domain.Stat.Service;
using LorraTia.Domain.User.Model;

namespace LorraTia.Domain.Stat.Model
{
    public static class StatModelMap
    {
        /// <summary>
        /// Keys are StatModel property names and values are column names. Every method here looks
        /// columns up by these literal keys, so a renamed property needs its key changed too.
        /// </summary>
        private static Dictionary<string, string> statsModelMapToLorraTiaDB = new Dictionary<string, string>()
        {
            { "userId", "userid" },
            { "type", "type" },
            { "optionId", "optionid" },
            { "count", "count" },
            { "pk", "pk" }
        };

        public static Dictionary<string, string> StatModelMapToLorraTiaDB
        {
            get
            {
                return statsModelMapToLorraTiaDB;
            }
        }

        /// <summary>
        /// Table metadata for "Stat", shared by every statement built here and by ManageStats.
        /// </summary>
        public static TableProperties currentTable = TableMap.GetTableMap("Stat");

        /// <summary>
        /// Indexes each row by column name, so a row without one of the five columns throws
        /// KeyNotFoundException. A count of "7" becomes 7, while "" or "abc" becomes null instead
        /// of failing.
        /// </summary>
        public static List<StatModel> mapDBToStatModel(List<Dictionary<string, string>> dbFields)
        {
            List<StatModel> stats = new List<StatModel>();
            Dictionary<string, string> fieldMap = StatModelMapToLorraTiaDB;
            foreach (Dictionary<string, string> field in dbFields)
            {
                var stat = new StatModel();
                stat.userId = field[fieldMap["userId"]];
                stat.type = field[fieldMap["type"]];
                stat.optionId = field[fieldMap["optionId"]];
                stat.count = Int64.TryParse(field[fieldMap["count"]], out long count) ? count : (long?)null;
                stat.pk = Int64.TryParse(field[fieldMap["pk"]], out long pk) ? pk : (long?)null;
                stats.Add(stat);
            }
            return stats;
        }

        /// <summary>
        /// With no parameters the WHERE text stays empty and every row is selected. Otherwise the
        /// same list both builds the clause and goes along to SelectGenerate.
        /// </summary>
        public static SelectStmt mapStatModelToDB(List<SqlParams> sqlParams = null)
        {
            string where = "";
            if(sqlParams != null)
            {
                where = WhereGenerate.mapGenerateWhereClause(sqlParams, currentTable);
            }

            return SelectGenerate.mapSelect(StatModelMapToLorraTiaDB, currentTable, where, sqlParams);

        }

        /// <summary>
        /// Blank type becomes QUERY, blank optionId becomes "W_WEBAPI", and null count becomes 1.
        /// userId is always overwritten with the caller's appOperator, so a userId set by the
        /// caller never reaches the database.
        /// </summary>
        public static void MapStatDefaults(UserViewModel uvm, StatModel vm)
        {
            vm.type = string.IsNullOrWhiteSpace(vm.type) ? StatMode.QUERY : vm.type;
            vm.optionId = string.IsNullOrWhiteSpace(vm.optionId) ? "W_WEBAPI" : vm.optionId;
            vm.count = vm.count == null ? 1 : vm.count;
            vm.userId = uvm.user.appOperator;
        }

        /// <summary>
        /// Keys the update on vm.pk through the "pk" column, so pk must be set before calling.
        /// </summary>
        public static UpdateStmt mapUpdate(StatModel vm, StatModel origVm)
        {
            return UpdateGenerate.mapUpdate<StatModel>(vm, origVm, statsModelMapToLorraTiaDB,
                currentTable, vm.pk, "pk");
        }

        public static InsertStmt mapInsert(StatModel vm)
        {
            return InsertGenerate.mapInsert<StatModel>(vm, statsModelMapToLorraTiaDB,
                currentTable, vm.pk, "pk");
        }

        public static DeleteStmt mapDelete(object uid)
        {
            return DeleteGenerate.mapDelete(statsModelMapToLorraTiaDB, currentTable, uid, "pk");
        }

        /// <summary>
        /// Targets rows by the userid/type/optionid triple instead of pk, so every row matching all
        /// three is deleted. It uses named ":" parameters and bracketed column names with no table
        /// alias, to match the bare table name in From.
        /// </summary>
        public static DeleteStmt mapDelete(string userId, string type, string optionId)
        {
            DeleteStmt deleteStatement = new DeleteStmt();
            Dictionary<string, string> fieldMap = StatModelMapToLorraTiaDB;

            deleteStatement.paramList.Add(new SqlParams { paramName = ":userId", paramValue = userId });
            deleteStatement.paramList.Add(new SqlParams { paramName = ":type", paramValue = type });
            deleteStatement.paramList.Add(new SqlParams { paramName = ":optionId", paramValue = optionId });
            deleteStatement.From = $"{currentTable.DBTableName}";
            deleteStatement.Where = $"[{fieldMap["userId"]}] = :userId AND ";
            deleteStatement.Where += $"[{fieldMap["type"]}] = :type AND ";
            deleteStatement.Where += $"[{fieldMap["optionId"]}] = :optionId ";

            return deleteStatement;
        }

    }
}
