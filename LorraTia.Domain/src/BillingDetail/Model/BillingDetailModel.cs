using System;
using System.Collections.Generic;
using System.Linq;
using LorraTia.DataAccessLayer.Commands;
using LorraTia.DataAccessLayer.Common;
using LorraTia.Domain.LawCode.Model;

namespace LorraTia.Domain.BillingDetail.Model
{
    public class BillingDetailModel
    {
        #region Properties
        public long? pk { get; set; }
        public long? invoiceNumber { get; set; }
        public string lawDocId { get; set; }

        #endregion
    }

    public static class BillingDetailModelMap
    {

        #region Properties

        /// <summary>
        /// The dictionary that maps each field from BillingDetailModel to its corresponding field in the database.
        /// </summary>
        public static Dictionary<string, string> BillingDetailModelMapToLorraTiaDB
        {
            get { return billingDetailModelMapToLorraTiaDB; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// This method maps a result set (stored in a Dictionary<string, string>) to a list of BillingDetailModel objects.
        /// </summary>
        /// <param name="dbFields">A list of dictionaries containing query results, stored using the database table names as their keys.</param>
        /// <returns>A list holding BillingDetailModel objects mapped from the given result set.</returns>
        public static List<BillingDetailModel> mapDBToBillingDetailModel(List<Dictionary<string, string>> dbFields)
        {
            List<BillingDetailModel> lstBillingDetailModels = new List<BillingDetailModel>();
            Dictionary<string, string> billingDetailDbFieldNames = BillingDetailModelMapToLorraTiaDB;

            foreach (Dictionary<string, string> dbFieldGroup in dbFields)
            {
                // One out variable is shared by both parses. This is safe because each result is
                // read right after its own TryParse.
                long longResult;
                BillingDetailModel billingDetailInstance = new BillingDetailModel
                {
                    pk = Int64.TryParse(dbFieldGroup[billingDetailDbFieldNames["pk"]], out longResult) ? (long?)longResult : null,
                    invoiceNumber = Int64.TryParse(dbFieldGroup[billingDetailDbFieldNames["invoiceNumber"]], out longResult) ? (long?)longResult : null,
                    lawDocId = dbFieldGroup[billingDetailDbFieldNames["lawDocId"]]
                };

                lstBillingDetailModels.Add(billingDetailInstance);
            }
            return lstBillingDetailModels;
        }

        /// <summary>
        /// This method maps a filter (from BillingDetailModel) to a list of SqlParams (known as 'sqlParams' in code).
        /// </summary>
        /// <param name="sqlParams">The list of SqlParams that result from mapping a BillingDetailModel filter to a SQL query.</param>
        /// <returns>An SQL query that will select results from the database filtered by the given parameters in sqlParams.</returns>
        public static SelectStmt mapBillingDetailModelToDB(List<SqlParams> sqlParams = null)
        {
            string where = "";

            if (sqlParams != null)
            {
                where = WhereGenerate.mapGenerateWhereClause(sqlParams, currentTable);
            }

            return SelectGenerate.mapSelect(billingDetailModelMapToLorraTiaDB, currentTable, where, sqlParams);
        }

        /// <summary>
        /// Changes the passed statement in place. Paging and ordering are cleared so Count(*)
        /// covers every matching row, not only the current page.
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

        // BillingDetail Dictionary that maps the field names of BillingDetailModel to the field names of database fields.
        private static Dictionary<string, string> billingDetailModelMapToLorraTiaDB = new Dictionary<string, string>
        {
            { "pk", "unique_identifier" },
            {"invoiceNumber", "invoice_number" },
            {"lawDocId", "lawdoc_id" }
        };

        // BillingDetail table properties.
        private static TableProperties currentTable = TableMap.GetTableMap("BillingDetail");

        #endregion
    }


}
