/*
 * Maps billing-mode code rows between database column names and BillingModeCodeModel objects, and
 * builds select statements for that table. A single static dictionary from model property names to
 * column names feeds both the row conversion and the select generator. Adding a column therefore
 * means updating that dictionary and the assignments in the loop. The count helper turns an
 * existing select into a count by rewriting its clauses.
 */
using LorraTia.DataAccessLayer.Common;
using LorraTia.DataAccessLayer.Commands;
using LorraTia.DataAccessLayer.Models;
using LorraTia.Domain.User.Model;
using System.Collections.Generic;
using LorraTia.Domain.LawCode.Service;
using LorraTia.Domain.LawCode.Model;

namespace LorraTia.Domain.BillingModeCode.Model
{
    public static class BillingModeCodeModelMap
    {
        /// <summary>
        /// Gives out the one static dictionary instance, so edits through it are seen by all later
        /// calls.
        /// </summary>
        public static Dictionary<string, string> BillingModeCodeModelMapToLorraTiaDB
        {
            get
            {
                return billingModeCodeModelMapToLorraTiaDB;
            }
        }
        public static List<BillingModeCodeModel> mapDBToBillingModeCodeModel(List<Dictionary<string, string>> dbFields)
        {
            List<BillingModeCodeModel> aList = new List<BillingModeCodeModel>();
            var map = BillingModeCodeModelMapToLorraTiaDB;

            //assuming the key fieldname is the same - if it isn't this needs to be modified

            foreach (Dictionary<string, string> aRow in dbFields)
            {
                BillingModeCodeModel model = new BillingModeCodeModel();
                // The property name is turned into a column name through the map and that column
                // is read from the row, so a missing column throws. For example, "codeDescription"
                // reads aRow["code_description"].
                model.code = aRow[map["code"]];
                model.codeDescription = aRow[map["codeDescription"]];
                aList.Add(model);
            }

            return aList;
        }
        /// <summary>
        /// A null parameter list means no where clause and all rows. Otherwise the generated clause
        /// and the same parameters go to the select builder together, so the placeholders and their
        /// values stay matched.
        /// </summary>
        public static SelectStmt mapBillingModeCodeModelToDB(List<SqlParams> sqlParams = null)
        {
            string whereClause = "";
            if (sqlParams != null)
            {
                whereClause = WhereGenerate.mapGenerateWhereClause(sqlParams, currentTable);
            }
            return SelectGenerate.mapSelect(billingModeCodeModelMapToLorraTiaDB, currentTable, whereClause, sqlParams);
        }

        /// <summary>
        /// Rewrites the given statement in place. With ordering, limit and offset blanked, Count(*)
        /// counts all matching rows rather than one page.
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
        /// Model property name to database column name.
        /// </summary>
        private static Dictionary<string, string> billingModeCodeModelMapToLorraTiaDB = new Dictionary<string, string>
        {
            { "code", "code" },
            { "codeDescription", "code_description" }
        };
        /// <summary>
        /// Table properties are looked up once, under "BillingModeCode", during static
        /// initialisation.
        /// </summary>
        private static TableProperties currentTable = LorraTia.DataAccessLayer.Common.TableMap.GetTableMap("BillingModeCode");
    }
}
