/*
 * Builds the parts of a paged SQL SELECT (select list, FROM with joins, WHERE, ORDER BY, limit and
 * offset, bind parameters) into a SelectStmt that callers render and run. There are two families
 * of static methods. mapSelect and ProcessPaging work from a model-to-column dictionary and a
 * single TableProperties. GenerateSelect, GenerateFrom and GeneratePaging work from a ViewSql that
 * describes a main table and its joined tables. Filter values are bound as named parameters such
 * as :filter or :filter_Name in SQL.paramList, never spliced into the text. Several methods modify
 * the Paging, filter, ViewSql and join objects passed in, so call order and repeated calls change
 * the resulting SQL.
 */
using LorraTia.Common;
using LorraTia.Common.Models;
using LorraTia.DataAccessLayer.Commands;
using LorraTia.DataAccessLayer.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using static LorraTia.Common.Models.SimpleFilter;

namespace LorraTia.DataAccessLayer.Common
{
    /// <summary>
    /// All members are static, and the SelectStmt passed between them is the shared accumulator;
    /// Where and paramList grow as each step runs.
    /// </summary>
    public class SelectGenerateWithPaging
    {
        /// <summary>
        /// Builds a whole statement in one call: select list, FROM plus any joins named in the
        /// where text, where, simple and complex filters, sort, and paging. The simple-filter
        /// columns come from simpleFilter, but whether that filter runs depends on
        /// paging.filterSimple. Every listed FieldName must be a key in modelMap, or the dictionary
        /// lookup throws.
        /// </summary>
        public static SelectStmt mapSelect(Dictionary<string, string> modelMap, TableProperties currentTable,
            string defaultSortField, SimpleFilter simpleFilter, string where = "", Paging paging = null)
        {
            // cl collects "alias.column, " for each mapped column, and the trailing separator is
            // trimmed after the loop.
            var cl = "";
            var SQL = new SelectStmt();
            var map = modelMap;

            //limit and offset
            if (paging != null && paging.recordsPerPage != 0 && paging.pageNum != 0)
            {
                // Pages are 1-based: recordsPerPage 25 and pageNum 3 give offset 25 * 2 = 50, so
                // rows 51 to 75 are returned. A zero in either value skips paging and leaves Limit
                // and Offset as they were.
                var offset = paging.recordsPerPage * (paging.pageNum - 1);
                SQL.Limit = string.Format(" {0} ", paging.recordsPerPage);
                SQL.Offset = string.Format(" {0} ", offset);
            }
            //Create select from model mapping
            foreach (var mm in map)
                cl += currentTable.DBTableAlias + "." + mm.Value + ", ";

            //Trim every whitespace char and comma
            cl = cl.TrimEnd();
            // TrimEnd() removes the trailing space first so that TrimEnd(',') can reach the comma.
            // An empty map leaves cl empty.
            cl = cl.TrimEnd(',');

            // Appends rather than assigns, so any text already in the new SelectStmt's Select
            // comes first.
            SQL.Select += cl;
            SQL.From = currentTable.DBTableName + " as " + currentTable.DBTableAlias;

            var joinAdded = false;
            // A join is added when the caller's where text contains its key as a plain substring.
            // Its stored text is appended to From as it is, so it carries its own JOIN keyword and
            // spacing, as in the " LEFT JOIN ..." entries built further down.
            foreach (var j in currentTable.joins)
                if (where.Contains(j.Key))
                {
                    SQL.From += currentTable.joins[j.Key];
                    if (!joinAdded) joinAdded = true;
                }

            // The caller's where is taken as raw SQL, and the filters built below are ANDed onto
            // it.
            SQL.Where = where;
            if (paging != null && paging.filterSimple != null)
            {
                if (!string.IsNullOrWhiteSpace(where)) SQL.Where += " AND ";
                SQL.Where += "(";
                foreach (var f in simpleFilter.fieldNameList)
                    SQL.Where += "Upper(" + currentTable.DBTableAlias + "." + map[f.FieldName] +
                                 ") like Upper(concat('%',:filter,'%')) OR ";
                // With two fields the loop leaves "(Upper(A.x) like Upper(concat('%',:filter,'%'))
                // OR Upper(A.y) like ... OR ". TrimEnd drops the space, then 'R' and 'O' in turn
                // remove the final OR, and ")" closes the group. All columns share one :filter
                // parameter, so a match in any column passes.
                SQL.Where = SQL.Where.TrimEnd();
                SQL.Where = SQL.Where.TrimEnd('R');
                SQL.Where = SQL.Where.TrimEnd('O');
                SQL.Where += ")";

                SQL.paramList.Add(new SqlParams {paramName = ":filter", paramValue = paging.filterSimple});
            }

            if (paging != null && paging.complexFilters != null)
            {
                // processFilter returns null for an empty list, and appending null to a string
                // adds nothing.
                SQL.Where += processFilter(paging.complexFilters, SQL, modelMap, currentTable);
            }

            string sort;
            var modsort = "";
            if (paging == null)
            {
                // Without paging, defaultSortField is used directly as a column name, ascending.
                sort = " " + currentTable.DBTableAlias + "." + defaultSortField + " ";
                modsort = "ASC ";
            }
            else
            {
                // paging.sortField is a model key translated through map. An unknown or null key
                // falls back to defaultSortField, which is already a column name and is not
                // mapped.
                var fieldName = paging.sortField != null && map.ContainsKey(paging.sortField)
                    ? map[paging.sortField]
                    : defaultSortField;
                // Writes the default back onto the caller's Paging object, so its sortFieldAsc
                // reads "ASC" after this call.
                paging.sortFieldAsc = paging.sortFieldAsc == null ? "ASC" : paging.sortFieldAsc;
                sort = currentTable.DBTableAlias + "." + fieldName + " ";
                // The comparison ignores case, and any value other than ASC or DESC sorts
                // ascending.
                switch (paging.sortFieldAsc?.ToUpper())
                {
                    case "ASC":
                        modsort = "ASC ";
                        break;
                    case "DESC":
                        modsort = "DESC ";
                        break;
                    default:
                        modsort = "ASC ";
                        break;
                }
            }

            SQL.OrderBy = sort + modsort;
            return SQL;
        }

