/*
 * Converts law court rows between query results and LawCourtModel objects, and builds the select
 * statements that fetch them. Both directions use one static map from model property names to
 * column names, along with the table properties looked up once for "LawCourt".
 * mapDBToLawCourtModel turns each result row into a model. The two mapLawCourtCodeModelToDB
 * overloads build a SelectStmt, either with no filter or with a WHERE generated from parameters.
 * LawCourtViewModel wraps a single model.
 */
using LorraTia.DataAccessLayer.Commands;
using LorraTia.DataAccessLayer.Common;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LorraTia.Domain.LawCourt.Model
{
    /// <summary>
    /// Holds one law court row, with every column kept as a string exactly as it was read.
    /// </summary>
    public class LawCourtModel
    {
        public string uid { get; set; }
        public string id { get; set; }
        public string name { get; set; }
        public string county { get; set; }
        public string mZip { get; set; }
        public string sZip { get; set; }
        public string jdxId { get; set; }
        public string branch { get; set; }
    }

    public class LawCourtModelMap
    {
        /// <summary>
        /// Map class fields to database fields
        /// "UID1", "ContactUid"
        /// "UID3", "MatterUid"
        /// </summary> 
        public static Dictionary<string, string> LawCourtModelMapToLorraTiaDB
        {
            get { return lawCourtModelMapToLorraTiaDB; }
        }

        /// <summary>
        /// Builds one model per row and keeps the input order; an empty list gives an empty list.
        /// Each row must hold every mapped column name, or the dictionary indexer throws
        /// KeyNotFoundException.
        /// </summary>
        public static List<LawCourtModel> mapDBToLawCourtModel(List<Dictionary<string, string>> dbFields)
        {

            List<LawCourtModel> lawModelList = new List<LawCourtModel>();

            Dictionary<string, string> mapping = LawCourtModelMapToLorraTiaDB;

            foreach (var row in dbFields)
            {
                LawCourtModel lawModel = new LawCourtModel
                {
                    uid = row[mapping["uid"]],
                    id = row[mapping["id"]],
                    jdxId = row[mapping["jdxId"]],
                    name = row[mapping["name"]],
                    county = row[mapping["county"]],
                    branch = row[mapping["branch"]],

                    mZip = row[mapping["mZip"]],
                    sZip = row[mapping["sZip"]],
                };




                lawModelList.Add(lawModel);
            }

            return lawModelList;
        }

        /// <summary>
        /// Called with no arguments, C# picks this overload over the optional-parameter one, so
        /// ManageLawCourts.GetLawCourts gets this unfiltered select.
        /// </summary>
        public static SelectStmt mapLawCourtCodeModelToDB()
        {
            string where = "";
            string selectStr = "";

            SelectStmt SQL = new SelectStmt();


            Dictionary<string, string> mapping = LawCourtModelMapToLorraTiaDB;
            foreach (KeyValuePair<string, string> map in mapping)
            {
                // Each mapped column becomes alias.[column] followed by a comma; for alias A and
                // columns u_id and id the text grows to "A.[u_id],A.[id],".
                selectStr += currentTable.DBTableAlias + ".[" + map.Value + "],";
            }
            selectStr = selectStr.TrimEnd();
            // Trailing whitespace is trimmed first so that the final comma is the last character
            // and can be removed.
            selectStr = selectStr.TrimEnd(',');

            SQL.Select = selectStr;
            SQL.From = currentTable.DBTableName + " AS " + currentTable.DBTableAlias;
            // A join is appended only when the where text contains its key; here where is always
            // empty.
            foreach (KeyValuePair<string, string> table in currentTable.joins)
            {
                if (where.Contains(table.Key))
                {
                    SQL.From += currentTable.joins[table.Key];
                }
            }
            SQL.Where = where;

            return SQL;
        }

        /// <summary>
        /// A null sqlParams leaves where empty, and the null is passed through to the generator as
        /// well.
        /// </summary>
        public static SelectStmt mapLawCourtCodeModelToDB(List<SqlParams> sqlParams = null)
        {
            string where = "";

            if (sqlParams != null)
            {
                where = WhereGenerate.mapGenerateWhereClause(sqlParams, currentTable);

            }

            SelectStmt SQL = SelectGenerate.mapSelect(LawCourtModelMapToLorraTiaDB, currentTable, where, sqlParams);

            return SQL;
        }

        

        //MAP CLASS FIELDS to DATABASE FIELDS
        static Dictionary<string, string> lawCourtModelMapToLorraTiaDB = new Dictionary<string, string>()
        {
            { "uid", "u_id" },
            { "id", "id" },
            { "name", "name" },
            { "county", "county" },
            { "jdxId", "jdx_id" },
            { "branch", "branch" },

            { "mZip", "mzip" },
            { "sZip", "szip" },
        };

        /// <summary>
        /// Static initializers run in textual order, so this lookup runs after the map above has
        /// been built.
        /// </summary>
        static TableProperties currentTable = TableMap.GetTableMap("LawCourt");

    }

    /// <summary>
    /// The constructor creates an empty model, so a new instance never starts with a null lawCourt.
    /// </summary>
    public class LawCourtViewModel
    {
        public LawCourtModel lawCourt;
        public LawCourtViewModel()
        {
            lawCourt = new LawCourtModel();
        }

    }
}
