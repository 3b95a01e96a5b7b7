/*
 * Translates law code models to and from database rows and builds the select, insert, update and
 * delete statements for the LawCode table. One static dictionary maps each model property to its
 * column and is shared by row mapping, SQL generation and the filter builders. Paged selects first
 * pull calcTimeStampUTC filters out of paging.complexFilters and turn them into a parenthesised
 * where fragment on the time_stamp column. That fragment and its parameters are then merged into
 * the statement built from the remaining filters. Selects drop the timeStamp column when the law
 * system version check returns "LT" or an empty string.
 */
using LorraTia.Common;
using LorraTia.Common.Models;
using LorraTia.DataAccessLayer.Commands;
using LorraTia.DataAccessLayer.Common;
using LorraTia.DataAccessLayer.Models;
using LorraTia.Domain.Common;
using LorraTia.Domain.LawLink.Model;
using LorraTia.Domain.Setting.Service;
using LorraTia.Domain.User.Model;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace LorraTia.Domain.LawCode.Model
{
    public static class LawCodeModelMap
    {
        public static Dictionary<string, string> LawCodeModelMapToLorraTiaDB
        {
            get
            {
                return lawCodeModelMapToLorraTiaDB;
            }
        }
        /// <summary>
        /// Maps model property names to column names; the keys are what callers and complex filters
        /// use, and the values are the columns written into SQL.
        /// </summary>
        private static Dictionary<string, string> lawCodeModelMapToLorraTiaDB = new Dictionary<string, string>
        {
            {"uid", "u_id"},
            {"code", "code"},
            {"description", "descript"},
            {"codeType", "codetype"},
            { "color", "color"},
            {"timeStamp", "time_stamp"},
        };

        public static TableProperties currentTable = TableMap.GetTableMap("LawCode");
        /// <summary>
        /// Default ordering is by the u_id column.
        /// </summary>
        private static string defaultSortField = lawCodeModelMapToLorraTiaDB["uid"];

        /// <summary>
        /// Each row must contain every mapped column except time_stamp, which may be absent when
        /// the version check removed it from the select; any other missing column makes the
        /// dictionary indexer throw KeyNotFoundException.
        /// </summary>
        public static List<LawCodeModel> mapDBToLawCodeModel(List<Dictionary<string, string>> dbFields)
        {
            List<LawCodeModel> entities = new List<LawCodeModel>();
            Dictionary<string, string> sqlDB = LawCodeModelMapToLorraTiaDB;
            foreach (var fields in dbFields)
            {
                long parseResult;
                // color becomes null when the text does not parse as a long, so an empty column
                // gives null and 255 gives 255.
                LawCodeModel current = new LawCodeModel
                {
                    uid = fields[sqlDB["uid"]],
                    code = fields[sqlDB["code"]],
                    description = fields[sqlDB["description"]],
                    codeType = fields[sqlDB["codeType"]],
                    color = long.TryParse(fields[sqlDB["color"]], out parseResult) ? parseResult : (long?)null,
                    timeStamp = fields.ContainsKey(sqlDB["timeStamp"]) ? fields[sqlDB["timeStamp"]] : null,
                };
                entities.Add(current);
            }
            return entities;
        }


        /// <summary>
        /// Builds the paged select for law codes with code and codeType as simple filter fields; a
        /// blank where is normalised to an empty string.
        /// </summary>
        public static SelectStmt mapLawCodeModelToDB(UserViewModel uvm, string where = "", Paging paging = null)
        {
            if (string.IsNullOrWhiteSpace(where))
                where = "";

            SelectStmt SQL = new SelectStmt();

            // This must run before mapSelect: it removes the calcTimeStampUTC filters from
            // paging.complexFilters, so mapSelect receives paging with only the other filters, and
            // the removed ones come back here as onCalcFieldWhere.
            SelectStmt onCalcFieldWhere = processFiltersOnCalcFields(uvm, paging);

            SimpleFilter standAloneFilter = new SimpleFilter();
            standAloneFilter.fieldNameList = new List<SimpleFilter.FilterFields>();
            standAloneFilter.fieldNameList.Add(
                new SimpleFilter.FilterFields { FieldName = "code", FieldType = DbType.AnsiString });
            standAloneFilter.fieldNameList.Add(
                new SimpleFilter.FilterFields { FieldName = "codeType", FieldType = DbType.AnsiString });

            SQL = SelectGenerateWithPaging.mapSelect(RemoverVersionSpecificFields(uvm, LawCodeModelMapToLorraTiaDB), currentTable, defaultSortField, standAloneFilter, where, paging);
            // The fragment is ANDed onto an existing where, or becomes the whole where when the
            // generated one is empty. Its parameters are appended so the placeholders it names
            // resolve.
            if (paging != null && onCalcFieldWhere != null)
            {
                if (!string.IsNullOrEmpty(SQL.Where) && !string.IsNullOrEmpty(onCalcFieldWhere.Where))
                {
                    SQL.Where += " AND " + onCalcFieldWhere.Where;
                }
                else if (string.IsNullOrEmpty(SQL.Where) && !string.IsNullOrEmpty(onCalcFieldWhere.Where))
                {
                    SQL.Where += onCalcFieldWhere.Where;
                }

                foreach (SqlParams param in onCalcFieldWhere.paramList)
                {
                    SQL.paramList.Add(param);
                }
            }

            return SQL;
        }

        /// <summary>
        /// Unpaged select: the where clause is generated from sqlParams when they are given, and
        /// the same list is passed on as the statement's parameters; with null sqlParams no where
        /// is generated.
        /// </summary>
        public static SelectStmt mapLawCodeModelToDB(UserViewModel uvm, List<SqlParams> sqlParams = null)
        {
            string where = "";

            if (sqlParams != null)
            {
                where = WhereGenerate.mapGenerateWhereClause(sqlParams, currentTable);
            }

            SelectStmt SQL = SelectGenerate.mapSelect(RemoverVersionSpecificFields(uvm, LawCodeModelMapToLorraTiaDB), currentTable, where, sqlParams: sqlParams);

            return SQL;
        }

        /// <summary>
        /// Works on a deep copy so removing timeStamp never alters the shared static map; when the
        /// version check returns anything other than "LT" or an empty string, the static map itself
        /// is returned.
        /// </summary>
        private static Dictionary<string, string> RemoverVersionSpecificFields(UserViewModel uvm, Dictionary<string, string> mapToLorraTiaDB)
        {
            IManageLawSys manageLawSys = new ManageLawSys();

            Dictionary<string, string> vsMapToLorraTiaDB = new Dictionary<string, string>();
            vsMapToLorraTiaDB = ObjectUtils.DeepCopy<Dictionary<string, string>>(mapToLorraTiaDB);

            string version = manageLawSys.CheckVersion(uvm, uvm.userCompany.ALVersion, "23.30");

            if (version == "LT" || version == "")
            {
                vsMapToLorraTiaDB.Remove("timeStamp");

                return vsMapToLorraTiaDB;
            }

            return mapToLorraTiaDB;
        }

        /// <summary>
        /// Turns the given statement into a count query in place and returns the same object;
        /// clearing ordering, limit and offset makes the count cover every matching row rather than
        /// one page.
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
        /// Builds where text for each complex filter; an unmapped field name, or an operation
        /// rejected by ValidComplexFilterOperations, throws ArgumentException.
        /// </summary>
        private static string processFilter(List<complexFilter> complexFilters, SelectStmt SQL)
        {
            // Starting at a single space, the first filter adds no connector when SQL.Where is
            // blank and one " AND " when it is not, because the resulting "  AND " string stops
            // the second check from adding another.
            string where = " ";
            string tableAlias = currentTable.DBTableAlias;

            foreach (complexFilter filter in complexFilters)
            {
                if (!string.IsNullOrWhiteSpace(SQL.Where))
                    where += " AND ";

                if (!string.IsNullOrWhiteSpace(where) && where != "  AND ")
                    where += " AND ";

                if (LawCodeModelMapToLorraTiaDB.ContainsKey(filter.fieldName))
                {
                    if (pagingHelperUtils.ValidComplexFilterOperations(filter.operation))
                    {
                        string dbFieldName = LawCodeModelMapToLorraTiaDB[filter.fieldName];
                        string param1 = ":filter_" + filter.fieldName;
                        string param2 = ":filter_" + filter.fieldName + "2";

                        switch (filter.operation.ToUpper())
                        {
                            case "BETWEEN":
                                // BETWEEN needs both values to be dates; otherwise an always-false
                                // 'Error' comparison is written, so the query returns no rows
                                // instead of binding bad values.
                                if (ObjectUtils.IsDate(filter.filterValue) && ObjectUtils.IsDate(filter.filterValue2))
                                {
                                    where += tableAlias + ".[" + dbFieldName + "] " + filter.operation + " " + param1 + " AND " + param2;

                                    SQL.paramList.Add(new SqlParams { paramName = param1, paramValue = filter.filterValue });
                                    SQL.paramList.Add(new SqlParams { paramName = param2, paramValue = filter.filterValue2 });
                                }
                                else
                                {
                                    where += " 'Error' = 'Filter field could not be converted to a valid date' ";
                                }

                                break;

                            // LIKE is a case-insensitive contains match: column and value are
                            // uppercased and the value is wrapped in %, so ab becomes %AB%.
                            case "LIKE":
                                where += "UPPER(" + tableAlias + ".[" + dbFieldName + "]) " + filter.operation + " " + param1;
                                SQL.paramList.Add(new SqlParams { paramName = param1, paramValue = "%" + filter.filterValue.ToString().ToUpper() + "%" });
                                break;

                            // Other operations compare the uppercased column with the uppercased
                            // value, using the operation text as given.
                            default:
                                where += "UPPER(" + tableAlias + ".[" + dbFieldName + "]) " + filter.operation + " " + param1;
                                SQL.paramList.Add(new SqlParams { paramName = param1, paramValue = filter.filterValue.ToString().ToUpper() });
                                break;
                        }
                    }
                    else
                    {
                        string errorMessage = "Error: Operation parameter was not valid. " + filter.operation + " ";
                        throw new ArgumentException(errorMessage);
                    }
                }
                else
                {
                    string errorMessage = "Error: Invalid Filter Field. " + filter.fieldName + " ";
                    throw new ArgumentException(errorMessage);
                }
            }

            return where;
        }

        /// <summary>
        /// Returns null when there is no paging or no filter list. Otherwise returns a statement
        /// holding only the where fragment and parameters for calcTimeStampUTC filters, matched by
        /// name in any letter case. A matched filter whose operation fails
        /// ValidComplexFilterOperations is not used and stays in paging.complexFilters.
        /// </summary>
        public static SelectStmt processFiltersOnCalcFields(UserViewModel uvm, Paging paging)
        {
            if (paging == null || paging.complexFilters == null) { return null; }

            SelectStmt SQL = new SelectStmt();

            string where = "";
            string tableAlias = currentTable.DBTableAlias;

            List<complexFilter> removeList = new List<complexFilter>();
            string pendingConnector = null;

            foreach (complexFilter filter in paging.complexFilters)
            {
                if (filter.fieldName.ToUpper() == "calcTimeStampUTC".ToUpper())
                {
                    if (pagingHelperUtils.ValidComplexFilterOperations(filter.operation))
                    {
                        if (!string.IsNullOrWhiteSpace(where) && where != "  AND ")
                            where += " " + pendingConnector + " ";

                        int TimeZoneOffset = uvm.userCompany.TimeZoneOffset_DbToUTC;
                        // These filters always target the time_stamp column, so the map must still
                        // hold timeStamp.
                        if (!LawCodeModelMapToLorraTiaDB.ContainsKey("timeStamp"))
                        {
                            throw new ArgumentException("Time Stamp not found in Entity. ");
                        }
                        string dbFieldName = LawCodeModelMapToLorraTiaDB["timeStamp"];
                        // Suffixing the number of filters already handled keeps placeholders
                        // unique when several calcTimeStampUTC filters are present: the first gets
                        // _0, the second _1.
                        string param1 = ":filter_" + filter.fieldName + "_" + removeList.Count;
                        string param2 = ":filter_" + filter.fieldName + "2_" + removeList.Count;

                        object field1 = filter.filterValue;
                        object field2 = filter.filterValue2;

                        DateTime parseDate;

                        // After a failed TryParse, parseDate holds DateTime.MinValue, and an
                        // always-false 'Error' comparison is added so that no rows match.
                        bool parseT1 = DateTime.TryParse(field1.ToString(), out parseDate);
                        if (!parseT1)
                        {
                            where += " 'Error' = 'First Filter field could not be converted to a valid date' AND ";
                        }

                        // The UTC input is shifted back by the offset into database time and
                        // stored in filterValue as the seconds value from
                        // DateUtils.GetTimestampSec, changing the filter object in place; with an
                        // offset of 300, 15:00 UTC becomes 10:00 before conversion.
                        if (parseT1) parseDate = parseDate.AddMinutes(-TimeZoneOffset);
                        filter.filterValue = DateUtils.GetTimestampSec(parseDate);

                        switch (filter.operation.ToUpper())
                        {
                            // BETWEEN is written as an inclusive >= and <= range on the converted
                            // values.
                            case "BETWEEN":
                                bool parseT2 = DateTime.TryParse(field2.ToString(), out parseDate);
                                if (!parseT2)
                                {
                                    where += " 'Error' = 'Second Filter field could not be converted to a valid date' AND ";
                                }

                                if (parseT2) parseDate = parseDate.AddMinutes(-TimeZoneOffset);
                                filter.filterValue2 = DateUtils.GetTimestampSec(parseDate);

                                where += tableAlias + ".[" + dbFieldName + "] >= " + param1 + " AND " + tableAlias + ".[" + dbFieldName + "] <= " + param2;
                                SQL.paramList.Add(new SqlParams { paramName = param1, paramValue = filter.filterValue });
                                SQL.paramList.Add(new SqlParams { paramName = param2, paramValue = filter.filterValue2 });

                                removeList.Add(filter);
                                break;

                            // LIKE and the default case use the converted first value as
                            // uppercased text against the uppercased column.
                            case "LIKE":
                                where += "UPPER(" + tableAlias + ".[" + dbFieldName + "]) " + filter.operation + " " + param1;

                                SQL.paramList.Add(new SqlParams { paramName = param1, paramValue = "%" + filter.filterValue.ToString().ToUpper() + "%" });

                                removeList.Add(filter);
                                break;

                            default:
                                where += "UPPER(" + tableAlias + ".[" + dbFieldName + "]) " + filter.operation + " " + param1;
                                SQL.paramList.Add(new SqlParams { paramName = param1, paramValue = filter.filterValue.ToString().ToUpper() });

                                removeList.Add(filter);
                                break;
                        }

                        // The connector is written before the next matched filter, so the last
                        // one adds none. An empty connector leaves no keyword.
                        pendingConnector = validConnector(filter.connector);
                    }
                }
            }
            // Matched filters are removed after the loop, since a List cannot be changed while
            // foreach enumerates it; removal keeps them out of the filters that
            // mapLawCodeModelToDB passes on to mapSelect.
            foreach (var item in removeList)
            {
                paging.complexFilters.Remove(item);
            }
            // The parentheses keep an OR between calc filters from binding with the AND that joins
            // this fragment to the rest of the where clause.
            if (!string.IsNullOrEmpty(where))
            {
                where = " (" + where + ") ";
            }

            SQL.Where = where;

            return SQL;
        }

        /// <summary>
        /// Blank connectors are returned unchanged so that no keyword is written. AND or OR in any
        /// case and spacing is normalised, so " or " gives OR; anything else throws
        /// ArgumentException.
        /// </summary>
        private static string validConnector(string connector)
        {
            if (string.IsNullOrWhiteSpace(connector))
                return connector;

            string normalized = connector.Trim().ToUpper();
            if (normalized == "AND" || normalized == "OR")
                return normalized;

            throw new ArgumentException("Error: Connector parameter was not valid. " + connector + " ");
        }

        /// <summary>
        /// Replaces blank text fields with empty strings and a missing color with 0. It always sets
        /// timeStamp to the current database time from the company offset, overwriting any value
        /// passed in.
        /// </summary>
        public static void MapLawCodeDefaults(UserViewModel uvm, LawCodeModel vm)
        {
            vm.code = string.IsNullOrWhiteSpace(vm.code) ? "" : vm.code;
            vm.codeType = string.IsNullOrWhiteSpace(vm.codeType) ? "" : vm.codeType;

            vm.uid = string.IsNullOrWhiteSpace(vm.uid) ? "" : vm.uid;
            vm.color = !vm.color.HasValue ? (long?)0 : vm.color;
            vm.timeStamp = DateUtils.GetCurrentTimestamp_DBTime(uvm.userCompany.TimeZoneOffset_DbToUTC, 3);
        }

        /// <summary>
        /// Update, insert and delete all key on uid and pass the full static map, not the
        /// version-filtered copy that the selects use.
        /// </summary>
        public static UpdateStmt mapUpdate(LawCodeModel vm, LawCodeModel origVm)
        {
            return UpdateGenerate.mapUpdate(vm, origVm, LawCodeModelMapToLorraTiaDB, currentTable, vm.uid, "uid");
        }

        public static InsertStmt mapInsert(LawCodeModel vm)
        {
            return InsertGenerate.mapInsert(vm, LawCodeModelMapToLorraTiaDB, currentTable, vm.uid, "uid");
        }

        public static DeleteStmt mapDelete(string uid)
        {
            return DeleteGenerate.mapDelete(LawCodeModelMapToLorraTiaDB, currentTable, uid, "uid");
        }
    }
}