        /// <summary>
        /// Turns the complexFilter list into one parenthesised group for Where and binds a
        /// parameter for each value it compares. Each clause is followed by its own connector,
        /// which joins it to the next entry; every entry but the last defaults that connector to
        /// AND. Filter objects are changed in place: connector, caseSensitive, operation and
        /// filterValue may all be rewritten.
        /// </summary>
        private static string processFilter(List<complexFilter> complexFilters, SelectStmt SQL,
            Dictionary<string, string> modelMap, TableProperties currentTable)
        {
            if (complexFilters == null || complexFilters.Count() == 0)
                return null;

            int paramCounter = 1;
            var mod = " ";
            var leftTable = currentTable.DBTableAlias;
            int filterCounter = 0;
            int FilterListSize = complexFilters.Count();
            // " AND " is added only when earlier conditions exist, so the group stands alone when
            // Where is empty.
            if (!string.IsNullOrWhiteSpace(SQL.Where)) mod += " AND ";
            mod += "(";
            foreach (var x in complexFilters)
            {
                // The pre-increment makes filterCounter 1-based, so the test is false only for the
                // final entry. Its connector stays blank, adding nothing after the last clause.
                if (++filterCounter != FilterListSize)
                {
                    if (string.IsNullOrWhiteSpace(x.connector))
                    {
                        x.connector = "AND";
                    }
                }

                // A field missing from modelMap, or an operation rejected by
                // pagingHelperUtils.ValidComplexFilterOperations, throws ArgumentException and
                // aborts the whole statement.
                if (modelMap.ContainsKey(x.fieldName))
                    if (pagingHelperUtils.ValidComplexFilterOperations(x.operation))
                    {
                        var keyVal = modelMap[x.fieldName];
                        var _paramName = ":filter_" + x.fieldName;
                        var _paramName2 = ":filter_" + x.fieldName + "2";
                        var ls = SQL.paramList.Where(p => p.paramName == _paramName);
                        var ls2 = SQL.paramList.Where(p => p.paramName == _paramName2);
                        // Names clash when one field is filtered more than once. The first filter
                        // on Name uses :filter_Name; the second finds it taken and uses
                        // :filter1_Name, advancing the counter to 2; a third gets :filter2_Name.
                        // The second-bound name reads the counter after that advance.
                        if (ls.Count() > 0)
                        {
                            _paramName = string.Format(":filter{0}_{1}", paramCounter, x.fieldName);
                            paramCounter++;
                        }

                        if (ls2.Count() > 0)
                        {
                            _paramName2 = string.Format(":filter{0}_{1}2", paramCounter, x.fieldName);
                        }

                        // openParen and closeParen wrap only this clause, letting callers nest
                        // groups that span several entries.
                        var firstParen = x.openParen ? "(" : "";
                        var secondParen = x.closeParen ? ")" : "";
                        String leftVal = leftTable + "." + keyVal;
                        // For the column "when" on the EVENTS alias, the value is compared as
                        // given, with no UPPER on either side.
                        if (keyVal == "when" && currentTable.DBTableAlias == "EVENTS")
                        {
                            x.caseSensitive = true;
                        }

                        DateTime dateTime, dateTime2;
                        bool parseBool;
                        if (x.filterValue != null)
                        {
                            // Values that look like dates or parse as booleans are also treated as
                            // case-sensitive, so neither side is wrapped in UPPER.
                            if (ObjectUtils.IsDate(x.filterValue) || bool.TryParse(x.filterValue.ToString(), out parseBool))
                            {
                                x.caseSensitive = true;
                            }
                        }

                        // A null or blank value turns the filter into a blank test: "<>" becomes
                        // NOT ISNULL (column has content), and any other operation becomes ISNULL
                        // (column is null or empty). The "''" stored in filterValue is never
                        // bound, because those branches add no parameter.
                        if (x.filterValue == null || string.IsNullOrWhiteSpace( x.filterValue.ToString()))
                        {
                            if (x.operation == "<>")
                            {
                                x.operation = "NOT ISNULL";
                                x.filterValue = "''";
                            }
                            else
                            {
                                x.operation = "ISNULL";
                                x.filterValue = "''";
                            }
                        }
                        else if (x.filterValue.ToString().ToUpper() == "NULL")
                        {
                            // The text NULL, in any case, means SQL NULL: "=" gives IS NULL, and
                            // every other operation gives IS NOT NULL.
                            if (x.operation == "=") x.operation = "NULL";
                            else x.operation = "NOTNULL";
                        }
                        else if (!x.caseSensitive && !string.IsNullOrWhiteSpace( x.filterValue.ToString()))
                        {
                            // Case-insensitive compare: value "smith" on column name becomes
                            // UPPER(A.name) = :filter_Name, bound to "SMITH".
                            x.filterValue = x.filterValue.ToString().ToUpper();
                            leftVal = "UPPER(" + leftTable + "." + keyVal + ")";
                        }

                        // The switch matches the upper-cased operation, but the SQL text uses
                        // x.operation as written, so "like" is emitted as "like".
                        switch (x.operation.ToUpper())
                        {

                            case "BETWEEN":

                                if (ObjectUtils.IsDate(x.filterValue) && ObjectUtils.IsDate(x.filterValue2))
                                {
                                    // BETWEEN compares the raw column with no UPPER, inside the
                                    // optional parentheses. Both bounds must look like dates, and
                                    // they are bound as DateTime values.
                                    mod += firstParen + leftTable + "." + keyVal + " " + x.operation + " " + _paramName + " AND " + _paramName2 + secondParen;

                                    bool isValid = DateTime.TryParse(x.filterValue.ToString(), out dateTime);
                                    bool isValid2 = DateTime.TryParse(x.filterValue2.ToString(), out dateTime2);

                                    SQL.paramList.Add(new SqlParams { paramName = _paramName, paramValue = dateTime });
                                    SQL.paramList.Add(new SqlParams { paramName = _paramName2, paramValue = dateTime2 });
                                }
                                else
                                {
                                    // When either bound is not a date, a comparison of two
                                    // different string literals replaces the clause. It is always
                                    // false, and no parameter is bound.
                                    mod += " 'Error' = 'Filter field could not be converted to a valid date' ";
                                }
                                break;
                            case "LIKE":
                                mod += firstParen + leftVal + " " + x.operation + " " + _paramName + secondParen;
                                // The wildcards go into the bound value, so the value "ab" matches
                                // any content containing ab.
                                SQL.paramList.Add(new SqlParams { paramName = _paramName, paramValue = "%" + x.filterValue.ToString() + "%" });
                                break;
                            case "NOTLIKE":
                                mod += firstParen + leftVal + " NOT LIKE " + _paramName + secondParen;
                                SQL.paramList.Add(new SqlParams { paramName = _paramName, paramValue = "%" + x.filterValue.ToString() + "%" });
                                break;
                            case "ISNULL":
                                // COALESCE maps NULL to '' so that one test catches both null and
                                // empty columns.
                                mod += firstParen + "COALESCE (" + leftVal + ", '') = '' " + secondParen;
                                break;
                            case "NOT ISNULL":
                                mod += firstParen + "COALESCE(" + leftVal + ", '') <> '' " + secondParen;
                                break;
                            case "NULL":
                                mod += firstParen + leftVal + " IS NULL" + secondParen;

                                break;
                            case "NOTNULL":
                                mod += firstParen + leftVal + " IS NOT NULL" + secondParen;
                                break;
                            default:
                                // Any other accepted operation, such as = or >, sits between
                                // column and parameter. The value is bound as Boolean when it
                                // parses as true/false, as DateTime when it looks like a date, and
                                // otherwise as given.
                                mod += firstParen + leftVal + " " + x.operation + " " + _paramName + secondParen;
                                if (bool.TryParse(x.filterValue.ToString(), out parseBool))
                                {
                                    SQL.paramList.Add(new SqlParams { paramName = _paramName, paramValue = x.filterValue, Type = DbType.Boolean });
                                }
                                else if (ObjectUtils.IsDate(x.filterValue))
                                {
                                    bool isValid = DateTime.TryParse(x.filterValue.ToString(), out dateTime);
                                    SQL.paramList.Add(new SqlParams { paramName = _paramName, paramValue = dateTime });
                                }
                                else
                                {
                                    SQL.paramList.Add(new SqlParams { paramName = _paramName, paramValue = x.filterValue });
                                }
                                break;
                        }
                        // The connector follows the clause. NormalizeConnector leaves a blank
                        // connector blank, so only spaces are added, and throws on anything other
                        // than AND or OR.
                        if (!string.IsNullOrWhiteSpace(mod) && mod != "  AND ") mod += " " + NormalizeConnector(x.connector) + " ";
                    }
                    else
                    {
                        var error = "Error: Operation parameter was not valid. " + x.operation + " ";
                        throw new ArgumentException(error);
                    }
                else
                {
                    var error = "Error: Invalid Filter Field. " + x.fieldName + " ";
                    throw new ArgumentException(error);
                }
            }


            // Closes the group opened before the loop.
            mod += ")";
            return mod;
        }

