/*
 * Translates between query restriction records and the database. A fixed map pairs each model
 * property name with its column name. Rows that arrive as column-to-value dictionaries are turned
 * into models through that map, and a select over the same columns is built for the
 * "QueryRestriction" table, filtered when parameters are given.
 */
using LorraTia.DataAccessLayer.Commands;
using LorraTia.DataAccessLayer.Common;
using System.Collections.Generic;

namespace LorraTia.Domain.QueryRestriction.Model
{
    public class QueryRestrictionModel
    {
        public string uid { get; set; }
        public string queryString { get; set; }
        public string description { get; set; }
        public string id { get; set; }
        public string tableAlias { get; set; }
    }

    public static class QueryRestrictionModelMap
    {
        /// <summary>
        /// Keys are model property names and values are column names. Reading rows and building the
        /// select both use this one map, so a new property needs an entry here as well as an
        /// assignment in mapDBToQueryRestrictionModel.
        /// </summary>
        private static Dictionary<string, string> queryRestrictionsViewModelMapToLorraTiaDB = new Dictionary<string, string>
        {
            {"uid", "u_id" },
            {"id", "id" },
            {"queryString", "string"},
            {"description", "descript"},
            {"tableAlias", "dbf_alias" }
        };

        /// <summary>
        /// Looked up once, when the class is first used, and shared by every call.
        /// </summary>
        private static TableProperties currentTable = TableMap.GetTableMap("QueryRestriction");
        public static Dictionary<string, string> QueryRestrictionModelMapToLorraTiaDB { get { return queryRestrictionsViewModelMapToLorraTiaDB; } }

        public static List<QueryRestrictionModel> mapDBToQueryRestrictionModel(List<Dictionary<string, string>> dbFields)
        {
            var listQueryRestrictionModels = new List<QueryRestrictionModel>();

            Dictionary<string, string> map = QueryRestrictionModelMapToLorraTiaDB;

            foreach (Dictionary<string, string> dbFieldModel in dbFields)
            {
                var queryRestrictionModel = new QueryRestrictionModel();
                // Each row must hold every mapped column, or the dictionary indexer throws
                // KeyNotFoundException; for example, a row needs the key "u_id" to fill uid.
                queryRestrictionModel.uid = dbFieldModel[map["uid"]];
                queryRestrictionModel.id = dbFieldModel[map["id"]];
                queryRestrictionModel.queryString = dbFieldModel[map["queryString"]];
                queryRestrictionModel.description = dbFieldModel[map["description"]];
                queryRestrictionModel.tableAlias = dbFieldModel[map["tableAlias"]];

                listQueryRestrictionModels.Add(queryRestrictionModel);
            }
            return listQueryRestrictionModels;
        }

        public static SelectStmt mapQueryRestrictionModelToDB(List<SqlParams> sqlParams = null)
        {
            string whereClause = "";
            if (sqlParams != null)
            {
                // With no parameters the where clause stays empty, so the select returns every row
                // of the table.
                whereClause = WhereGenerate.mapGenerateWhereClause(sqlParams, currentTable);
            }
            return SelectGenerate.mapSelect(queryRestrictionsViewModelMapToLorraTiaDB, currentTable, whereClause, sqlParams);
        }
    }
}
