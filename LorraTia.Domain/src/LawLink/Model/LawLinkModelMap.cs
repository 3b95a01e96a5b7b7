/*
 * Maps LawLink table rows to LawLinkModel objects and builds the select statement that reads them.
 * One property-to-column dictionary serves both directions.
 */
using LorraTia.DataAccessLayer.Common;
using LorraTia.DataAccessLayer.Commands;
using LorraTia.DataAccessLayer.Models;
using System.Collections.Generic;

namespace LorraTia.Domain.LawLink.Model
{
    public static class LawLinkModelMap
    {
        /// <summary>
        /// Keys are model property names and values are column names. Both mapping methods and the
        /// where clause in ManageLawLinks read it.
        /// </summary>
        private static Dictionary<string, string> lawLinkModelMapToLorraTiaDB = new Dictionary<string, string>()
        {
            { "app",        "app" } ,
            { "linkId",     "id" },
            { "link",       "rno" } ,
        };

        /// <summary>
        /// Resolved once, when the class is first used.
        /// </summary>
        private static TableProperties currentTable = TableMap.GetTableMap("LawLink");

        public static Dictionary<string, string> LawLinkModelMapToLorraTiaDB
        {
            get { return lawLinkModelMapToLorraTiaDB; }
        }

        public static List<LawLinkModel> mapDBToLawLinkModel(List<Dictionary<string, string>> dbFields)
        {
            var items = new List<LawLinkModel>();
            Dictionary<string, string> dbMap = LawLinkModelMapToLorraTiaDB;
            foreach (var dbRecord in dbFields)
            {
                var item = new LawLinkModel();
                // Each row must hold all three mapped columns, or the dictionary lookup throws.
                item.app = dbRecord[dbMap["app"]];
                item.linkId = dbRecord[dbMap["linkId"]];
                item.link = dbRecord[dbMap["link"]];
                items.Add(item);
            }

            return items;
        }

        /// <summary>
        /// With no parameters there is no where clause, and every row of the table is selected.
        /// </summary>
        public static SelectStmt mapLawLinkModelToDB(List<SqlParams> sqlParams = null)
        {
            string whereClause = "";

            if ( sqlParams != null)
            {
                whereClause = WhereGenerate.mapGenerateWhereClause(sqlParams, currentTable);
            }

            SelectStmt selectClause = SelectGenerate.mapSelect(lawLinkModelMapToLorraTiaDB, currentTable, whereClause, sqlParams);

            return selectClause;
        }
    }
}