        /// <summary>
        /// Applies paging to a statement whose Select and From are already set: limit and offset,
        /// complex filters, sorting from currentTable's defaults, then the simple filter over
        /// simpleFilterSql's columns. Does nothing when paging is null. Because the complex filters
        /// run first, the simple-filter group is ANDed after them.
        /// </summary>
        public static void ProcessPaging(SelectStmt SQL, Dictionary<string, string> modelMap,
            TableProperties currentTable,
            SimpleFilterSql simpleFilterSql, Paging paging = null)
        {
            if (paging == null) return;

            ProcessRecordLimit(SQL, paging);

            if (paging.complexFilters != null)
            {
                SQL.Where += processComplexFilter(paging.complexFilters, SQL, modelMap, currentTable);
            }

            // OrderBy is replaced, not appended to.
            SQL.OrderBy = ProcessSorting(paging, currentTable, modelMap);

            if (!string.IsNullOrWhiteSpace(paging.filterSimple))
            {
                ProcessSimpleFilter(SQL, paging, simpleFilterSql);
            }
        }

        /// <summary>
        /// Older complex-filter builder. Unlike processFilter, it writes each connector before its
        /// clause. Like processFilter, it renames repeated parameter names, so a field filtered
        /// twice gets distinct parameters.
        /// </summary>
        private static string processComplexFilter(List<complexFilter> complexFilters, SelectStmt SQL,
            Dictionary<string, string> modelMap, TableProperties currentTable)
        {
            if (complexFilters == null || complexFilters.Count() == 0)
                return null;

            var mod = " ";
            var leftTable = currentTable.DBTableAlias;
            int paramCounter = 1;

            if (!string.IsNullOrWhiteSpace(SQL.Where)) mod += " AND ";
            mod += "(";
            foreach (var x in complexFilters)
            {
                // The connector comes before each clause, taken from that entry's own connector. A
                // blank connector adds only spaces, and any value other than AND or OR throws
                // before the field is even checked.
                if (!string.IsNullOrWhiteSpace(mod) && mod != "  AND ") mod += " " + NormalizeConnector(x.connector) + " ";
                if (modelMap.ContainsKey(x.fieldName))
                    if (pagingHelperUtils.ValidComplexFilterOperations(x.operation))
                    {
                        var keyVal = modelMap[x.fieldName];
                        var _paramName = ":filter_" + x.fieldName;
                        var _paramName2 = ":filter_" + x.fieldName + "2";
                        // Same renaming scheme as processFilter, with the counter advanced inside
                        // the string.Format argument.
                        if (SQL.paramList.Any(p => p.paramName == _paramName)) _paramName = string.Format(":filter{0}_{1}", paramCounter++, x.fieldName);
                        if (SQL.paramList.Any(p => p.paramName == _paramName2)) _paramName2 = string.Format(":filter{0}_{1}2", paramCounter, x.fieldName);
                        var firstParen = x.openParen ? "(" : "";
                        var secondParen = x.closeParen ? ")" : "";
                        // As in processFilter, an empty or missing value means "blank": a COALESCE test.
                        if (x.filterValue == null || string.IsNullOrWhiteSpace(x.filterValue.ToString()))
                        {
                            // Only the operation changes; the blank value is kept, and neither
                            // blank-test branch uses it.
                            x.operation = x.operation == "<>" ? "NOT ISNULL" : "ISNULL";
                        }
                        switch (x.operation.ToUpper())
                        {
                            case "BETWEEN":

                                if (ObjectUtils.IsDate(x.filterValue) && ObjectUtils.IsDate(x.filterValue2))
                                {
                                    mod += firstParen + leftTable + "." + keyVal + " " + x.operation + " " + _paramName + " AND " + _paramName2 +
                                           secondParen;

                                    DateTime dateTime, dateTime2;
                                    bool isValid = DateTime.TryParse(x.filterValue.ToString(), out dateTime);
                                    bool isValid2 = DateTime.TryParse(x.filterValue2.ToString(), out dateTime2);

                                    SQL.paramList.Add(new SqlParams { paramName = _paramName, paramValue = dateTime });
                                    SQL.paramList.Add(new SqlParams { paramName = _paramName2, paramValue = dateTime2 });
                                }
                                else
                                {
                                    mod += " 'Error' = 'Filter field could not be converted to a valid date' ";
                                }
                                break;
                            case "LIKE":
                                // Here LIKE, NOTLIKE and the default case always compare an
                                // upper-cased column with an upper-cased value, with no date or
                                // boolean exception. A value of NULL is therefore compared as the
                                // word itself.
                                mod += firstParen + "UPPER(" + leftTable + "." + keyVal + ") " + x.operation + " " + _paramName +
                                       secondParen;
                                SQL.paramList.Add(new SqlParams { paramName = _paramName, paramValue = "%" + x.filterValue.ToString().ToUpper() + "%" });
                                break;
                            case "NOTLIKE":
                                mod += firstParen + "UPPER(" + leftTable + "." + keyVal + ") NOT LIKE " + _paramName + secondParen;
                                SQL.paramList.Add(new SqlParams { paramName = _paramName, paramValue = "%" + x.filterValue.ToString().ToUpper() + "%" });
                                break;
                            case "ISNULL":
                                mod += firstParen + "COALESCE (" + leftTable + "." + keyVal + ", '') = '' " + secondParen;
                                break;
                            case "NOT ISNULL":
                                mod += firstParen + "COALESCE(" + leftTable + "." + keyVal + ", '') <> '' " + secondParen;
                                break;
                            default:
                                mod += firstParen + "UPPER(" + leftTable + "." + keyVal + ") " + x.operation + " " + _paramName +
                                       secondParen;
                                // The default case always binds the value as upper-cased text.
                                SQL.paramList.Add(new SqlParams { paramName = _paramName, paramValue = x.filterValue.ToString().ToUpper() });
                                break;
                        }
                    }
                    else
                    {
                        var error = "Error: Operation parameter was not valid. " + x.operation + " ";
                        throw new ArgumentException(error);
                    }
                else
                {
                    var error = "Error: Invalid Filter Field. " + x.fieldName + " ";
                    throw new ArgumentException(error);
                }
            }

            mod += ")";

            return mod;
        }

