/*
 * Converts database rows to time ticket code models and builds the SELECT statement that reads
 * them. A static dictionary maps model property names to column names, and both directions use it.
 * The caller builds the statement with mapTimeTicketCodeModelToDB, runs it, and passes the rows to
 * mapDBToTimeTicketCodeModel. The model property timeTicketCode is read from the column named
 * code.
 */
using System.Collections.Generic;
using System;
using LorraTia.DataAccessLayer.Common;

namespace LorraTia.Domain.TimeTicketCode.Model
{
    /// <summary>
    /// Plain data holder; all three values are the raw column text.
    /// </summary>
    public class TimeTicketCodeModel
    {
        /// <summary>
        /// timeTicketCode 
        /// </summary>
        public string timeTicketCode { get; set; }

        /// <summary>
        /// description 
        /// </summary>
        public string description { get; set; }

        /// <summary>
        /// alphaLookupdescription 
        /// </summary>
        public string alphaLookupdescription { get; set; }

    }

    public static class TimeTicketCodeModelMap
    {
        /// <summary>
        /// Keys are model property names and values are column names. A new entry shows up in the
        /// SELECT, but it has to be read by hand in the row mapper.
        /// </summary>
        static Dictionary<string, string> timeTicketCodeModelMapToLorraTiaDB = new Dictionary<string, string>
        {
            {"timeTicketCode","code"},
            {"description","description"},
            {"alphaLookupdescription","alpha_lookup_description"},
        };

        public static Dictionary<string, string> TimeTicketCodeModelMapToLorraTiaDB
        {
            get { return timeTicketCodeModelMapToLorraTiaDB; }
        }

        /// <summary>
        /// Set when the class is first used, from the TimeTicketCode table entry.
        /// </summary>
        static TableProperties currentTable = TableMap.GetTableMap("TimeTicketCode");
        /// <summary>
        /// Builds one model for each row, in row order. An empty input gives an empty list.
        /// </summary>
        public static List<TimeTicketCodeModel> mapDBToTimeTicketCodeModel(List<Dictionary<string, string>> dbFields)
        {
            List<TimeTicketCodeModel> timeTicketCodes = new List<TimeTicketCodeModel>();

            //cache the comparer values
            Dictionary<string, string> dbComparer = TimeTicketCodeModelMapToLorraTiaDB;

            foreach (var item in dbFields)
            {
                TimeTicketCodeModel TimeTicketCodeItem = new TimeTicketCodeModel();
                // Throws if a row has no column named code.
                TimeTicketCodeItem.timeTicketCode = item[dbComparer["timeTicketCode"]];
                TimeTicketCodeItem.description = item[dbComparer["description"]];
                TimeTicketCodeItem.alphaLookupdescription = item[dbComparer["alphaLookupdescription"]];
                timeTicketCodes.Add(TimeTicketCodeItem);
            }
            return timeTicketCodes;
        }

        public static SelectStmt mapTimeTicketCodeModelToDB(string where = "")
        {
            string select = "";
            SelectStmt dbSelect = new SelectStmt();
            Dictionary<string, string> dbComparer = TimeTicketCodeModelMapToLorraTiaDB;

            foreach (var item in dbComparer)
            {
                // For example, "a.[code], a.[description], a.[alpha_lookup_description], " before
                // it is trimmed.
                select = select + currentTable.DBTableAlias + ".[" + item.Value + "], ";
            }
            // Trimming the space first leaves the comma at the end, so the next trim can remove
            // it.
            select = select.TrimEnd();
            select = select.TrimEnd(',');
            dbSelect.Select = select;

            //add table
            dbSelect.From = currentTable.DBTableName + " as " + currentTable.DBTableAlias;
            foreach (var join in currentTable.joins)
            {
                // A join is added only when its key occurs in the where text.
                if (where.Contains(join.Key))
                {
                    // Only the From clause grows here; the column list stays as built.
                    dbSelect.From += currentTable.joins[join.Key];
                }
            }

            dbSelect.Where = where;
            return dbSelect;
        }
    }
}
