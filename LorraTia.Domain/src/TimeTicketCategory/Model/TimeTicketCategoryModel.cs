/*
 * Converts database rows to time ticket category models and builds the SELECT statement that reads
 * those rows. One static dictionary maps each model property name to its column name, and both
 * directions use it. mapTimeTicketCategoryModelToDB puts together the column list, table, optional
 * joins and filter. The caller runs that statement elsewhere and passes the rows, as string
 * dictionaries keyed by column name, to mapDBToTimeTicketCategoryModel.
 */
using LorraTia.DataAccessLayer.Common;
using System;
using System.Collections.Generic;

namespace LorraTia.Domain.TimeTicketCategory.Model
{
    /// <summary>
    /// Plain data holder for one category row; every value except summaryLevel is the raw column
    /// text.
    /// </summary>
    public class TimeTicketCategoryModel
    {
        /// <summary>
        /// categoryCode 
        /// </summary>
        public string categoryCode { get; set; }
        public string text { get; set; }
        public string typeOfCategory { get; set; }
        /// <summary>
        /// Null when the stored text does not parse as a boolean.
        /// </summary>
        public bool? summaryLevel { get; set; }
    }

    /// <summary>
    /// Shares the property-to-column map and the table description across both mapping methods.
    /// </summary>
    public static class TimeTicketCategoryModelMap
    {
        /// <summary>
        /// Keys are model property names and values are the column names. A column added here shows
        /// up in the generated SELECT, but it still has to be read by hand in
        /// mapDBToTimeTicketCategoryModel.
        /// </summary>
        static Dictionary<string, string> timeTicketCategoryModelMapToLorraTiaDB = new Dictionary<string, string>
        {
            {"categoryCode","category_code"},
            {"text","text"},
            {"typeOfCategory","type_of_category"},
            {"summaryLevel","summary_level"}
        };

        public static Dictionary<string, string> TimeTicketCategoryModelMapToLorraTiaDB
        {
            get { return timeTicketCategoryModelMapToLorraTiaDB; }
        }

        /// <summary>
        /// Set when the class is first used; it supplies the table name, alias and join clauses for
        /// the TimeTicketCategory entry.
        /// </summary>
        static TableProperties currentTable = TableMap.GetTableMap("TimeTicketCategory");

        /// <summary>
        /// Builds one model for each row, in row order. An empty list gives an empty result.
        /// </summary>
        public static List<TimeTicketCategoryModel> mapDBToTimeTicketCategoryModel(List<Dictionary<string, string>> dbFields)
        {
            List<TimeTicketCategoryModel> timeTicketCategorys = new List<TimeTicketCategoryModel>();

            //cache the comparer values
            Dictionary<string, string> dbComparer = TimeTicketCategoryModelMapToLorraTiaDB;

            foreach (var item in dbFields)
            {
                TimeTicketCategoryModel TimeTicketCategoryItem = new TimeTicketCategoryModel();
                // Dictionary lookup throws if a row has no column of that name, so every mapped
                // column must be in the query result.
                TimeTicketCategoryItem.categoryCode = item[dbComparer["categoryCode"]];
                TimeTicketCategoryItem.text = item[dbComparer["text"]];
                TimeTicketCategoryItem.typeOfCategory = item[dbComparer["typeOfCategory"]];
                // bool.TryParse accepts only "true" or "false", in any letter case, so text such
                // as "1", "Y" or an empty value becomes null.
                TimeTicketCategoryItem.summaryLevel = bool.TryParse(item[dbComparer["summaryLevel"]], out bool summaryLevel) ? (bool?)summaryLevel : null;

                timeTicketCategorys.Add(TimeTicketCategoryItem);
            }
            return timeTicketCategorys;
        }

        /// <summary>
        /// The where text is copied into the statement unchanged and also decides which joins are
        /// added.
        /// </summary>
        public static SelectStmt mapTimeTicketCategoryModelToDB(string where = "")
        {
            string select = "";
            SelectStmt dbSelect = new SelectStmt();
            Dictionary<string, string> dbComparer = TimeTicketCategoryModelMapToLorraTiaDB;

            foreach (var item in dbComparer)
            {
                // Each mapped column is added as alias.[column] followed by a comma and a space,
                // for example "a.[category_code], a.[text], ".
                select = select + currentTable.DBTableAlias + ".[" + item.Value + "], ";
            }
            // Removing the trailing space first leaves the comma last, so the second trim can
            // strip it and the list ends cleanly.
            select = select.TrimEnd();
            select = select.TrimEnd(',');
            dbSelect.Select = select;

            //add table
            dbSelect.From = currentTable.DBTableName + " as " + currentTable.DBTableAlias;

            foreach (var join in currentTable.joins)
            {
                // A join is added only when its key appears somewhere in the where text. With an
                // empty filter no join is added.
                if (where.Contains(join.Key))
                {
                    dbSelect.From += currentTable.joins[join.Key];
                    // Adds Distinct when a join is added, since joined rows can repeat the same
                    // category.
                    dbSelect.Select = "Distinct " + dbSelect.Select;
                }
            }

            dbSelect.Where = where;
            return dbSelect;
        }
    }
}