        /// <summary>
        /// Produces "alias.column ORDER " text. With no paging, the table's defaultSortField and
        /// defaultSortOrder are used as given. Otherwise sortField is mapped through modelMap,
        /// falling back to defaultSortField, and the direction is ASC unless it reads DESC in any
        /// case. A null direction is written back to paging as "ASC".
        /// </summary>
        private static string ProcessSorting(Paging paging, TableProperties currentTable,
            Dictionary<string, string> modelMap)
        {
            string sort, sortOrder;
            if (paging == null)
            {
                sort = " " + currentTable.DBTableAlias + "." + currentTable.defaultSortField + " ";
                sortOrder = currentTable.defaultSortOrder + " ";
            }
            else
            {
                var sortField = paging.sortField != null && modelMap.ContainsKey(paging.sortField)
                    ? modelMap[paging.sortField]
                    : currentTable.defaultSortField;
                paging.sortFieldAsc =
                    paging.sortFieldAsc == null ? "ASC" : paging.sortFieldAsc;
                sort = currentTable.DBTableAlias + "." + sortField + " ";

                switch (paging.sortFieldAsc?.ToUpper())
                {
                    case "ASC":
                        sortOrder = "ASC ";
                        break;
                    case "DESC":
                        sortOrder = "DESC ";
                        break;
                    default:
                        sortOrder = "ASC ";
                        break;
                }
            }

            return sort + sortOrder;
        }

        /// <summary>
        /// Adds an OR group that matches paging.filterSimple anywhere in any listed column,
        /// ignoring case, through the shared :filter parameter. Each entry carries its own table
        /// and map, so the columns may come from several tables. The trailing OR is trimmed as in
        /// mapSelect.
        /// </summary>
        private static void ProcessSimpleFilter(SelectStmt SQL, Paging paging, SimpleFilterSql simpleFilterSql)
        {
            if (paging != null && !string.IsNullOrWhiteSpace(paging.filterSimple))
            {
                if (!string.IsNullOrWhiteSpace(SQL.Where)) SQL.Where += " AND ";
                SQL.Where += "(";
                foreach (var f in simpleFilterSql.fieldNameList)
                    SQL.Where += "Upper(" + f.CurrentTable.DBTableAlias + "." +  f.ModelMapToLorraTiaDB[f.FieldName] +
                                 ") like Upper(concat('%',:filter,'%')) OR ";
                SQL.Where = SQL.Where.TrimEnd();
                SQL.Where = SQL.Where.TrimEnd('R');
                SQL.Where = SQL.Where.TrimEnd('O');
                SQL.Where += ")";

                SQL.paramList.Add(new SqlParams { paramName = ":filter", paramValue = paging.filterSimple });
            }
        }

