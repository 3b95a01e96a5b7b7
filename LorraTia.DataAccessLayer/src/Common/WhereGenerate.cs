/*
 * Turns a list of SqlParams into the body of a WHERE clause with named placeholders, qualifying
 * each column with the table's alias. A null list gives "", a null table gives unqualified
 * columns, and every parameter's connector is appended, the last one's included.
 */
using System;
using System.Collections.Generic;
using LorraTia.DataAccessLayer.Commands;

namespace LorraTia.DataAccessLayer.Common
{
    public class WhereGenerate
    {
        public static string mapGenerateWhereClause(List<SqlParams> sqlParams, TableProperties currentTable)
        {
            string whereClause = "";
            string fieldPrefix = "";

            if (sqlParams == null)
            {
                return "";

            }

            if (currentTable != null)
            {
                fieldPrefix = "[" + currentTable.DBTableAlias + "].";
            }


            foreach (SqlParams sqlParam in sqlParams)
            {
                string fieldName = fieldPrefix + "[" + sqlParam.paramName + "]";
                
                if (!sqlParam.CaseSensitive && sqlParam.paramValue != null)
                {
                    sqlParam.paramValue = sqlParam.paramValue.ToString().ToUpper();
                    fieldName = "Upper(" + fieldPrefix + "[" + sqlParam.paramName + "])";
                }

                // Runs after fieldName is built, so column "last name" on alias NAMES, compared
                // case-insensitively with "=", yields " Upper([NAMES].[last name]) = :lastname ".
                // The new name and upper-cased value stay on the caller's SqlParams objects.
                sqlParam.paramName = sqlParam.paramName.Replace(" ", "");

                if(sqlParam.openParen)
                {
                    whereClause += " (";
                }

                whereClause += " " + fieldName + " " + sqlParam.operation + " "  + ":" + sqlParam.paramName + " " + sqlParam.connector + " " ;

                if (sqlParam.closeParen)
                {
                    whereClause += ") ";
                }
            }


            return whereClause;


        }
    }
}
