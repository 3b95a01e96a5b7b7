/*
 * Turns a view description (main table, joined tables and their fields) plus a paging request into
 * the SELECT, FROM, WHERE, ORDER BY, LIMIT and OFFSET parts of a SelectStmtV3, with filter values
 * added to its parameter list rather than written into the SQL text. GenerateSelect and
 * GenerateSelectForUserDefinedFields build the column list. GenerateFrom builds the joins.
 * GeneratePaging fills the limit, the two filter clauses and the ordering. GetRecordCount and
 * GetIDField rewrite a finished statement in place for a count query or an id query. User-defined
 * fields must be added before GeneratePaging runs if they are to be found when sorting or
 * filtering.
 */
using LorraTia.Common;
using LorraTia.Common.Models;
using LorraTia.DataAccessLayer.Commands;
using LorraTia.DataAccessLayer.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace LorraTia.DataAccessLayer.Common
{
    public class SelectGenerateWithPagingV3
    {
        //Generates the select Statement for the View
        //autoMap --> adds prefixes automatically
        //forcing prefixes on joins --> will add tables and the column when selecting on the view to make unique
        public static void GenerateSelect(SelectStmtV3 SQL, ViewSql viewSql, bool autoMap = false, bool forcePrefixesOnJoinedTables = false)
        {
            string autoMapColumns = "";
            foreach (ViewSql.Table table in viewSql.Tables)
            {
                string tablePrefix = "";
                if (!table.isMainTable)
                {
                    tablePrefix = string.IsNullOrWhiteSpace(table.CurrentTable.fieldPrefix)
                                        ? ""
                                        : table.CurrentTable.fieldPrefix + "_";
                }
                foreach (ViewSql.Table.Field tableField in table.Fields)
                {
                    if (tableField.isCalculated)
                    {
                        autoMapColumns += tableField.DBFieldName + " as [" + tablePrefix + tableField.FieldName + "], ";
                    }
                    else if (!autoMap)
                    {
                        if (forcePrefixesOnJoinedTables && !table.isMainTable)
                            autoMapColumns += table.CurrentTable.DBTableAlias+ ".[" + tableField.DBFieldName + "] as [" + tablePrefix + tableField.FieldName + "], ";
                        else
                            autoMapColumns += table.CurrentTable.DBTableAlias + ".[" + tableField.DBFieldName + "], ";
                    }
                    else
                    {
                        autoMapColumns += table.CurrentTable.DBTableAlias + ".[" + tableField.DBFieldName + "] as \"" + tablePrefix + tableField.FieldName + "\", ";
                    }
                }
            }
            autoMapColumns = autoMapColumns.TrimEnd();
            autoMapColumns = autoMapColumns.TrimEnd(',');
            SQL.Select = string.IsNullOrWhiteSpace(SQL.Select) ? autoMapColumns : SQL.Select + ", " + autoMapColumns;
        }

        /// <summary>
        /// Returns without change when paging or its fieldsToSelect is null or empty. Each
        /// requested name becomes a main-table column with its closing brackets escaped. It is also
        /// registered as a Field on that table, so that GenerateSorting and GenerateComplexFilter
        /// can match it later. Such fields are never part of the simple filter.
        /// </summary>
        public static void GenerateSelectForUserDefinedFields(SelectStmtV3 SQL, ViewSql viewSql, Paging paging, JSResponse<List<Dictionary<string, string>>> jsr)
        {
            if (!(paging != null && paging.fieldsToSelect != null) || paging.fieldsToSelect.Count == 0) return;

            string autoMapColumns = "";
            foreach (ViewSql.Table table in viewSql.Tables)
            {
                string tablePrefix = "";
                if (table.isMainTable)
                {
                    foreach (var field in paging.fieldsToSelect)
                    {
                        string columnName = EscapeBracketedIdentifier(field);
                        autoMapColumns += table.CurrentTable.DBTableAlias + ".[" + columnName + "] as [" + EscapeBracketedIdentifier(tablePrefix + field) + "], ";
                        table.Fields.Add(new ViewSql.Table.Field { DBFieldName = columnName, FieldName = tablePrefix + field, isSimpleFilterable = false });
                    }
                }
            }
            autoMapColumns = autoMapColumns.TrimEnd();
            autoMapColumns = autoMapColumns.TrimEnd(',');
            SQL.Select = string.IsNullOrWhiteSpace(SQL.Select) ? autoMapColumns : SQL.Select + ", " + autoMapColumns;
        }

        //Doubles closing brackets so the name stays a single bracketed identifier
        private static string EscapeBracketedIdentifier(string name)
        {
            return name?.Replace("]", "]]");
        }

        //Keeps only ASCII letters, digits and underscores so the name is a plain parameter token
        private static string ParamNamePart(string name)
        {
            return new string((name ?? "").Where(ch => (ch >= 'a' && ch <= 'z') || (ch >= 'A' && ch <= 'Z') || (ch >= '0' && ch <= '9') || ch == '_').ToArray());
        }

        public static void ValidateUserDefinedFields(List<string> fieldsToCheck)
        {
            foreach (var s in fieldsToCheck)
            {
            }
        }

        //Generates the From clause Joins are in the ViewSql/HelperViewSql Table definition
        public static void GenerateFrom(SelectStmtV3 SQL, ViewSql viewSql)
        {
            ViewSql.Table mainTable = viewSql.Tables.Where(x => x.isMainTable == true).FirstOrDefault();
            if (mainTable == null) return;
            SQL.From = mainTable.CurrentTable.DBTableName + " as " + mainTable.CurrentTable.DBTableAlias;
            foreach (ViewSql.Table table in viewSql.Tables)
            {
                if (!table.isMainTable)
                {
                    if (!SQL.From.Contains(mainTable.CurrentTable.joins[table.CurrentTable.DBTableAlias]))
                    {
                        SQL.From += mainTable.CurrentTable.joins[table.CurrentTable.DBTableAlias];
                    }
                }

            }
        }

        /// <summary>
        /// Mutates and returns the same statement. Ordering, limit and offset are cleared so that
        /// Count(*) covers every row that matches the filters.
        /// </summary>
        public static SelectStmtV3 GetRecordCount(SelectStmtV3 SQL)
        {
            SQL.Select = " Count(*) ";
            SQL.OrderBy = "";
            SQL.Limit = "";
            SQL.Offset = "";
            return SQL;
        }

        /// <summary>
        /// Only OrderBy is cleared, so any Limit and Offset already set still apply to the distinct
        /// ids.
        /// </summary>
        public static SelectStmtV3 GetIDField(SelectStmtV3 SQL, string uidFieldName)
        {
            SQL.Select = " DISTINCT " + uidFieldName + " ";
            SQL.OrderBy = "";
            return SQL;
        }

        /// <summary>
        /// Order of steps: limit and offset, then the simple filter into Where_SF, then the complex
        /// filters appended to Where_CF, then OrderBy is replaced. A null paging leaves the
        /// statement unchanged.
        /// </summary>
        public static void GeneratePaging(SelectStmtV3 SQL, ViewSql viewSql, Paging paging = null)
        {
            if (paging == null) return;
            GenerateRecordLimit(SQL, paging);

            //generate the filter components
            if (!string.IsNullOrWhiteSpace(paging.filterSimple))
            {
                GenerateSimpleFilter(SQL, viewSql, paging);
            }
            if (paging.complexFilters != null)
            {
                // An empty filter list returns null, and appending null to a string leaves
                // Where_CF as it was.
                SQL.Where_CF += GenerateComplexFilter(paging.complexFilters, SQL, viewSql);
            }

            //generate ordering for select statements
            SQL.OrderBy = GenerateSorting(paging, viewSql);
        }

        //automatically calculates the offset from the page number
        private static void GenerateRecordLimit(SelectStmtV3 SQL, Paging paging)
        {
            if (paging != null && paging.recordsPerPage != 0 && paging.pageNum != 0)
            {
                long rowFrom = paging.recordsPerPage * (paging.pageNum - 1);

                SQL.Limit = string.Format(" {0} ", paging.recordsPerPage);
                SQL.Offset = string.Format(" {0} ", rowFrom);
            }
        }

        //A simple filter applies to all table fields but only where they are set as simpleFilterable
        private static void GenerateSimpleFilter(SelectStmtV3 SQL, ViewSql viewSql, Paging paging)
        {
            if (paging != null && !string.IsNullOrWhiteSpace(paging.filterSimple))
            {
                SQL.Where_SF += "(";
                foreach (ViewSql.Table table in viewSql.Tables)
                {
                    {
                        foreach (ViewSql.Table.Field tableField in table.Fields)
                        {
                            if (tableField.isSimpleFilterable)
                                SQL.Where_SF += "Upper(" + table.CurrentTable.DBTableAlias+ ".["+ tableField.DBFieldName + "]) like Upper(concat('%',:filter,'%')) OR ";
                        }
                    }
                }
                // Strips the last " OR ": first the trailing space, then the R, then the O, before
                // the group is closed.
                SQL.Where_SF = SQL.Where_SF.TrimEnd();
                SQL.Where_SF = SQL.Where_SF.TrimEnd('R');
                SQL.Where_SF = SQL.Where_SF.TrimEnd('O');
                SQL.Where_SF += ")";
                SQL.paramList.Add(new SqlParams() { paramName = ":filter", paramValue = paging.filterSimple });
            }
        }

        /// <summary>
        /// Only main-table fields are searched, matching FieldName case-insensitively and ordering
        /// by its DBFieldName. An unknown or null sortField falls back to defaultSortField. A null
        /// sortFieldAsc is written back into paging as the default order. Example: sortField "name"
        /// with "desc" gives "[t].[NAME] DESC ".
        /// </summary>
        private static string GenerateSorting(Paging paging, ViewSql viewSql)
        {
            string sortField;
            string sortFieldAsc;
            ViewSql.Table mainTable = viewSql.Tables.Where(x => x.isMainTable == true).FirstOrDefault();
            if (paging == null)
            {
                sortField = " " + mainTable.CurrentTable.DBTableAlias + ".[" + mainTable.CurrentTable.defaultSortField + "] ";
                sortFieldAsc = mainTable.CurrentTable.defaultSortOrder + " ";
            }
            else
            {
                string sort_lookup_field = mainTable.Fields.Where(y => y.FieldName?.ToUpper() == paging.sortField?.ToUpper())
                                                                .Select(y => y.DBFieldName)
                                                                .FirstOrDefault();
                string sortFieldValue = paging.sortField != null && sort_lookup_field != null ? sort_lookup_field : mainTable.CurrentTable.defaultSortField;
                paging.sortFieldAsc = paging.sortFieldAsc == null ? mainTable.CurrentTable.defaultSortOrder : paging.sortFieldAsc;

                sortField = "[" + mainTable.CurrentTable.DBTableAlias + "].[" + sortFieldValue + "] ";
                switch (paging.sortFieldAsc?.ToUpper())
                {
                    case "ASC":
                        sortFieldAsc = "ASC ";
                        break;
                    case "DESC":
                        sortFieldAsc = "DESC ";
                        break;
                    // Any value other than ASC or DESC, in any case, uses the table's default sort
                    // order.
                    default:
                        sortFieldAsc = mainTable.CurrentTable.defaultSortOrder;
                        break;
                }
            }
            return sortField + sortFieldAsc;
        }

        /// <summary>
        /// Builds one parenthesised group in which each filter becomes a predicate with its own
        /// parameters. Each predicate is followed by that filter's connector, and an unknown field
        /// or operation throws ArgumentException.
        /// </summary>
        private static string GenerateComplexFilter(List<complexFilter> complexFilters, SelectStmtV3 SQL, ViewSql viewSql)
        {
            if (complexFilters == null || complexFilters.Count() == 0) return null;

            int x = 1;

            string complex_filter = " ";
            complex_filter += "(";
            foreach (complexFilter cf in complexFilters)
            {
                Models.ViewSql.Table table = new Models.ViewSql.Table();
                Models.ViewSql.Table.Field field = new Models.ViewSql.Table.Field();
                // The break only leaves the field loop, so if several tables match the name, the
                // last one wins. The match compares "prefix_FieldName" case-insensitively, then
                // rewrites cf.fieldName to the unprefixed name used for parameter names.
                foreach (Models.ViewSql.Table t in viewSql.Tables)
                {
                    foreach (Models.ViewSql.Table.Field f in t.Fields)
                    {
                        string field_name = string.IsNullOrWhiteSpace(t.CurrentTable.fieldPrefix) ? f.FieldName : t.CurrentTable.fieldPrefix + "_" + f.FieldName;
                        if (field_name.ToUpper() == cf.fieldName.ToUpper())
                        {
                            table = t;
                            field = f;
                            cf.fieldName = f.FieldName;
                            break;
                        }
                    }
                }
                if (table != null && table.CurrentTable != null)
                {
                    if (pagingHelperUtils.ValidComplexFilterOperations(cf.operation))
                    {
                        //Sets param name 
                        string paramField = ParamNamePart(cf.fieldName);
                        string _paramName = ":filter_" + paramField;
                        string _paramName2 = ":filter_" + paramField + "2";

                        var c = from x_ in SQL.paramList
                                where x_.paramName == _paramName
                                select x_;

                        var c2 = from x_ in SQL.paramList
                                 where x_.paramName == _paramName2
                                 select x_;

                        // set the param name for base filtering
                        if (c.Count() > 0)
                        {
                            _paramName = string.Format(":filter{0}_{1}", x, paramField);
                            x++;
                        }
                        if (c2.Count() > 0)
                        {
                            _paramName2 = string.Format(":filter{0}_{1}2", x, paramField);
                        }

                        string DBFieldName = field.DBFieldName;
                        // Parentheses are emitted exactly when the filter's openParen or
                        // closeParen flags are true, letting callers group predicates across
                        // filters.
                        string openP = !string.IsNullOrWhiteSpace(cf.openParen.ToString()) && cf.openParen ? "(" : "";
                        string closeP = !string.IsNullOrWhiteSpace(cf.closeParen.ToString()) && cf.closeParen ? ")" : "";
                        string tableAlias = table.CurrentTable.DBTableAlias;
                        string fullField = tableAlias + ".[" + DBFieldName + "]";

                        //'IsNull' filtering 
                        if (cf.filterValue == null || string.IsNullOrWhiteSpace(cf.filterValue.ToString()))
                        {
                            //To account for 'Does not equal SOMETHING'
                            if (cf.operation == "<>")
                            {
                                cf.operation = "NOT ISNULL";
                                cf.filterValue = "''";
                            }
                            else
                            {
                                cf.operation = "ISNULL";
                                cf.filterValue = "''";
                            }
                        }
                        else if (cf.filterValue.ToString().ToUpper() == "NULL")
                        {
                            if (cf.operation == "=") cf.operation = "NULL";
                            else cf.operation = "NOTNULL";
                        }
                        else if (!cf.caseSensitive && !string.IsNullOrWhiteSpace(cf.filterValue.ToString()) &&
                            (field.FieldType == DbType.AnsiString ||
                            field.FieldType == DbType.AnsiStringFixedLength ||
                            field.FieldType == DbType.String ||
                            field.FieldType == DbType.StringFixedLength))
                        {
                            cf.filterValue = cf.filterValue.ToString().ToUpper();
                            fullField = "UPPER(" + tableAlias + ".[" + DBFieldName + "])";
                        }

                        switch (cf.operation.ToUpper())
                        {
                            // Both values must pass ObjectUtils.IsDate and are sent as DateTime
                            // parameters. Otherwise the predicate compares two different literals,
                            // which is false, so the filter matches no rows.
                            case "BETWEEN":
                                if (ObjectUtils.IsDate(cf.filterValue) && ObjectUtils.IsDate(cf.filterValue2))
                                {
                                    complex_filter +=
                                    openP + tableAlias + ".[" + DBFieldName + "] " + cf.operation + " " + _paramName + " AND " + _paramName2 + closeP;
                                    DateTime tDateTimepartstart;
                                    bool Validstart = DateTime.TryParse(cf.filterValue.ToString(), out tDateTimepartstart);
                                    DateTime tDateTimepartend;
                                    bool valid = DateTime.TryParse(cf.filterValue2.ToString(), out tDateTimepartend);
                                    SQL.paramList.Add(new SqlParams() { paramName = _paramName, paramValue = tDateTimepartstart });
                                    SQL.paramList.Add(new SqlParams() { paramName = _paramName2, paramValue = tDateTimepartend });
                                }
                                else
                                {
                                    complex_filter += " 'Error' = 'Filter field could not be converted to a valid date' ";
                                }
                                break;
                            case "LIKE":
                                complex_filter +=
                                openP + fullField + " " + cf.operation + " " + _paramName + closeP;
                                // The value is wrapped in % so that LIKE and NOT LIKE test for
                                // containment anywhere in the column.
                                SQL.paramList.Add(new SqlParams() { paramName = _paramName, paramValue = "%" + cf.filterValue.ToString() + "%" });
                                break;
                            case "NOTLIKE":
                                complex_filter +=
                                openP + fullField + " NOT LIKE " + _paramName + closeP;
                                SQL.paramList.Add(new SqlParams() { paramName = _paramName, paramValue = "%" + cf.filterValue.ToString() + "%" });
                                break;
                            case "ISNULL":
                                // COALESCE makes NULL and empty string count alike.
                                complex_filter +=
                                openP + "COALESCE(" + fullField + ", '') = '' " + closeP;
                                break;
                            case "NOT ISNULL":
                                complex_filter +=
                                openP + "COALESCE(" + fullField + ", '') <> '' " + closeP;
                                break;
                            case "NULL":
                                complex_filter +=
                                openP + fullField + " IS NULL" + closeP;
                                break;
                            case "NOTNULL":
                                complex_filter +=
                                openP + fullField + " IS NOT NULL" + closeP;
                                break;
                            default:
                                complex_filter +=
                                openP + fullField + " " + cf.operation + " " + _paramName + closeP;
                                // The two named cases and any value accepted by ObjectUtils.IsDate
                                // are sent as AnsiString. The date cases are formatted as
                                // yyyy-MM-ddTHH:mm:ss. Every other value is passed with the
                                // field's own DbType.
                                if (_paramName == ":filter_when")
                                    SQL.paramList.Add(new SqlParams() { paramName = _paramName, paramValue = cf.filterValue, Type = DbType.AnsiString });
                                else if (fullField == "TIMETICKET.[Date]")
                                {
                                    DateTime tdatetimeint;
                                    bool validint = DateTime.TryParse(cf.filterValue.ToString(), out tdatetimeint);
                                    SQL.paramList.Add(new SqlParams() { paramName = _paramName, paramValue = tdatetimeint.ToString("yyyy-MM-ddTHH:mm:ss"), Type = DbType.AnsiString });
                                }
                                else if (ObjectUtils.IsDate(cf.filterValue))
                                {
                                    DateTime tdatetimepart;
                                    bool valid = DateTime.TryParse(cf.filterValue.ToString(), out tdatetimepart);
                                    SQL.paramList.Add(new SqlParams() { paramName = _paramName, paramValue = tdatetimepart.ToString("yyyy-MM-ddTHH:mm:ss"), Type = DbType.AnsiString });
                                }
                                else
                                    SQL.paramList.Add(new SqlParams() { paramName = _paramName, paramValue = cf.filterValue, Type = field.FieldType });

                                break;
                        }

                        // Only AND or OR survive, in any case and with surrounding spaces trimmed.
                        // Anything else becomes an empty connector. The connector is appended
                        // after every filter, including the last.
                        string connector = cf.connector?.Trim().ToUpper();
                        connector = connector == "AND" || connector == "OR" ? connector : "";
                        if (!string.IsNullOrWhiteSpace(complex_filter) && complex_filter != "  AND ")
                            complex_filter += " " + connector + " ";
                    }
                    else
                    {
                        string error = "Error: Operation parameter was not valid. " + cf.operation + " ";
                        throw new ArgumentException(error);
                    }
                }
                else
                {
                    string error = "Error: Invalid Filter Field. " + cf.fieldName + " ";
                    throw new ArgumentException(error);
                }
            }
            complex_filter += ")";
            return complex_filter;
        }
    }
}