        /// <summary>
        /// Same 1-based rule as mapSelect: page 1 gives offset 0.
        /// </summary>
        private static void ProcessRecordLimit(SelectStmt SQL, Paging paging)
        {
            if (paging != null && paging.recordsPerPage != 0 && paging.pageNum != 0)
            {
                var offset = paging.recordsPerPage * (paging.pageNum - 1);
                SQL.Limit = string.Format(" {0} ", paging.recordsPerPage);
                SQL.Offset = string.Format(" {0} ", offset);
            }
        }

        /// <summary>
        /// Turns a built statement into its row-count form in place and returns the same object.
        /// From, Where and parameters are untouched, so the count covers the same filtered rows.
        /// Ordering, limit and offset are cleared so that all matching rows are counted. The paged
        /// form is gone afterwards.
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
        /// Adds "alias.column as key" for every map entry, so result columns carry model names
        /// instead of DB names. It appends after a comma when Select already has content.
        /// </summary>
        public static void MapAllFields(SelectStmt SQL, Dictionary<string, string> modelMap,
            TableProperties currentTable)
        {
            var cl = "";

            foreach (var mm in modelMap)
                cl += currentTable.DBTableAlias + "." + mm.Value + " as " + mm.Key + ", ";

            //Trim every whitespace char and comma
            cl = cl.TrimEnd();
            cl = cl.TrimEnd(',');

            SQL.Select = string.IsNullOrWhiteSpace(SQL.Select) ? cl : SQL.Select + ", " + cl;
        }

        /// <summary>
        /// Emits one "alias.column as "name"" item per field of every table in viewSql, in table
        /// order. Main-table fields keep their FieldName. Other tables prefix it with fieldPrefix
        /// and an underscore when one is set, so prefix C and field Name give "C_Name", keeping
        /// same-named fields of different tables apart.
        /// </summary>
        public static void GenerateSelect(SelectStmt SQL, ViewSql viewSql)
        {
            var cl = "";

            foreach (var table in viewSql.Tables)
            {
                var tablePrefix = "";

                if (!table.isMainTable)
                {
                    tablePrefix = string.IsNullOrWhiteSpace(table.CurrentTable.fieldPrefix) ? "" : table.CurrentTable.fieldPrefix + "_";
                }

                foreach (var field in table.Fields)
                    cl += table.CurrentTable.DBTableAlias + "." + field.DBFieldName + " as \"" + tablePrefix + field.FieldName + "\", ";
            }

            //Trim every whitespace char and comma
            cl = cl.TrimEnd();
            cl = cl.TrimEnd(',');

            SQL.Select = string.IsNullOrWhiteSpace(SQL.Select) ? cl : SQL.Select + ", " + cl;
        }

        /// <summary>
        /// Adds the columns named in paging.fieldsToSelect, all to the main table's select. A name
        /// failing IsValidFieldName is skipped silently, since names go straight into the SQL text.
        /// When the main table allows sister tables, SchemaTools.CheckForSisterTables lists their
        /// columns. The method then registers a LEFT JOIN per sister table, reads a requested
        /// column from the sister table holding it, and appends each sister table to viewSql.Tables
        /// for GenerateFrom. Every added field is marked not simple-filterable.
        /// </summary>
        public static void GenerateSelectForUserDefinedFields(SelectStmt SQL, ViewSql viewSql, Paging paging, JSResponse<List<Dictionary<string, string>>> jsr, ConnectionInfo connectionInfo)
        {
            if (paging == null || paging.fieldsToSelect == null || paging.fieldsToSelect.Count == 0)
            {
                return;
            }

            var cl = "";
            // joinTableNames stays empty unless sister tables are found, in which case the loop at
            // the end adds nothing.
            var joinTableNames = new List<(string table_name, string fk_fieldname)>();
            List<SisterTableSchema> results = null;

            foreach (var table in viewSql.Tables)
            {
                // tablePrefix is never set in this method, so each output name equals the
                // requested name.
                var tablePrefix = "";
                if (table.isMainTable)
                {
                    if (table.CurrentTable.canHaveSisterTables)
                    {
                        var schemaTools = new SchemaTools();
                        results = schemaTools.CheckForSisterTables(connectionInfo, table.CurrentTable.DBTableName);
                        // Distinct works on (table, key) pairs. The ContainsKey check below keeps
                        // one join per table name and never replaces join text that is already
                        // registered.
                        joinTableNames = results.Select(x => ( x.table_name, x.fk_fieldname)).Distinct().ToList();

                        foreach (var t in joinTableNames)
                        {
                            if (!table.CurrentTable.joins.ContainsKey(t.table_name))
                            {
                                // for each one create the join restriction
                                table.CurrentTable.joins.Add(t.table_name, " LEFT JOIN " + t.table_name + " ON " + t.fk_fieldname + " = " + table.CurrentTable.DBTableAlias + ".pk ");
                            }
                        }
                    }
                //in Select, you have both main table fields and sister tables

                    if (results != null && results.Count() > 0)
                    {
                        foreach (var fld in paging.fieldsToSelect)
                        {
                            if (!IsValidFieldName(fld)) continue;

                            var s = results.Where(x => x.column_name == fld.ToLower());

                            // The match compares column_name with the lower-cased request, and the
                            // first matching row wins when several sister tables share a column.
                            // The select text keeps the caller's spelling.
                            var s2 = results.FirstOrDefault(x => x.column_name == fld.ToLower());

                            if (s2 != null)
                            {
                                cl += s2.table_name + "." + fld + " as " + tablePrefix + fld + ", ";
                                table.Fields.Add(new ViewSql.Table.Field
                                {
                                    DBFieldName = fld,
                                    FieldName = tablePrefix + fld,
                                    isSimpleFilterable = false
                                });
                            }
                            else //not in a sister table, so it belongs to the main table
                            {
                                // A name found in no sister table is taken to be a main-table
                                // column.
                                cl += table.CurrentTable.DBTableAlias + "." + fld + " as " + tablePrefix + fld + ", ";
                                table.Fields.Add(new ViewSql.Table.Field
                                {
                                    DBFieldName = fld,
                                    FieldName = tablePrefix + fld,
                                    isSimpleFilterable = false
                                });
                            }
                        }
                    }
                    else
                    {   //if results == null  or results.count() == 0
                        // Without sister data, every valid requested name is read from the main
                        // table's alias.
                        foreach (var fld in paging.fieldsToSelect)
                        {
                            if (!IsValidFieldName(fld)) continue;

                            cl += table.CurrentTable.DBTableAlias + "." + fld + " as " + tablePrefix + fld + ", ";
                            table.Fields.Add(new ViewSql.Table.Field
                            {
                                DBFieldName = fld,
                                FieldName = tablePrefix + fld,
                                isSimpleFilterable = false
                            });
                        }
                    }
                }
            }

            // Each sister table becomes a non-main ViewSql table whose alias equals its name and
            // whose field list is empty. GenerateFrom finds its join under that alias, and a later
            // GenerateSelect adds no columns for it.
            foreach(var t in joinTableNames)
            {
                var tbl = new ViewSql.Table();
                tbl.CurrentTable = new TableProperties();
                tbl.isMainTable = false;
                tbl.CurrentTable.DBTableAlias = t.table_name;
                tbl.CurrentTable.DBTableName = t.table_name;
                tbl.CurrentTable.applyEthicalWall = false;
                tbl.CurrentTable.canHaveSisterTables = true;
                tbl.Fields = new List<ViewSql.Table.Field>();
                viewSql.Tables.Add(tbl);
            }

            //Trim every whitespace char and comma
            cl = cl.TrimEnd();
            cl = cl.TrimEnd(',');

            SQL.Select = string.IsNullOrWhiteSpace(SQL.Select) ? cl : SQL.Select + ", " + cl;
        }

