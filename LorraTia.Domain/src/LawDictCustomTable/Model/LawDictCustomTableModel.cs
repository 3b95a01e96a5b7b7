/*
 * Describes a custom-table dictionary entry and converts between it and its database row.
 * LawDictCustomTableModelMap holds one property-to-column map that drives both directions. One
 * direction reads rows of column-name/value strings into models. The other builds SELECT
 * statements against the table properties registered as LawDictCustomTable.
 */
using System.Collections.Generic;
using LorraTia.DataAccessLayer.Commands;
using LorraTia.DataAccessLayer.Common;

namespace LorraTia.Domain.LawDictCustomTable.Model
{
    public class LawDictCustomTableModel
    {
        /// <summary>
        /// Null when the stored key text is not a valid long.
        /// </summary>
        public long? pk { get; set; }
        public string description { get; set; }
        public string displayName { get; set; }
        public string tableNameInDB { get; set; }
        public string lawDictAlias { get; set; }
        public string tabText { get; set; }
        public string hintText { get; set; }
    }

    public class LawDictCustomTableModelMap
    {
        public static Dictionary<string, string> LawDictCustomTableModelMapToLorraTiaDB
        {
            get { return lawDictCustomTableModelMapToLorraTiaDB; }
        }

        /// <summary>
        /// Keys are model property names and values are column names. Adding a property means
        /// adding an entry here and an assignment in mapDBToLawDictCustomTableModel.
        /// </summary>
        private static Dictionary<string, string> lawDictCustomTableModelMapToLorraTiaDB =
            new Dictionary<string, string>
            {
                {"pk", "pk"}, {"description", "filedesc"}, {"displayName", "display"}, {"tableNameInDB", "filename"},
                {"lawDictAlias", "filealias"}, {"tabText", "tabtext" }, {"hintText", "hinttext" }
            };

        public static List<LawDictCustomTableModel> mapDBToLawDictCustomTableModel(
            List<Dictionary<string, string>> dbFields)
        {
            List<LawDictCustomTableModel> lawDictCustomTableModelList =
                new List<LawDictCustomTableModel>();

            Dictionary<string, string> mapLawDictCustomTableModelToLorraTiaDB =
                LawDictCustomTableModelMapToLorraTiaDB;

            // Each row must contain every mapped column name, or the Dictionary indexer throws
            // KeyNotFoundException.
            foreach (Dictionary<string, string> fields in dbFields)
            {
                long pkTemp = 0;
                // pk is parsed leniently: a row value of 42 gives 42, while an empty or
                // non-numeric value gives null instead of failing the row. The other columns are
                // copied as plain strings.
                LawDictCustomTableModel lawDictCustomTableModel =
                    new LawDictCustomTableModel
                    {
                        pk = long.TryParse(fields[mapLawDictCustomTableModelToLorraTiaDB["pk"]], out pkTemp) ? pkTemp : (long?)null,
                        description = fields[mapLawDictCustomTableModelToLorraTiaDB["description"]],
                        displayName = fields[mapLawDictCustomTableModelToLorraTiaDB["displayName"]],
                        tableNameInDB = fields[mapLawDictCustomTableModelToLorraTiaDB["tableNameInDB"]],
                        lawDictAlias = fields[mapLawDictCustomTableModelToLorraTiaDB["lawDictAlias"]],
                        tabText = fields[mapLawDictCustomTableModelToLorraTiaDB["tabText"]],
                        hintText = fields[mapLawDictCustomTableModelToLorraTiaDB["hintText"]]
                    };

                lawDictCustomTableModelList.Add(lawDictCustomTableModel);
            }

            return lawDictCustomTableModelList;
        }

        /// <summary>
        /// Resolved once when the class is first used and shared by both statement builders.
        /// </summary>
        static TableProperties currentTable = TableMap.GetTableMap("LawDictCustomTable");

        /// <summary>
        /// Build the select statement select/from not where
        /// </summary>
        /// <returns></returns>
        public static SelectStmt mapLawDictCustomTableCodeModelToDB()
        {
            // where is never filled in this overload, so the resulting statement has no filter.
            string where = "";
            string select = "";

            SelectStmt ds = new SelectStmt();

            var tempLawDictCustomTableModelMapToLorraTiaDB = LawDictCustomTableModelMapToLorraTiaDB;
            foreach (KeyValuePair<string, string> dbField in tempLawDictCustomTableModelMapToLorraTiaDB)
            {
                // For an alias a, this builds a.[pk],a.[filedesc],... with a trailing comma.
                select += currentTable.DBTableAlias + ".[" + dbField.Value + "],";
            }

            // TrimEnd with an empty array strips trailing whitespace; the next line then drops the
            // final comma.
            select = select.TrimEnd(new char[] { });
            select = select.TrimEnd(new char[] { ',' });
            ds.Select = select;

            ds.From = currentTable.DBTableName + " AS " + currentTable.DBTableAlias;

            foreach (KeyValuePair<string, string> join in currentTable.joins)
            {
                if (where.Contains(join.Key))
                {
                    ds.From += currentTable.joins[join.Key];
                }
            }
            ds.Where = where;

            return ds;
        }


        /// <summary>
        /// Build the select statement with an optional where clause
        /// </summary>
        /// <returns></returns>
        public static SelectStmt mapLawDictCustomTableCodeModelToDB(List<SqlParams> sqlParams = null)
        {
            // A call with no arguments binds to the parameterless overload above, so this one runs
            // only when a list or an explicit null is passed. Without parameters the where clause
            // stays empty.
            string whereClause = "";

            if (sqlParams != null)
            {
                whereClause = WhereGenerate.mapGenerateWhereClause(sqlParams, currentTable);
            }

            // Passes the private map field, the same dictionary the public property returns.
            return SelectGenerate.mapSelect(lawDictCustomTableModelMapToLorraTiaDB, currentTable, whereClause,
                sqlParams);
        }

    }
}
