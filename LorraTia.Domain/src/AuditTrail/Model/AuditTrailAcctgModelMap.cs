/*
 * Maps audit-trail accounting rows between database columns and AuditTrailAcctgModel, and builds
 * the select and insert statements for that table. One static dictionary from property names to
 * column names drives reading rows, generating SQL and inserting. currentTable and
 * defaultSortField are read from it once, when the class is first used. For a paged select,
 * processFiltersOnCalcFields first turns filters on calculated fields into a separate where
 * fragment with its own parameters and removes them from the paging filters. The generated main
 * where is then ANDed with that fragment, and the two parameter lists are joined.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using LorraTia.Domain.User.Model;
using LorraTia.DataAccessLayer.Common;
using LorraTia.Common.Models;
using LorraTia.DataAccessLayer.Commands;
using LorraTia.Common;

namespace LorraTia.Domain.AuditTrail.Model
{
    // Create Audit Entry for tracking changes to entries.

    // Domain Model
    public class AuditTrailAcctgModel
    {
        public string appOperator { get; set; }                 // user_id  text
        public DateTime? entryDate { get; set; }                // date date
        public int? activityCode { get; set; }                  // activity_code  int
        public string tableAffected { get; set; }               // table_affected int
        public string note { get; set; }                        // additional_information text
        public string before { get; set; }                      // before
        public string after { get; set; }                       // after
        /// <summary>
        /// Has no column note but is mapped to the area column; a value that doesn't parse as a
        /// double is read back as null.
        /// </summary>
        public double? area { get; set; }

        /// <summary>
        /// Neither calc time stamp has an entry in the column map, so mapDBToAuditTrailModel never
        /// sets them; calcTimeStampUTC only appears as a filter name handled by
        /// processFiltersOnCalcFields.
        /// </summary>
        public DateTime? calcTimeStampLocal { get; set; }
        public DateTime? calcTimeStampUTC { get; set; }

    }

    //The Mapper
    public static class AuditTrailAcctgModelMap
    {
        // Mapping the DB columns to the Domain Object Model
        static Dictionary<string, string> auditTrailModelMapToLorraTiaDB =
            new Dictionary<string, string>
        {
            { "appOperator","user_id"},              // user_id  
            { "entryDate","date"},                   // date date
            { "activityCode","activity_code"},       // activity_code  int
            { "tableAffected","table_affected"},     // table_affected int
            { "note","additional_information"},      // additional_information text
            { "before","before"},                    // before
            { "after","after"},                      // after
            { "area","area"},                        // area                                                       
        };
        /// <summary>
        /// Returns the shared dictionary itself rather than a copy, so a change made through this
        /// property alters every mapping, select and insert in this class.
        /// </summary>
        public static Dictionary<string, string> AuditTrailModelMapToLorraTiaDB
        {
            get
            {
                return auditTrailModelMapToLorraTiaDB;
            }
        }

        public static TableProperties currentTable = TableMap.GetTableMap("AuditTrailAcctg");
        /// <summary>
        /// Resolves to table_affected, which mapSelect receives as the default sort column.
        /// </summary>
        static string defaultSortField = auditTrailModelMapToLorraTiaDB["tableAffected"];

        /// <summary>
        /// Each input row is keyed by database column name, found through the map; a row missing
        /// any mapped column makes the dictionary indexer throw KeyNotFoundException and ends the
        /// whole call.
        /// </summary>
        public static List<AuditTrailAcctgModel> mapDBToAuditTrailModel(List<Dictionary<string, string>> dbFields)
        {
            List<AuditTrailAcctgModel> listAuditTrailModels = new List<AuditTrailAcctgModel>();
            Dictionary<string, string> auditTrailModel = AuditTrailModelMapToLorraTiaDB;
            foreach (Dictionary<string, string> dicRow in dbFields)
            {
                DateTime dateTime;
                int number;
                double numberDec;
                // Text columns are copied as they are, while date, int and double columns become
                // null when TryParse fails, so an empty activity_code gives activityCode null
                // rather than 0.
                AuditTrailAcctgModel vm = new AuditTrailAcctgModel
                {
                    entryDate = DateTime.TryParse(dicRow[auditTrailModel["entryDate"]], out dateTime) ? dateTime : (DateTime?)null,
                    appOperator = dicRow[auditTrailModel["appOperator"]],
                    activityCode = int.TryParse(dicRow[auditTrailModel["activityCode"]], out number) ? number : (int?)null,
                    tableAffected = dicRow[auditTrailModel["tableAffected"]],
                    note = dicRow[auditTrailModel["note"]],
                    before = dicRow[auditTrailModel["before"]],
                    after = dicRow[auditTrailModel["after"]],
                    area = double.TryParse(dicRow[auditTrailModel["area"]], out numberDec) ? numberDec : (double?)null,
                };
                listAuditTrailModels.Add(vm);
            }
            return listAuditTrailModels;
        }

        /// <summary>
        /// Builds the paged select for this table, declaring tableAffected, activityCode and before
        /// as the filterable fields with their database types; a where made only of whitespace is
        /// treated as empty.
        /// </summary>
        public static SelectStmt mapAuditTrailModelToDB(UserViewModel uvm, string where = "", Paging paging = null)
        {
            if (string.IsNullOrWhiteSpace(where))
                where = "";
            SelectStmt stmt = new SelectStmt();

            SimpleFilter custFilters = new SimpleFilter();
            custFilters.fieldNameList = new List<SimpleFilter.FilterFields>();
            custFilters.fieldNameList.Add(new SimpleFilter.FilterFields { FieldName = "tableAffected", FieldType = System.Data.DbType.AnsiString });
            custFilters.fieldNameList.Add(new SimpleFilter.FilterFields { FieldName = "activityCode", FieldType = System.Data.DbType.Int32 });
            custFilters.fieldNameList.Add(new SimpleFilter.FilterFields { FieldName = "before", FieldType = System.Data.DbType.AnsiString });

            // Must run before mapSelect because it removes the calculated-field filters from
            // paging.complexFilters, so mapSelect only sees filters on real columns; it returns
            // null when paging or its filters are null, which skips the merge below.
            SelectStmt stmtNO2 = processFiltersOnCalcFields(uvm, paging);

            stmt = SelectGenerateWithPaging.mapSelect(auditTrailModelMapToLorraTiaDB, currentTable, defaultSortField, custFilters, where, paging);

            // The two where parts are ANDed when both exist; when only the calculated-field part
            // exists it becomes the whole where, and when only the main part exists it is left as
            // it is.
            if (paging != null && stmtNO2 != null)
            {
                //Do the merge of statment 1 and statment 2
                if (!string.IsNullOrEmpty(stmt.Where) && !string.IsNullOrEmpty(stmtNO2.Where))
                    stmt.Where = stmt.Where + " AND " + stmtNO2.Where;
                else if (string.IsNullOrEmpty(stmt.Where) && !string.IsNullOrEmpty(stmtNO2.Where))
                    stmt.Where += stmtNO2.Where;
                // Remove Extra AND due to removal of Calc Field filter.
                if (stmt.Where.Contains("AND ) AND"))
                {
                    // Collapses the dangling AND left inside a group whose calculated-field filter
                    // was removed, and the closing parenthesis dropped by the replace is appended
                    // at the end so the count of parentheses stays even.
                    stmt.Where = stmt.Where.Replace("AND ) AND", "AND");
                    stmt.Where = stmt.Where + ")";
                }
                //Add Newly created PARAMETERS to stmt
                foreach (SqlParams param in stmtNO2.paramList)
                {
                    // The fragment's placeholders such as :filter_calcTimeStampUTC only get values
                    // once these parameters are added to the main statement.
                    stmt.paramList.Add(param);
                }
            }
            return stmt;
        }

        /// <summary>
        /// Unpaged select: the given where and the clause generated from sqlParams are each wrapped
        /// in parentheses and joined with AND.
        /// </summary>
        public static SelectStmt mapAuditTrailModelToDB(List<SqlParams> sqlParams = null, string where = "")
        {
            if (!string.IsNullOrWhiteSpace(where))
            {
                where = " (" + @where + ") ";
            }

            if (sqlParams != null)
            {
                string newWhere = WhereGenerate.mapGenerateWhereClause(sqlParams, currentTable);
                // For example, where a=1 and a generated b=:b give " (a=1)  AND  (b=:b) "; with no
                // where, only the generated part is used.
                if (!string.IsNullOrWhiteSpace(newWhere) && !string.IsNullOrWhiteSpace(where)) where += " AND ";
                if (!string.IsNullOrWhiteSpace(newWhere)) where += " (" + newWhere + ") ";
            }

            return SelectGenerate.mapSelect(auditTrailModelMapToLorraTiaDB, currentTable, where, sqlParams);
        }

        /// <summary>
        /// Changes the given statement in place and returns that same instance, keeping its where
        /// and parameters, so the count covers every matching row rather than a single page.
        /// </summary>
        public static SelectStmt GetRecordCount(SelectStmt SQL)
        {
            SQL.Select = " Count(*) ";
            SQL.OrderBy = "";
            SQL.Limit = "";
            SQL.Offset = "";
            return SQL;
        }

        public static void MapAuditTrailDefaults(UserViewModel uvm, AuditTrailAcctgModel vm)
        {
            // A missing entry date becomes today's local date at midnight, while the operator is
            // always replaced by the current user's, even when one was already set.
            vm.entryDate = !vm.entryDate.HasValue ? DateTime.Now.Date : vm.entryDate;
            vm.appOperator = uvm.user.appOperator;
        }

        public static InsertStmt mapInsert(AuditTrailAcctgModel vm)
        {
            return InsertGenerate.mapInsert<AuditTrailAcctgModel>(vm, auditTrailModelMapToLorraTiaDB, currentTable);
        }

        /// <summary>
        /// Translates filters on calculated fields into a parenthesized where fragment with
        /// parameters held in the returned statement, and rewrites the filter values of time-stamp
        /// filters in place.
        /// </summary>
        public static SelectStmt processFiltersOnCalcFields(UserViewModel uvm, Paging paging)
        {
            if (paging == null || paging.complexFilters == null) return null;
            SelectStmt stmt2 = new SelectStmt();

            string resultFilter = "";
            string currentTableAlias = currentTable.DBTableAlias;
            // Handled filters are collected here and removed after the loop, because removing them
            // from the list while it is being enumerated would throw.
            List<complexFilter> tobeRemoveComplexFilter = new List<complexFilter>();

            foreach (complexFilter complexFilter in paging.complexFilters)
            {
                //Limited to Filter Need based on the client portal needs.
                if (complexFilter.fieldName == "calcFirstNameLastName" && pagingHelperUtils.ValidComplexFilterOperations(complexFilter.operation))
                {
                    // For LIKE the value is wrapped as %value%, and it is then upper-cased, as are
                    // both name columns, so the match ignores case; "smi" becomes "%SMI%".
                    string fieldValue = complexFilter.operation.ToUpper() == "LIKE" ? "%" + complexFilter.filterValue.ToString() + "%" : complexFilter.filterValue.ToString();
                    string paramName = ":filter_" + complexFilter.fieldName;

                    // The name columns are looked up in the same property-to-column map under
                    // firstname and lastname.
                    resultFilter += "UPPER(" + currentTableAlias + ".[" + auditTrailModelMapToLorraTiaDB["firstname"] + "]) + ' ' + " +
                                    "UPPER(" + currentTableAlias + ".[" + auditTrailModelMapToLorraTiaDB["lastname"] + "])  " + complexFilter.operation + " " + paramName;
                    stmt2.paramList.Add(new SqlParams { paramName = paramName, paramValue = fieldValue.ToUpper() });
                    tobeRemoveComplexFilter.Add(complexFilter);
                }
                if (complexFilter.fieldName == "calcLastNameFirstName" && pagingHelperUtils.ValidComplexFilterOperations(complexFilter.operation))
                {
                    string fieldValue = complexFilter.operation.ToUpper() == "LIKE" ? "%" + complexFilter.filterValue.ToString() + "%" : complexFilter.filterValue.ToString();
                    string paramName = ":filter_" + complexFilter.fieldName;

                    if (!string.IsNullOrEmpty(resultFilter))
                        resultFilter += " OR ";
                    // The value is tested against both "last, first" and "last,first" with a
                    // single parameter, and this block is joined by OR to an earlier name block.
                    resultFilter += "UPPER(" + currentTableAlias + ".[" + auditTrailModelMapToLorraTiaDB["lastname"] + "]) + ', ' + " +
                                    "UPPER(" + currentTableAlias + ".[" + auditTrailModelMapToLorraTiaDB["firstname"] + "]) " + complexFilter.operation + " " + paramName + " OR ";
                    resultFilter += "UPPER(" + currentTableAlias + ".[" + auditTrailModelMapToLorraTiaDB["lastname"] + "]) + ',' + " +
                                    "UPPER(" + currentTableAlias + ".[" + auditTrailModelMapToLorraTiaDB["firstname"] + "]) " + complexFilter.operation + " " + paramName + " ";
                    stmt2.paramList.Add(new SqlParams { paramName = paramName, paramValue = fieldValue.ToUpper() });
                    tobeRemoveComplexFilter.Add(complexFilter);
                }
                // Matched without regard to case, unlike the two name filters.
                if (complexFilter.fieldName.ToUpper() == "calcTimeStampUTC".ToUpper())
                {
                    if (pagingHelperUtils.ValidComplexFilterOperations(complexFilter.operation) == true)
                    {
                        string dataHandlerFlag = "";
                        int converterOffset = uvm.userCompany.TimeZoneOffset_DbToUTC;
                        // Adds AND only when text exists that doesn't already end in a connector,
                        // so the time condition never follows another condition without one.
                        if (!string.IsNullOrWhiteSpace(resultFilter) && !resultFilter.TrimEnd().EndsWith(" AND", StringComparison.OrdinalIgnoreCase) && !resultFilter.TrimEnd().EndsWith(" OR", StringComparison.OrdinalIgnoreCase)) resultFilter += " AND ";
                        string currentTableFieldAlias = "";
                        // A timeStamp column is preferred over entryDate; with the map above,
                        // which has entryDate but not timeStamp, the date column is filtered and
                        // the value stays a DateTime.
                        if (!auditTrailModelMapToLorraTiaDB.ContainsKey("timeStamp")
                            && !auditTrailModelMapToLorraTiaDB.ContainsKey("entryDate"))
                        {
                            throw new ArgumentException("Time Stamp not found in Entity. ");
                        }
                        if (auditTrailModelMapToLorraTiaDB.ContainsKey("timeStamp"))
                        {
                            currentTableFieldAlias = auditTrailModelMapToLorraTiaDB["timeStamp"];
                            dataHandlerFlag = "ALTimeStamp";
                        }
                        else if (auditTrailModelMapToLorraTiaDB.ContainsKey("entryDate"))
                        {
                            currentTableFieldAlias = auditTrailModelMapToLorraTiaDB["entryDate"];
                            dataHandlerFlag = "DateTime";
                        }
                        //convert filter value and filter value2 to timestamp
                        //timestamp:  OAXXXXXXXXXXX
                        //ALTimeStamp: Seconds passed since Jan 1 1970
                        string paramName = ":filter_" + complexFilter.fieldName;
                        string paramName2 = ":filter_" + complexFilter.fieldName + "2";
                        object filterValueObj = complexFilter.filterValue;
                        object filterValue2Obj = complexFilter.filterValue2;

                        DateTime filterValueDateTime;
                        // An unparseable first value adds a comparison of two different string
                        // literals, which is always false, so the query returns no rows instead of
                        // failing.
                        bool valid = DateTime.TryParse(filterValueObj.ToString(), out filterValueDateTime);
                        if (!valid)
                        {
                            resultFilter += " 'Error' = 'First Filter field could not be converted to a valid date' AND ";
                        }
                        // The offset moves the user's time to database time; for example an offset
                        // of -60 turns 08:00 into 09:00, and an invalid value stays at the
                        // DateTime default.
                        if (valid) filterValueDateTime = filterValueDateTime.AddMinutes(-converterOffset);
                        if (dataHandlerFlag == "ALTimeStamp")
                        {
                            complexFilter.filterValue = DateUtils.GetTimestampSec(filterValueDateTime);
                        }
                        else if (dataHandlerFlag == "DateTime")
                        {
                            complexFilter.filterValue = filterValueDateTime;
                        }

                        switch (complexFilter.operation.ToUpper())
                        {
                            // Both bounds are inclusive, using >= and <=, and the second value
                            // gets its own parameter, whose name ends in 2.
                            case "BETWEEN":
                                DateTime filterValue2DateTime;
                                bool valid2 = DateTime.TryParse(filterValue2Obj.ToString(), out filterValue2DateTime);
                                if (!valid2)
                                {
                                    resultFilter += " 'Error' = 'Second Filter field could not be converted to a valid date' AND ";
                                }

                                // The upper bound is moved by the offset like the first value. For
                                // example, offset 300 turns an upper bound of 15:00 into 10:00.
                                if (valid2) filterValue2DateTime = filterValue2DateTime.AddMinutes(-converterOffset);
                                if (dataHandlerFlag == "ALTimeStamp")
                                {
                                    complexFilter.filterValue2 = DateUtils.GetTimestampSec(filterValue2DateTime);
                                    stmt2.paramList.Add(new SqlParams { paramName = paramName, paramValue = complexFilter.filterValue });
                                    stmt2.paramList.Add(new SqlParams { paramName = paramName2, paramValue = complexFilter.filterValue2 });
                                }
                                else if (dataHandlerFlag == "DateTime")
                                {
                                    complexFilter.filterValue2 = filterValue2DateTime;
                                    stmt2.paramList.Add(new SqlParams { paramName = paramName, paramValue = complexFilter.filterValue });
                                    stmt2.paramList.Add(new SqlParams { paramName = paramName2, paramValue = complexFilter.filterValue2 });
                                }

                                resultFilter += currentTableAlias + ".[" + currentTableFieldAlias + "] >= " + paramName + " AND " +
                                                currentTableAlias + ".[" + currentTableFieldAlias + "] <= " + paramName2;
                                tobeRemoveComplexFilter.Add(complexFilter);
                                break;

                            // LIKE compares the upper-cased column with the text of the converted
                            // value wrapped in %, not with the raw input.
                            case "LIKE":
                                resultFilter += "UPPER(" + currentTableAlias + ".[" + currentTableFieldAlias + "]) " + complexFilter.operation + " " + paramName;
                                stmt2.paramList.Add(new SqlParams { paramName = paramName, paramValue = "%" + complexFilter.filterValue.ToString().ToUpper() + "%" });
                                tobeRemoveComplexFilter.Add(complexFilter);
                                break;

                            default:
                                // Any other valid operation, such as "=" or ">", is placed between
                                // the column and the converted value's parameter.
                                resultFilter += currentTableAlias + ".[" + currentTableFieldAlias + "] " + complexFilter.operation + " " + paramName;
                                stmt2.paramList.Add(new SqlParams { paramName = paramName, paramValue = complexFilter.filterValue });
                                tobeRemoveComplexFilter.Add(complexFilter);
                                break;
                        }
                        // A connector is appended after each time filter; a trailing one left by
                        // the last filter is stripped below.
                        if (!string.IsNullOrWhiteSpace(resultFilter) && resultFilter != "  AND ")
                            resultFilter += " " + complexFilter.connector + " ";
                    }
                }
            }

            foreach (complexFilter complexFilter in tobeRemoveComplexFilter)
            {
                //Remove Complex Filters on calc fields from the paging complexFilters
                paging.complexFilters.Remove(complexFilter);
            }
            // Drops a final AND or OR, so "x >= :a AND x <= :b AND " ends as "x >= :a AND x <= :b
            // ".
            resultFilter = System.Text.RegularExpressions.Regex.Replace(resultFilter, @"\s+(AND|OR)\s*$", " ", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            if (!string.IsNullOrEmpty(resultFilter))
                resultFilter = " (" + resultFilter + ") ";
            //Return created where clause with proper parameters associated to stmt2.
            stmt2.Where = resultFilter;

            return stmt2;
        }
    }
}