        /// <summary>
        /// Accepts only non-empty names made of letters, digits and underscores;
        /// char.IsLetterOrDigit also counts non-ASCII letters. "first_name" passes, while "a.b" or
        /// "name,x" fails, which keeps spaces, punctuation and quotes out of names spliced into
        /// SQL.
        /// </summary>
        private static bool IsValidFieldName(string fieldName)
        {
            return !string.IsNullOrEmpty(fieldName) && fieldName.All(c => char.IsLetterOrDigit(c) || c == '_');
        }

        /// <summary>
        /// Blank connectors come back unchanged, so they add nothing between clauses. "and" or " Or
        /// " become AND or OR, and anything else throws ArgumentException, so no other text reaches
        /// the WHERE.
        /// </summary>
        private static string NormalizeConnector(string connector)
        {
            if (string.IsNullOrWhiteSpace(connector)) return connector;
            var c = connector.Trim().ToUpper();
            if (c == "AND" || c == "OR") return c;
            throw new ArgumentException("Error: Connector parameter was not valid. " + connector + " ");
        }

        public static void ValidateUserDefinedFields(List<string> fieldsToCheck)
        {
            foreach(var field in fieldsToCheck)
            {
                
            }
        }

        /// <summary>
        /// Sets From to the main table and its alias, replacing any earlier From, then appends the
        /// main table's join text for every other table, looked up by that table's alias. An alias
        /// that is not a key in the main table's joins makes the dictionary indexer throw. Returns
        /// with From unchanged when no table is marked main.
        /// </summary>
        public static void GenerateFrom(SelectStmt SQL, ViewSql viewSql)
        {
            var mainTable = viewSql.Tables.Where(x => x.isMainTable).FirstOrDefault();
            if (mainTable == null) return;
            SQL.From = mainTable.CurrentTable.DBTableName + " as " +
                               mainTable.CurrentTable.DBTableAlias;

            foreach(var table in viewSql.Tables)
            {
                // The Contains check means join text already in From is not added again, so
                // repeated entries for one sister table emit its join once.
                if(!table.isMainTable && !SQL.From.Contains(mainTable.CurrentTable.joins[table.CurrentTable.DBTableAlias]))
                {
                    SQL.From += mainTable.CurrentTable.joins[table.CurrentTable.DBTableAlias];
                }
            }

        }

        public static void GenerateWhere(SelectStmt SQL, ViewSql viewSql)
        {

        }

        /// <summary>
        /// Entry point for the ViewSql path, run after select and from are built. The order is
        /// fixed: limit and offset, simple filter, complex filters (prefixed with AND when Where
        /// has text), sorting, then the custom filter's Where and parameters. Does nothing when
        /// paging is null, even if a custom filter is given.
        /// </summary>
        public static void GeneratePaging(SelectStmt SQL, ViewSql viewSql, SelectStmt SQLCustomFilter, Paging paging = null)
        {
            if (paging == null) return;

            GenerateRecordLimit(SQL, paging);

            if (!string.IsNullOrWhiteSpace( paging.filterSimple))
            {
                GenerateSimpleFilter(SQL, viewSql, paging);
            }

            if (paging.complexFilters != null)
            {
                SQL.Where +=  GenerateComplexFilter(paging.complexFilters, SQL, viewSql);
            }

            SQL.OrderBy = GenerateSorting(paging, viewSql);

            if (paging != null && SQLCustomFilter != null)
            {

                // The custom Where is ANDed only when both sides have text. An empty SQL.Where
                // simply takes it, and an empty custom Where adds nothing.
                if (!string.IsNullOrEmpty(SQL.Where) && !string.IsNullOrEmpty(SQLCustomFilter.Where))
                    SQL.Where = SQL.Where + " AND " + SQLCustomFilter.Where;
                else if (string.IsNullOrEmpty(SQL.Where) && !string.IsNullOrEmpty(SQLCustomFilter.Where))
                    SQL.Where +=SQLCustomFilter.Where;


                // The custom filter's parameters are copied over even when its Where is empty.
                foreach (var param in SQLCustomFilter.paramList)
                {
                    SQL.paramList.Add(param);
                }
            }

        }

        /// <summary>
        /// Same 1-based offset rule as ProcessRecordLimit.
        /// </summary>
        private static void GenerateRecordLimit(SelectStmt SQL, Paging paging)
        {
            if (paging != null && paging.recordsPerPage != 0 && paging.pageNum != 0)
            {
                var offset = paging.recordsPerPage * (paging.pageNum - 1);
                SQL.Limit = string.Format(" {0} ", paging.recordsPerPage);
                SQL.Offset = string.Format(" {0} ", offset);
            }
        }

