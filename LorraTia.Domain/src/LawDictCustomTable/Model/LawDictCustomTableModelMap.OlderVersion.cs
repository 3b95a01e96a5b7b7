/*
 * Maps LawDictCustomTableModel onto the same LawDict table map that LawDictModelMap uses, but
 * lists only the pk and tabText columns. The static dictionary drives both the select field list
 * and the per-row lookups, so queries built here return just those two columns and mapping fills
 * just those two properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LorraTia.DataAccessLayer.Common;
using LorraTia.DataAccessLayer.Commands;

namespace LorraTia.Domain.LawDictCustomTable.Model
{
    public class LawDictCustomTableModelMap
    {

        public static Dictionary<string, string> LawDictCustomTableModelMapToLorraTiaDB { get { return lawDictCustomTableModelMapToLorraTiaDB; } }

        /// <summary>
        /// Only these two columns are selected and read. Mapping another property needs an entry
        /// here and a line in the row mapper.
        /// </summary>
        private static Dictionary<string, string> lawDictCustomTableModelMapToLorraTiaDB = new Dictionary<string, string>() {
            { "pk", "pk" }, { "tabText", "tabText" }
        };

        /// <summary>
        /// Builds one model per row, in row order, and an empty input gives an empty list. A row
        /// missing either mapped column makes the indexer throw KeyNotFoundException.
        /// </summary>
        public static List<LawDictCustomTableModel> mapDBToLawDictCustomTableModel(List<Dictionary<string, string>> dbFields)
        {
           
            List<LawDictCustomTableModel> lawDictCustomTableModels = new List<LawDictCustomTableModel>();

            //Get a List of the property names for easy translation from column header (and mapping lookup) to property of the custom model
            var map = LawDictCustomTableModelMapToLorraTiaDB;

            foreach (Dictionary<string, string> dbLawDictCustomTable in dbFields)
            {
                // pk goes through TryParse, so a non-numeric key gives null. TabText is copied as
                // is.
                lawDictCustomTableModels.Add(new LawDictCustomTableModel {
                    pk = long.TryParse(dbLawDictCustomTable[map["pk"]], out var abacusPkID) ? (long?)abacusPkID : null,
                    TabText = dbLawDictCustomTable[map["tabText"]] as string,
 
                });
            }

            return lawDictCustomTableModels;
        }



        /// <summary>
        /// Uses the LawDict table map, so custom-table queries read the same table as
        /// LawDictModelMap.
        /// </summary>
        static TableProperties currentTable = TableMap.GetTableMap("LawDict");

        /*
        * Create a SQL Select to get all custom table records with the mapped fields
        */
        public static SelectStmt mapLawDictCustomTableCodeModelToDB()
        {
            // The no-argument call resolves to this overload, which builds
            // alias.[pk],alias.[tabText] with the last comma trimmed and no where.
            string whereLawFirmPK = "";
            string selectFieldStmt = "";
            var selectLawDict = new SelectStmt();

            var lawDictCustomTableModelMapToLorraTiaDB = LawDictCustomTableModelMap.LawDictCustomTableModelMapToLorraTiaDB;

            // build of select statment for database
            foreach (var item in lawDictCustomTableModelMapToLorraTiaDB)
            {
                selectFieldStmt += currentTable.DBTableAlias + ".[" + item.Value + "],";
            }
            selectFieldStmt = selectFieldStmt.TrimEnd();
            selectFieldStmt = selectFieldStmt.TrimEnd(',');

            // select statment from clause with joins
            selectLawDict.Select = selectFieldStmt;
            selectLawDict.From = currentTable.DBTableName + " AS " + currentTable.DBTableAlias;

            // joins are checked against the where
            foreach (var joinItem in currentTable.joins)
            {
                // Joins are added only for keys found in the where text, which here is empty.
                if (whereLawFirmPK.Contains(joinItem.Key))
                {
                    selectLawDict.From += currentTable.joins[joinItem.Key];
                }
            }


            // put existing where clause into the select statment
            selectLawDict.Where = whereLawFirmPK;
            return selectLawDict;
        }
        /// <summary>
        /// With params, WhereGenerate builds the where clause, and null leaves it empty.
        /// SelectGenerate then assembles the statement from the two-column map.
        /// </summary>
        public static SelectStmt mapLawDictCustomTableCodeModelToDB(List<SqlParams> sqlParams = null)
        {
            string where = "";
            if (sqlParams != null)
            {
                where = WhereGenerate.mapGenerateWhereClause(sqlParams, currentTable);
            }

            return SelectGenerate.mapSelect(lawDictCustomTableModelMapToLorraTiaDB, currentTable, where, sqlParams);

        }

    }
}
