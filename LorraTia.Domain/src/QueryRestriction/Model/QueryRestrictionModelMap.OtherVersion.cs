/*
 * Translates between query restriction rows and QueryRestrictionModel objects through one shared
 * map from model property names to column names. mapQueryRestrictionModelToDB builds a select over
 * those columns for the table held in currentTable, with an optional where clause built from
 * SqlParams. The rows that select returns are string dictionaries keyed by column name, and
 * mapDBToQueryRestrictionModel reads them back into models through the same map.
 */
using LorraTia.Common.Models;
using LorraTia.DataAccessLayer.Commands;
using LorraTia.DataAccessLayer.Common;
using LorraTia.Domain.Common.Validation;
using System.Collections.Generic;
using System.Reflection.Emit;

namespace LorraTia.Domain.QueryRestriction.Model
{
    public static class QueryRestrictionModelMap
    {

        /// <summary>
        /// Keys are model property names and values are column names. Because the select builder
        /// and the row reader both use this map, the column list and the row lookup stay in step.
        /// </summary>
        private static Dictionary<string, string> queryRestrictionModelMapToLorraTiaDB = new Dictionary<string, string> {
            { "id", "TABLENAME" },
            { "tableName", "EXTERNAL_TABLENAME" },
            { "description", "DISPLAYNAME" },
            { "tableAlias", "TABLETYPE" },
            { "parameters", "PARAMETERS" },
            { "sql", "SQLSTRING" },
            { "queryString", "QUERYSTRING" },
        };
        public static Dictionary<string, string> QueryRestrictionModelMapToLorraTiaDB { get { return queryRestrictionModelMapToLorraTiaDB; } }

        public static TableProperties currentTable = TableMap.GetTableMap("QueryRestriction");

        public static List<QueryRestrictionModel> mapDBToQueryRestrictionModel(List<Dictionary<string, string>> dbFields)
        {
            List<QueryRestrictionModel> model = new List<QueryRestrictionModel>();
            Dictionary<string, string> modelMap = QueryRestrictionModelMapToLorraTiaDB;

            foreach (Dictionary<string, string> item in dbFields)
            {
                // Each row is indexed by column name, so a row missing any of the seven mapped
                // columns throws KeyNotFoundException. Values are copied as plain strings, with no
                // conversion.
                model.Add(new QueryRestrictionModel
                {
                    id = item[modelMap["id"]],
                    tableName = item[modelMap["tableName"]],
                    description = item[modelMap["description"]],
                    tableAlias = item[modelMap["tableAlias"]],
                    parameters = item[modelMap["parameters"]],
                    sql = item[modelMap["sql"]],
                    queryString = item[modelMap["queryString"]],
                });
            }
            return model;
        }

        public static SelectStmt mapQueryRestrictionModelToDB(List<SqlParams> sqlParams = null)
        {
            string whereClause = "";
            // With no parameters the where text stays empty, so the select is unfiltered. The same
            // sqlParams value, null or not, is still handed to mapSelect.
            if (sqlParams != null)
            {
                whereClause = WhereGenerate.mapGenerateWhereClause(sqlParams, currentTable);
            }

            return SelectGenerate.mapSelect(queryRestrictionModelMapToLorraTiaDB, currentTable, whereClause, sqlParams);
        }
    }
}