        /// <summary>
        /// Only fields marked isSimpleFilterable take part, across all tables, so fields added by
        /// GenerateSelectForUserDefinedFields never do. With no filterable field the group is
        /// written as empty parentheses.
        /// </summary>
        private static void GenerateSimpleFilter(SelectStmt SQL, ViewSql viewSql, Paging paging)
        {
            if (paging != null && !string.IsNullOrWhiteSpace(paging.filterSimple))
            {
                if (!string.IsNullOrWhiteSpace(SQL.Where)) SQL.Where += " AND ";
                SQL.Where += "(";
                foreach (var table in viewSql.Tables)
                {
                    foreach (var field in table.Fields)
                    {
                        if (field.isSimpleFilterable)
                        {
                            SQL.Where += "Upper(" + table.CurrentTable.DBTableAlias + "." + field.DBFieldName +
                                            ") like Upper(concat('%',:filter,'%')) OR ";
                        }
                    }
                }
                SQL.Where = SQL.Where.TrimEnd();
                SQL.Where = SQL.Where.TrimEnd('R');
                SQL.Where = SQL.Where.TrimEnd('O');
                SQL.Where += ")";

                SQL.paramList.Add(new SqlParams { paramName = ":filter", paramValue = paging.filterSimple });
            }
        }

        /// <summary>
        /// Sorts only on main-table columns. paging.sortField is matched against the main table's
        /// FieldName values ignoring case and replaced by that field's DBFieldName; with no match,
        /// defaultSortField is used. A null direction takes defaultSortOrder and is written back to
        /// paging. An unrecognised direction also uses defaultSortOrder, appended without the
        /// trailing space the other branches add.
        /// </summary>
        private static string GenerateSorting(Paging paging, ViewSql viewSql)
        {
            string sort, sortOrder;
            var mainTable = viewSql.Tables.Where(x => x.isMainTable).FirstOrDefault();
            if (paging == null)
            {
                sort = " " + mainTable.CurrentTable.DBTableAlias + "." + mainTable.CurrentTable.defaultSortField + " ";
                sortOrder = mainTable.CurrentTable.defaultSortOrder + " ";
            }
            else
            {
                var fieldDBMapping = mainTable.Fields.Where(y => y.FieldName?.ToUpper() == paging.sortField?.ToUpper()).Select(y => y.DBFieldName).FirstOrDefault();
                var sortField = paging.sortField != null && fieldDBMapping != null
                    ? fieldDBMapping
                    : mainTable.CurrentTable.defaultSortField;
                paging.sortFieldAsc =
                    paging.sortFieldAsc == null ? mainTable.CurrentTable.defaultSortOrder : paging.sortFieldAsc;
                sort = mainTable.CurrentTable.DBTableAlias + "." + sortField + " ";

                switch (paging.sortFieldAsc?.ToUpper())
                {
                    case "ASC":
                        sortOrder = "ASC ";
                        break;
                    case "DESC":
                        sortOrder = "DESC ";
                        break;
                    default:
                        sortOrder = mainTable.CurrentTable.defaultSortOrder;
                        break;
                }
            }

            return sort + sortOrder;
        }

