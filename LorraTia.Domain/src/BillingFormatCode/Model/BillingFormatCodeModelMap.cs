using LorraTia.DataAccessLayer.Commands;
using LorraTia.DataAccessLayer.Common;
using LorraTia.Domain.LawCode.Model;
using System;
using System.Collections.Generic;
using System.Linq;


namespace LorraTia.Domain.BillingFormatCode.Model
{
    public static class BillingFormatCodeModelMap
    {
        #region Properties

        /// <summary>
        /// The dictionary that maps each field from BillingFormatCodeModel to its corresponding field in the database.
        /// </summary>
        public static Dictionary<string, string> BillingFormatCodeModelMapToLorraTiaDB
        {
            get { return billingFormatCodeModelMapToLorraTiaDB; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// This method maps a result set (stored in a Dictionary<string, string>) to a list of BillingFormatCodeModel objects.
        /// </summary>
        /// <param name="dbFields">A list of dictionaries containing query results, stored using the database table names as their keys.</param>
        /// <returns>A list holding BillingFormatCodeModel objects mapped from the given result set.</returns>
        public static List<BillingFormatCodeModel> mapDBToBillingFormatCodeModel(List<Dictionary<string, string>> dbFields)
        {
            List<BillingFormatCodeModel> lstBillingFormatCodeModels = new List<BillingFormatCodeModel>();
            Dictionary<string, string> billingFormatCodeDbFieldNames = BillingFormatCodeModelMapToLorraTiaDB;

            foreach (Dictionary<string, string> dbFieldGroup in dbFields)
            {
                bool taskBasedResult;
                BillingFormatCodeModel billingFormatCodeInstance = new BillingFormatCodeModel
                {
                    code = dbFieldGroup[billingFormatCodeDbFieldNames["code"]],
                    codeDescription = dbFieldGroup[billingFormatCodeDbFieldNames["codeDescription"]],
                    taskBasedBilling = Boolean.TryParse(dbFieldGroup[billingFormatCodeDbFieldNames["taskBasedBilling"]], out taskBasedResult) ? (bool?)taskBasedResult : null
                };

                lstBillingFormatCodeModels.Add(billingFormatCodeInstance);
            }
            return lstBillingFormatCodeModels;
        }

        /// <summary>
        /// This method maps a filter (from BillingFormatCodeModel) to a list of SqlParams (known as 'sqlParams' in code).
        /// </summary>
        /// <param name="sqlParams">The list of SqlParams that result from mapping a BillingFormatCodeModel filter to a SQL query.</param>
        /// <returns>An SQL query that will select results from the database filtered by the given parameters in sqlParams.</returns>
        public static SelectStmt mapBillingFormatCodeModelToDB(List<SqlParams> sqlParams = null)
        {
            string where = "";

            if (sqlParams != null)
            {
                where = WhereGenerate.mapGenerateWhereClause(sqlParams, currentTable);
            }

            return SelectGenerate.mapSelect(billingFormatCodeModelMapToLorraTiaDB, currentTable, where, sqlParams);
        }

        /// <summary>
        /// Changes the given statement in place and returns the same instance, so the caller's
        /// original select is lost. Clearing OrderBy, Limit and Offset keeps the count over the
        /// whole filtered set rather than one page.
        /// </summary>
        public static SelectStmt GetRecordCount(SelectStmt SQL)
        {
            SQL.Select = " Count(*) ";
            SQL.OrderBy = "";
            SQL.Limit = "";
            SQL.Offset = "";

            return SQL;
        }

        #endregion

        #region Private Fields

        // BillingFormatCode Dictionary that maps the field names of BillingFormatCodeModel to the field names of database fields.
        private static Dictionary<string, string> billingFormatCodeModelMapToLorraTiaDB = new Dictionary<string, string>
        {
            {"code", "code" },
            {"taskBasedBilling", "time_categorized" },
            {"codeDescription", "code_description" }
        };

        // BillingFormatCode table properties.
        private static TableProperties currentTable = TableMap.GetTableMap("BillingFormatCode");

        #endregion
    }
}
