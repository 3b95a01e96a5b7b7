/*
 * Translates between LawDictModel properties and the columns of the table mapped under "LawDict".
 * One static dictionary of property name to column name drives both directions: the select
 * builders list its column values, and mapDBToLawDictModel looks up each property's column in
 * every result row. Callers build a SelectStmt here, run it elsewhere, then pass the rows back
 * here for conversion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LorraTia.DataAccessLayer.Common;
using LorraTia.DataAccessLayer.Commands;

namespace LorraTia.Domain.LawDict.Model
{
    public class LawDictModelMap
    {

        public static Dictionary<string, string> LawDictModelMapToLorraTiaDB { get { return lawDictModelMapToLorraTiaDB; } }

        /// <summary>
        /// Key is the model property and value the database column, e.g. tableName reads dbf_alias
        /// and access reads axs. A new model property needs both an entry here and a line in
        /// mapDBToLawDictModel, because the select lists only these columns.
        /// </summary>
        private static Dictionary<string, string> lawDictModelMapToLorraTiaDB = new Dictionary<string, string>() {
            { "pk", "pk" }, { "tableName", "dbf_alias" }, { "fieldName", "field_name" }, { "fieldType", "field_type" }, { "fieldLength", "field_len" },
            {  "fieldDecimals", "field_dec"   }, {  "displayText", "display"  }, { "description", "descript" }, { "picture", "picture" }, { "validation", "valid" }, { "listbox", "listbox" }, { "reader", "reader" },
            {"fieldNum", "field_num"}, {"access", "axs" }
        };

        /// <summary>
        /// Builds one model per row, in row order, and an empty input gives an empty list. Every
        /// value is read with the dictionary indexer, so a row missing any mapped column throws
        /// KeyNotFoundException.
        /// </summary>
        public static List<LawDictModel> mapDBToLawDictModel(List<Dictionary<string, string>> dbFields)
        {
            List<LawDictModel> lawDictModels = new List<LawDictModel>();


            //Get a List of the property names for easy translation from column header (and mapping lookup) to property of the custom model
            var map = LawDictModelMapToLorraTiaDB;

            foreach (Dictionary<string, string> dbLawDict in dbFields)
            {
                // pk goes through TryParse, so a blank or non-numeric key becomes null instead of
                // throwing. Every other column is copied as text.
                lawDictModels.Add(new LawDictModel {
                    pk = long.TryParse(dbLawDict[map["pk"]], out var abacusPkID) ? (long?)abacusPkID : null,
                    tableName = dbLawDict[map["tableName"]],
                    fieldName = dbLawDict[map["fieldName"]],
                    fieldType = dbLawDict[map["fieldType"]],
                    fieldLength = dbLawDict[map["fieldLength"]],
                    fieldDecimals = dbLawDict[map["fieldDecimals"]],
                    displayText = dbLawDict[map["displayText"]],
                    description = dbLawDict[map["description"]],
                    picture = dbLawDict[map["picture"]],
                    validation = dbLawDict[map["validation"]],
                    listbox = dbLawDict[map["listbox"]],
                    reader = dbLawDict[map["reader"]],
                    fieldNum = dbLawDict[map["fieldNum"]],
                    access = dbLawDict[map["access"]]

                });
            }

            return lawDictModels;
        }



        /// <summary>
        /// Resolved once when the class is first used and shared by both select builders, so every
        /// query here targets the same table and alias.
        /// </summary>
        static TableProperties currentTable = TableMap.GetTableMap("LawDict");

        /*
        * Create a SQL Select to get all law dictionary records with the mapped fields
        */
        public static SelectStmt mapLawDictCodeModelToDB()
        {
            // A call with no arguments resolves to this overload rather than the
            // optional-parameter one below, so GetLawDicts gets an unfiltered select from here.
            string whereLawFirmPK = "";
            string selectFieldStmt = "";
            var selectLawDict = new SelectStmt();

            var lawDictModelMapToLorraTiaDB = LawDictModelMapToLorraTiaDB;

            // build of select statment for database
            foreach (var item in lawDictModelMapToLorraTiaDB)
            {
                // Each column is written as alias.[column], e.g. alias.[dbf_alias], and the
                // trailing comma after the last one is trimmed next.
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
                // A join is appended only when its key appears in the where text, which in this
                // overload is still empty.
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
        /// With sqlParams, WhereGenerate turns them into a where clause for the same table. With
        /// null, the where stays empty. SelectGenerate then assembles the statement from the same
        /// column map.
        /// </summary>
        public static SelectStmt mapLawDictCodeModelToDB(List<SqlParams> sqlParams = null)
        {
            string where = "";
            if (sqlParams != null)
            {
                where = WhereGenerate.mapGenerateWhereClause(sqlParams, currentTable);
            }

            return SelectGenerate.mapSelect(lawDictModelMapToLorraTiaDB, currentTable, where, sqlParams);

        }

    }
}
