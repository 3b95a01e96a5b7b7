/*
 * Maps billing-frequency code rows between database column names and BillingFreqCodeModel objects,
 * and builds select statements for that table. One static dictionary pairs model property names
 * with column names. That dictionary drives both the row-to-model loop and select generation, so a
 * new column must be added to it and also read in the loop. Record counts reuse an already built
 * statement by rewriting its clauses.
 */
using LorraTia.DataAccessLayer.Common;
using LorraTia.DataAccessLayer.Commands;
using LorraTia.DataAccessLayer.Models;
using LorraTia.Domain.User.Model;
using System.Collections.Generic;
using LorraTia.Domain.LawCode.Service;
using LorraTia.Domain.LawCode.Model;

namespace LorraTia.Domain.BillingFreqCode.Model
{
    public static class BillingFreqCodeModelMap
    {
        /// <summary>
        /// Returns the shared static dictionary itself, so a change made through this property
        /// affects every later mapping and select.
        /// </summary>
        public static Dictionary<string, string> BillingFreqCodeModelMapToLorraTiaDB
        {
            get
            {
                return billingFreqCodeModelMapToLorraTiaDB;
            }
        }
        public static List<BillingFreqCodeModel> mapDBToBillingFreqCodeModel(List<Dictionary<string, string>> dbFields)
        {
            List<BillingFreqCodeModel> aList = new List<BillingFreqCodeModel>();
            var map = BillingFreqCodeModelMapToLorraTiaDB;

            //assuming the key fieldname is the same - if it isn't this needs to be modified

            foreach (Dictionary<string, string> aRow in dbFields)
            {
                BillingFreqCodeModel model = new BillingFreqCodeModel();
                // Each property's column name is looked up in the map and then read from the row,
                // so a row lacking that column throws KeyNotFoundException. For example,
                // "codeDescription" maps to "code_description", so its value comes from
                // aRow["code_description"].
                model.code = aRow[map["code"]];
                model.codeDescription = aRow[map["codeDescription"]];
                aList.Add(model);
            }

            return aList;
        }
        /// <summary>
        /// With null parameters the where clause stays empty and the select covers the whole table.
        /// Otherwise the clause is generated against the table properties, and the same parameters
        /// are passed on for binding.
        /// </summary>
        public static SelectStmt mapBillingFreqCodeModelToDB(List<SqlParams> sqlParams = null)
        {
            string whereClause = "";
            if (sqlParams != null)
            {
                whereClause = WhereGenerate.mapGenerateWhereClause(sqlParams, currentTable);
            }
            return SelectGenerate.mapSelect(billingFreqCodeModelMapToLorraTiaDB, currentTable, whereClause, sqlParams);
        }

        /// <summary>
        /// Changes and returns the statement it is given, not a copy. Clearing order, limit and
        /// offset makes the count cover every matching row, not one page.
        /// </summary>
        public static SelectStmt GetRecordCount(SelectStmt SQL)
        {
            SQL.Select = " Count(*) ";
            SQL.OrderBy = "";
            SQL.Limit = "";
            SQL.Offset = "";
            return SQL;
        }

        /// <summary>
        /// Keys are model property names; values are database column names.
        /// </summary>
        private static Dictionary<string, string> billingFreqCodeModelMapToLorraTiaDB = new Dictionary<string, string>
        {
            { "code", "code" },
            { "codeDescription", "code_description" }
        };
        /// <summary>
        /// Resolved once, from the "BillingFreqCode" table map entry, when the static fields are
        /// initialised.
        /// </summary>
        private static TableProperties currentTable = LorraTia.DataAccessLayer.Common.TableMap.GetTableMap("BillingFreqCode");
    }
}
