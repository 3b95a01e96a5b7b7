/*
 * Builds the text of a SELECT statement from clause strings. GetSQL appends each non-blank clause
 * in a fixed order: FROM, WHERE, ORDER BY, LIMIT, OFFSET. paramList holds the parameter values
 * that go with the text.
 */
using LorraTia.DataAccessLayer.Commands;
using System;
using System.Collections.Generic;

namespace LorraTia.DataAccessLayer.Common
{
    public class SelectStmt
    {
        public string Select { get; set; } = "";
        public string From { get; set; } = "";
        public string Where { get; set; } = "";
        public string OrderBy { get; set; } = "";
        public string Limit { get; set; } = "";
        public string Offset { get; set; } = "";
        public List<SqlParams> paramList = new List<SqlParams>();

        public SelectStmt()
        {
        }

        /// <summary>
        /// GetSQL writes the semicolon-free values back into Where, OrderBy, Limit and Offset. With
        /// Select "*", From "t" and Where "[a] = :a;", the result is "SELECT * FROM t WHERE a =
        /// :a".
        /// </summary>
        public string GetSQL()
        {
            var statement = "SELECT " + Select;

            if (!String.IsNullOrWhiteSpace(From))
            {
                statement += " FROM " + From;
            }

            if (!String.IsNullOrWhiteSpace(Where))
            {
                Where = Where.Replace(";","");
                statement += " WHERE " + Where;
            }

            if (!String.IsNullOrWhiteSpace(OrderBy))
            {
                OrderBy = OrderBy.Replace(";", "");
                statement += " ORDER BY " + OrderBy;
            }

            if (!String.IsNullOrWhiteSpace(Limit))
            {
                Limit = Limit.Replace(";", "");
                statement += " LIMIT " + Limit;
            }

            if (!String.IsNullOrWhiteSpace(Offset))
            {
                Offset = Offset.Replace(";", "");
                statement += " OFFSET " + Offset;
            }

            // Square brackets are removed from the whole statement, including those inside clause
            // values.
            statement = statement.Replace("[", "").Replace("]", "");

            return statement;
        }
    }
}