        /// <summary>
        /// The ViewSql counterpart of processFilter, with the same connector-after-clause order,
        /// parameter renaming and blank/NULL handling. Fields are found by name across all tables,
        /// and upper-casing and binding type follow each field's FieldType instead of the value's
        /// shape.
        /// </summary>
        private static string GenerateComplexFilter(List<complexFilter> complexFilters, SelectStmt SQL,
            ViewSql viewSql)
        {
            if (complexFilters == null || complexFilters.Count() == 0)
                return null;

            int paramCounter = 1;
            var mod = " ";

            if (!string.IsNullOrWhiteSpace(SQL.Where)) mod += " AND ";
            mod += "(";
            foreach (var complexFilter in complexFilters)
            {
                ViewSql.Table currentTable = new ViewSql.Table();
                ViewSql.Table.Field currentField = new ViewSql.Table.Field();
                foreach (var table in viewSql.Tables)
                {
                    foreach (var field in table.Fields)
                    {
                        // A field of a table with a fieldPrefix is addressed as prefix_FieldName,
                        // matching the names GenerateSelect gives non-main columns, and the
                        // comparison ignores case. break leaves only the inner loop, so a matching
                        // field in a later table replaces an earlier match.
                        string fieldname = string.IsNullOrWhiteSpace(table.CurrentTable.fieldPrefix) ? field.FieldName : table.CurrentTable.fieldPrefix + "_" + field.FieldName;
                        if (fieldname.ToUpper() == complexFilter.fieldName.ToUpper())
                        {
                            currentTable = table;
                            currentField = field;
                            // Rewrites the caller's filter to the unprefixed field name, which the
                            // parameter names below then use: "C_Name" yields ":filter_Name".
                            complexFilter.fieldName = field.FieldName;
                            break;
                        }
                    }
                }

                // When nothing matched, currentTable is still the placeholder created above. The
                // filter goes to the invalid-field error when that placeholder's CurrentTable is
                // null.
                if (currentTable != null && currentTable.CurrentTable != null)
                {

                    if (pagingHelperUtils.ValidComplexFilterOperations(complexFilter.operation))
                    {
                        var _paramName = ":filter_" + complexFilter.fieldName;
                        var _paramName2 = ":filter_" + complexFilter.fieldName + "2";
                        var ls = SQL.paramList.Where(x => x.paramName == _paramName);
                        var ls2 = SQL.paramList.Where(x => x.paramName == _paramName2);
                        if (ls.Count() > 0)
                        {
                            _paramName = string.Format(":filter{0}_{1}", paramCounter, complexFilter.fieldName);
                            paramCounter++;
                        }

                        if (ls2.Count() > 0)
                        {
                            _paramName2 = string.Format(":filter{0}_{1}2", paramCounter, complexFilter.fieldName);
                        }

                        String fieldDBName = currentField.DBFieldName ;
                        var firstParen = complexFilter.openParen ? "(" : "";
                        var secondParen = complexFilter.closeParen ? ")" : "";
                        var tableAlias = currentTable.CurrentTable.DBTableAlias;
                        var tableAliasField = tableAlias + "." + fieldDBName;

                        if (complexFilter.filterValue == null || string.IsNullOrWhiteSpace( complexFilter.filterValue.ToString()))
                        {
                            if (complexFilter.operation == "<>")
                            {
                                complexFilter.operation = "NOT ISNULL";
                                complexFilter.filterValue = "''";
                            }
                            else
                            {
                                complexFilter.operation = "ISNULL";
                                complexFilter.filterValue = "''";
                            }
                        }
                        else if (complexFilter.filterValue.ToString().ToUpper() == "NULL")
                        {
                            if (complexFilter.operation == "=") complexFilter.operation = "NULL";
                            else complexFilter.operation = "NOTNULL";
                        }
                        else if (!complexFilter.caseSensitive && !string.IsNullOrWhiteSpace( complexFilter.filterValue.ToString()))
                        {
                            // Upper-casing applies only to string-typed fields, so numeric, date
                            // and other typed columns keep their raw value and bare column. A
                            // filter marked caseSensitive skips it as well.
                            if ((currentField.FieldType == DbType.AnsiString || currentField.FieldType == DbType.AnsiStringFixedLength || currentField.FieldType == DbType.String || currentField.FieldType == DbType.StringFixedLength))
                            {
                                complexFilter.filterValue = complexFilter.filterValue.ToString().ToUpper();
                                tableAliasField = "UPPER(" + tableAlias + "." + fieldDBName + ")";
                            }
                        }

                        switch (complexFilter.operation.ToUpper())
                        {
                            case "BETWEEN":

                                if (ObjectUtils.IsDate(complexFilter.filterValue) && ObjectUtils.IsDate(complexFilter.filterValue2))
                                {
                                    mod += firstParen + tableAlias + "." + fieldDBName + " " + complexFilter.operation + " " + _paramName + " AND " + _paramName2 +
                                           secondParen;

                                    DateTime dateTime, dateTime2;
                                    bool isValid = DateTime.TryParse(complexFilter.filterValue.ToString(), out dateTime);
                                    bool isValid2 = DateTime.TryParse(complexFilter.filterValue2.ToString(), out dateTime2);

                                    SQL.paramList.Add(new SqlParams { paramName = _paramName, paramValue = dateTime });
                                    SQL.paramList.Add(new SqlParams { paramName = _paramName2, paramValue = dateTime2 });
                                }
                                else
                                {
                                    mod += " 'Error' = 'Filter field could not be converted to a valid date' ";
                                }
                                break;
                            case "LIKE":
                                mod += firstParen + tableAliasField + " " + complexFilter.operation + " " + _paramName +
                                       secondParen;
                                SQL.paramList.Add(new SqlParams { paramName = _paramName, paramValue = "%" + complexFilter.filterValue.ToString() + "%" });
                                break;
                            case "NOTLIKE":
                                mod += firstParen + tableAliasField + " NOT LIKE " + _paramName + secondParen;
                                SQL.paramList.Add(new SqlParams { paramName = _paramName, paramValue = "%" + complexFilter.filterValue.ToString() + "%" });
                                break;
                            case "ISNULL":
                                mod += firstParen + "COALESCE (" + tableAliasField + ", '') = '' " + secondParen;
                                break;
                            case "NOT ISNULL":
                                mod += firstParen + "COALESCE(" + tableAliasField + ", '') <> '' " + secondParen;
                                break;
                            case "NULL":
                                mod += firstParen + tableAliasField + " IS NULL" + secondParen;
                                break;
                            case "NOTNULL":
                                mod += firstParen + tableAliasField + " IS NOT NULL" + secondParen;
                                break;
                            default:
                                mod += firstParen + tableAliasField + " " + complexFilter.operation + " " + _paramName +
                                       secondParen;
                                // Binding in the default case: :filter_when, which only the first
                                // filter on that field keeps, is bound as AnsiString. The
                                // TIMETICKET.Date column, plain or bracketed, is parsed to
                                // DateTime whatever the value looks like. Other date-like values
                                // become DateTime, and anything else is bound with the field's
                                // FieldType.
                                if (_paramName == ":filter_when")
                                    SQL.paramList.Add(new SqlParams { paramName = _paramName, paramValue = complexFilter.filterValue, Type = DbType.AnsiString });
                                else if (tableAliasField == "TIMETICKET.Date" || tableAliasField == "TIMETICKET.[Date]")
                                {
                                    DateTime dateTime;
                                    bool isValid = DateTime.TryParse(complexFilter.filterValue.ToString(), out dateTime);
                                    SQL.paramList.Add(new SqlParams { paramName = _paramName, paramValue = dateTime });
                                }
                                else if (ObjectUtils.IsDate(complexFilter.filterValue))
                                {
                                    DateTime dateTime;
                                    bool isValid = DateTime.TryParse(complexFilter.filterValue.ToString(), out dateTime);
                                    SQL.paramList.Add(new SqlParams { paramName = _paramName, paramValue = dateTime });
                                }
                                else
                                    SQL.paramList.Add(new SqlParams { paramName = _paramName, paramValue = complexFilter.filterValue, Type = currentField.FieldType });
                                break;
                        }
                        // As in processFilter, the connector follows the clause and must be blank,
                        // AND or OR.
                        if (!string.IsNullOrWhiteSpace(mod) && mod != "  AND ") mod += " " + NormalizeConnector(complexFilter.connector) + " ";
                    }
                    else
                    {
                        var error = "Error: Operation parameter was not valid. " + complexFilter.operation + " ";
                        throw new ArgumentException(error);
                    }
                }
                else
                {
                    var error = "Error: Invalid Filter Field. " + complexFilter.fieldName + " ";
                    throw new ArgumentException(error);
                }
            }

            mod += ")";

            return mod;
        }
    }
}
