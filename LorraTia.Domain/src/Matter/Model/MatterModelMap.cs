/*
 * Maps the Matter table between database rows and MatterModel objects and builds the select,
 * insert, update and delete statements for it. One static dictionary from model property names to
 * column names drives every direction: reading rows, naming columns for the statement generators,
 * and choosing the default sort field. Paged selects first pull calcTimeStampUTC filters out of
 * the paging request and rewrite them against the timestamp column, shifted by the company offset.
 * That clause is then ANDed onto the statement built from the remaining filters. The
 * MapMatterDefaults overloads fill audit and access fields on a model before it is inserted or
 * updated.
 */
using System.Collections.Generic;
using LorraTia.Common;
using LorraTia.Common.Models;
using LorraTia.DataAccessLayer.Common;
using LorraTia.DataAccessLayer.Commands;
using System.Net.Http;
using System;
using System.Linq;
using LorraTia.Domain.User.Model;
using LorraTia.DataAccessLayer.Models;

namespace LorraTia.Domain.Matter.Model
{
    public static class MatterModelMap
    {
        #region Map List Sets from DB
        /// <summary>
        /// Each row dictionary is indexed by database column name, so every property is read
        /// through the map; a row lacking any mapped column makes the Dictionary indexer throw
        /// KeyNotFoundException. Values that fail to parse become null, except billRec, which falls
        /// back to false. Boolean.TryParse accepts only "True" or "False" in any case, so a column
        /// holding "1" yields false for billRec and null for cpShare or privateAccess.
        /// </summary>
        public static List<MatterModel> mapDBToMatterModel(List<Dictionary<string, string>> dbFields)
        {
            List<MatterModel> matterModels = new List<MatterModel>();
            // The property hands back the shared static dictionary itself; reading it once here
            // just avoids repeating the lookup for every field.
            var MatterModelMapToLorraTiaDB = MatterModelMap.MatterModelMapToLorraTiaDB;
            foreach (var dbField in dbFields)
            {
                MatterModel matterModel = new MatterModel
                {
                    matter = dbField[MatterModelMapToLorraTiaDB["matter"]],
                    caseNum = dbField[MatterModelMapToLorraTiaDB["caseNum"]],
                    attorney = dbField[MatterModelMapToLorraTiaDB["attorney"]],
                    caseCode = dbField[MatterModelMapToLorraTiaDB["caseCode"]],
                    crtCaseNum = dbField[MatterModelMapToLorraTiaDB["crtCaseNum"]],
                    court = dbField[MatterModelMapToLorraTiaDB["court"]],
                    opened = DateTime.TryParse(dbField[MatterModelMapToLorraTiaDB["opened"]], out DateTime opened) ? opened : (DateTime?)null,
                        closed = DateTime.TryParse(dbField[MatterModelMapToLorraTiaDB["closed"]], out DateTime closed) ? closed : (DateTime?)null,
                        billRec = Boolean.TryParse(dbField[MatterModelMapToLorraTiaDB["billRec"]], out bool billRec)
                        ? billRec
                        : false,
                        timeStamp = dbField[MatterModelMapToLorraTiaDB["timeStamp"]],
                        cpShare = Boolean.TryParse(dbField[MatterModelMapToLorraTiaDB["cpShare"]], out bool cpShare)
                        ? (bool?)cpShare
                            : null,
                        uid = dbField[MatterModelMapToLorraTiaDB["uid"]],
                        pk = Int64.TryParse(dbField[MatterModelMapToLorraTiaDB["pk"]], out Int64 pk)
                        ? (Int64?)pk
                                : null,
                        entry = DateTime.TryParse(dbField[MatterModelMapToLorraTiaDB["entry"]], out DateTime entry)
                        ? (DateTime?)entry
                                : null,
                        privateAccess = Boolean.TryParse(dbField[MatterModelMapToLorraTiaDB["privateAccess"]], out bool privateAccess)
                        ? (bool?)privateAccess
                                : null,
                        access = dbField[MatterModelMapToLorraTiaDB["access"]],
                        ewAccess = dbField[MatterModelMapToLorraTiaDB["ewAccess"]],
                        appOperator = dbField[MatterModelMapToLorraTiaDB["appOperator"]],
                        userCharacter1 = dbField[MatterModelMapToLorraTiaDB["userCharacter1"]],
                        userCharacter2 = dbField[MatterModelMapToLorraTiaDB["userCharacter2"]],
                        userCharacter3 = dbField[MatterModelMapToLorraTiaDB["userCharacter3"]],
                        userDate1 = DateTime.TryParse(dbField[MatterModelMapToLorraTiaDB["userDate1"]], out DateTime userDate1)
                        ? (DateTime?)userDate1
                                : null
                };
                matterModels.Add(matterModel);
            }

            return matterModels;
        }
        #endregion

        #region Map Matter DB

        /// <summary>
        /// Keys are MatterModel property names and values are column names. The property exposes
        /// the live static dictionary, so anything added through it changes the mapping for every
        /// later statement; the custom-field methods below add to the result of DeepCopy instead.
        /// </summary>
        public static Dictionary<string, string> MatterModelMapToLorraTiaDB => matterModelMapToLorraTiaDB;
        private static Dictionary<string, string> matterModelMapToLorraTiaDB = new Dictionary<string, string> {
        { "matter", "matter" },
        { "caseNum", "casenum" },
        { "attorney", "attorney" },
        { "caseCode", "casecode" },
        { "crtCaseNum", "crtcasenum" },
        { "court", "court" },
        { "opened", "opened" },
        { "closed", "closed" },
        { "billRec", "bill_rec" },
        { "timeStamp", "time_stamp" },
        { "uid", "u_id" },
        { "pk", "pk" },
        { "cpShare", "cpshare" },
        { "entry", "entry" },
        { "privateAccess", "prvtaxs" },
        { "access", "axs" },
        { "ewAccess", "ewaxs" },
        { "appOperator", "operator" },
        { "userCharacter1", "uc1" },
        { "userCharacter2", "uc2" },
        { "userCharacter3", "uc3" },
        { "userDate1", "ud1" }
                };

        
        /// <summary>
        /// The table metadata supplies the alias that prefixes the timestamp column in the
        /// calculated-field filters.
        /// </summary>
        public static TableProperties currentTable = TableMap.GetTableMap("Matter");
        /// <summary>
        /// Static initializers run in textual order, so this line can read the dictionary only
        /// because it is declared above; placed below, the dictionary would still be null here and
        /// type initialization would fail.
        /// </summary>
        private static string defaultSortField = matterModelMapToLorraTiaDB["matter"].ToString();


        /// <summary>
        /// A null or blank where becomes empty before it reaches mapSelect.
        /// </summary>
        public static SelectStmt mapMatterModelToDB(UserViewModel uvm, string where = "", Paging paging = null)
        {
            where = string.IsNullOrWhiteSpace(where) ? "" : where;

            SelectStmt selectStmt = new SelectStmt();
            // This must run before mapSelect because it removes the calcTimeStampUTC filters it
            // handles from paging.complexFilters, so only the remaining filters reach the generic
            // generator.
            SelectStmt selectStmtOnCalcFields = processFiltersOnCalcFields(uvm, paging);

            // The four text fields listed here are the simple-filter fields, each marked
            // DbType.AnsiString.
            SimpleFilter simpleFilters = new SimpleFilter {
                fieldNameList = new List<SimpleFilter.FilterFields>()
                };
            simpleFilters.fieldNameList.Add(new SimpleFilter.FilterFields() { FieldName = "matter", FieldType = System.Data.DbType.AnsiString });
            simpleFilters.fieldNameList.Add(new SimpleFilter.FilterFields() { FieldName = "caseNum", FieldType = System.Data.DbType.AnsiString });
            simpleFilters.fieldNameList.Add(new SimpleFilter.FilterFields() { FieldName = "caseCode", FieldType = System.Data.DbType.AnsiString });
            simpleFilters.fieldNameList.Add(new SimpleFilter.FilterFields() { FieldName = "attorney", FieldType = System.Data.DbType.AnsiString });

            selectStmt = SelectGenerateWithPaging.mapSelect(MatterModelMap.MatterModelMapToLorraTiaDB, MatterModelMap.currentTable, MatterModelMap.defaultSortField, simpleFilters, where, paging);
            // processFiltersOnCalcFields returns null only when paging or its complexFilters is
            // null. It returns an empty Where when no calcTimeStampUTC filter matched, and then
            // nothing is merged and the parameter loop adds nothing.
            if (paging != null & selectStmtOnCalcFields != null)
            {
                // When both clauses exist they are joined with AND. When only the calculated
                // clause exists it becomes the whole Where, and when only the base clause exists
                // it is left unchanged.
                if (!string.IsNullOrEmpty(selectStmt.Where) && !string.IsNullOrEmpty(selectStmtOnCalcFields.Where))
                    selectStmt.Where = selectStmt.Where + " AND " + selectStmtOnCalcFields.Where;
                else if (string.IsNullOrEmpty(selectStmt.Where) && !string.IsNullOrEmpty(selectStmtOnCalcFields.Where))
                    selectStmt.Where += selectStmtOnCalcFields.Where;
                // The calculated clause's parameters must travel with it, or its :filter_
                // placeholders would have no values.
                foreach (var item in selectStmtOnCalcFields.paramList)
                {
                    selectStmt.paramList.Add(item);
                }
            }
            return selectStmt;
        }

        /// <summary>
        /// Builds an unpaged select. The caller's where is wrapped in parentheses so an OR inside
        /// it cannot bind across the AND added next. For example, where "a=1" with a generated
        /// "b=:p" gives " (a=1)  AND  (b=:p) ".
        /// </summary>
        public static SelectStmt mapMatterModelToDB(List<SqlParams> sqlParams = null, string where = "" )
        {
            if (!string.IsNullOrWhiteSpace(where))
            {
                where = " (" + where + ") ";
            }
            if (sqlParams != null)
            {
                string sqlWhere = WhereGenerate.mapGenerateWhereClause(sqlParams, currentTable);
                // AND is inserted only when both parts are non-blank; with a blank caller where,
                // the generated clause stands alone.
                if (!string.IsNullOrWhiteSpace(sqlWhere) && !string.IsNullOrWhiteSpace(where))
                    where += " AND ";
                if (!string.IsNullOrWhiteSpace(sqlWhere))
                    where += " " + "(" + sqlWhere + ")" + " ";
            }
            SelectStmt selectStmt;

            selectStmt = SelectGenerate.mapSelect(matterModelMapToLorraTiaDB, currentTable, where, sqlParams);

            return selectStmt;
        }


        /// <summary>
        /// Prepares a new matter for insert. Caller values are kept for uid, opened, entry,
        /// privateAccess, billRec and ewAccess, while timeStamp, cpShare and appOperator are always
        /// overwritten from the current user and company.
        /// </summary>
        public static void MapMatterDefaults(UserViewModel uvm, MatterModel vm)
        {
            vm.uid = string.IsNullOrWhiteSpace(vm.uid) ? "" : vm.uid;
            vm.timeStamp = DateUtils.GetCurrentTimestamp_DBTime(uvm.userCompany.TimeZoneOffset_DbToUTC, 3);
            // DateTime.Now.Date is the server's local date with the time zeroed, unlike timeStamp,
            // which goes through the company offset.
            vm.opened = !vm.opened.HasValue ? DateTime.Now.Date : vm.opened;
            vm.entry = !vm.entry.HasValue ? DateTime.Now.Date : vm.entry;
            // cpShare is true only when calcUserType is exactly "UserClient"; any other value,
            // including a different case, gives false.
            vm.cpShare = uvm.user.calcUserType == "UserClient" ? true : false;
            vm.privateAccess = !vm.privateAccess.HasValue ? false : vm.privateAccess;
            vm.billRec = !vm.billRec.HasValue ? false : vm.billRec;
            vm.ewAccess = vm.ewAccess == null ? "<>" : vm.ewAccess;
            vm.appOperator = uvm.user.appOperator;
        }
        /// <summary>
        /// Prepares an update. timeStamp is refreshed for full updates and patches alike, but a
        /// patch changes nothing else, so its unset fields stay null. A full update fills each
        /// missing value from the stored record, then from the insert fallbacks; for example,
        /// privateAccess that is null in both vm and old becomes false. old is dereferenced
        /// whenever the matching field in vm is null.
        /// </summary>
        public static void MapMatterDefaults(UserViewModel uvm, MatterModel vm, MatterModel old, bool isPatch)
        {

            vm.timeStamp = DateUtils.GetCurrentTimestamp_DBTime(uvm.userCompany.TimeZoneOffset_DbToUTC, 3);

            if (!isPatch)
            {
                vm.privateAccess = vm.privateAccess ?? old.privateAccess ?? false;
                vm.cpShare = uvm.user.calcUserType == "UserClient" ? true : false;
                vm.entry = vm.entry ?? old.entry;
                vm.ewAccess = vm.ewAccess ?? old.ewAccess ?? "<>";
                vm.opened = vm.opened ?? old.opened;
                vm.billRec = vm.billRec ?? old.billRec ?? false;
                vm.appOperator = uvm.user.appOperator;
            }
        }

        /// <summary>
        /// The typed update and insert match rows on uid, whereas delete and every sister-table
        /// variant key on pk.
        /// </summary>
        public static UpdateStmt mapUpdate(MatterModel vm, MatterModel origVm)
        {
            return UpdateGenerate.mapUpdate(vm, origVm, matterModelMapToLorraTiaDB, currentTable, vm.uid, "uid");
        }

        public static InsertStmt mapInsert(MatterModel vm)
        {
            return InsertGenerate.mapInsert(vm, matterModelMapToLorraTiaDB, currentTable, vm.uid, "uid");
        }

        public static DeleteStmt mapDelete(object pk)
        {
            return DeleteGenerate.mapDelete(matterModelMapToLorraTiaDB, currentTable, pk, "pk");
        }

        public static List<DeleteStmt_wSisterTables> mapDeleteSister(object pk, ConnectionInfo connectionInfo)
        {
            return DeleteGenerate.mapDelete_SisterTables(matterModelMapToLorraTiaDB, currentTable, connectionInfo, pk, "pk");
        }

        /// <summary>
        /// Patch update for a dynamic model. Each custom field is mapped to a column of its own
        /// name, so a field "x" is written to column "x". Dictionary.Add throws ArgumentException
        /// if a custom name equals an existing key such as "matter", and the same holds in the
        /// other custom-field methods. vm.uid is bound at run time, so vm must expose uid.
        /// </summary>
        public static UpdateStmt mapUpdate(dynamic vm, ConnectionInfo connectionInfo, Dictionary<string, object> customFields = null)
        {
            Dictionary<string, string> customMap = ObjectUtils.DeepCopy(matterModelMapToLorraTiaDB);
            if (customFields != null && customFields.Count() > 0)
            {
                foreach (KeyValuePair<string, object> cField in customFields)
                {
                    customMap.Add(cField.Key, cField.Key);
                }
            }

            return UpdateGenerate.mapPatchUpdate(vm, customMap, currentTable, connectionInfo, vm.uid, "uid");
        }
        /// <summary>
        /// Unlike mapUpdate, the key value comes from the pkValue argument rather than from vm, and
        /// the key column is pk.
        /// </summary>
        public static List<UpdateStmt_wSisterTables> mapUpdateSister(dynamic vm, ConnectionInfo connectionInfo, dynamic pkValue, Dictionary<string, object> customFields = null)
        {
            Dictionary<string, string> customMap = ObjectUtils.DeepCopy(matterModelMapToLorraTiaDB);
            if (customFields != null && customFields.Count() > 0)
            {
                foreach (KeyValuePair<string, object> cField in customFields)
                {
                    customMap.Add(cField.Key, cField.Key);
                }
            }

            return UpdateGenerate.mapPatchUpdate_SisterTables(vm, customMap, currentTable, connectionInfo, pkValue, "pk");
        }

        public static InsertStmt mapInsert(dynamic vm, ConnectionInfo connectionInfo, Dictionary<string, object> customFields = null)
        {
            Dictionary<string, string> customMap = ObjectUtils.DeepCopy(matterModelMapToLorraTiaDB);
            if (customFields != null && customFields.Count() > 0)
            {
                foreach (KeyValuePair<string, object> cField in customFields)
                {
                    customMap.Add(cField.Key, cField.Key);
                }
            }

            return InsertGenerate.mapPatchInsert(vm, customMap, currentTable, connectionInfo, vm.uid, "uid");
        }

        /// <summary>
        /// The key value here is vm.pk, while mapInsert on the same kind of model uses vm.uid.
        /// </summary>
        public static List<InsertStmt_wSisterTables> mapInsertSister(dynamic vm, ConnectionInfo connectionInfo, Dictionary<string, object> customFields = null)
        {
            Dictionary<string, string> customMap = ObjectUtils.DeepCopy(matterModelMapToLorraTiaDB);
            if (customFields != null && customFields.Count() > 0)
            {
                foreach (KeyValuePair<string, object> cFields in customFields)
                {
                    customMap.Add(cFields.Key, cFields.Key);
                }
            }

            return InsertGenerate.mapPatchInsert_SisterTables(vm, customMap, currentTable, connectionInfo, vm.pk, "pk");
        }
        /// <summary>
        /// Handles only filters whose fieldName equals calcTimeStampUTC ignoring case and whose
        /// operation passes ValidComplexFilterOperations; every other filter stays in
        /// paging.complexFilters. Each handled filter becomes a parameterised condition on the
        /// timeStamp column, and only the Where and paramList of the returned SelectStmt are
        /// filled.
        /// </summary>
        public static SelectStmt processFiltersOnCalcFields(UserViewModel uvm, Paging paging)
        {
            // A null return tells the caller there is nothing to merge.
            if (paging == null || paging.complexFilters == null) return null;

            SelectStmt whereStmt = new SelectStmt();
            string where = "";
            string tableAlias = currentTable.DBTableAlias;

            List<complexFilter> toRemove = new List<complexFilter>();

            foreach (var complexFilter in paging.complexFilters)
            {

                if (complexFilter.fieldName.ToUpper() == "calcTimeStampUTC".ToUpper())
                {
                    //validate operation
                    if (pagingHelperUtils.ValidComplexFilterOperations(complexFilter.operation))
                    {
                        // The offset is applied with AddMinutes below, so it is used as a count of
                        // minutes.
                        int userOffsetHrMin = uvm.userCompany.TimeZoneOffset_DbToUTC;

                        // need field to filter db table. 
                        if (!matterModelMapToLorraTiaDB.ContainsKey("timeStamp"))
                        {
                            throw new System.ArgumentException("Time Stamp not found in Entity. ");
                        }
                        var field = matterModelMapToLorraTiaDB["timeStamp"];

                        // The parameter names come from the field name and position, so a
                        // second calcTimeStampUTC filter in the same request gets names of its own.
                        var paramName = ":filter_" + complexFilter.fieldName + "_" + toRemove.Count;
                        // For the first handled filter the names are ":filter_calcTimeStampUTC_0"
                        // and ":filter_calcTimeStampUTC_0_2", with fieldName spelled as the caller
                        // sent it.
                        var paramName2 = paramName + "_2";
                        var value = complexFilter.filterValue;
                        var value2 = complexFilter.filterValue2;

                        //adjust first field
                        DateTime converttoDt;
                        // A failed TryParse leaves converttoDt at DateTime.MinValue. The appended
                        // 'Error' clause compares two different string literals, which is false,
                        // so the query returns no rows instead of throwing. A null filterValue
                        // would throw at ToString.
                        bool isConvertable_field1 = DateTime.TryParse(value.ToString(), out converttoDt);
                        if (!isConvertable_field1)
                        {
                            where += " 'Error' = 'First Filter field could not be converted to a valid date' AND ";
                        }

                        // Subtracting the offset shifts the entered time; with an offset of 120,
                        // an entered 10:00 becomes 08:00 before GetTimestampSec formats it. The
                        // result is written back into the filter object itself.
                        converttoDt = isConvertable_field1 ? converttoDt.AddMinutes(-(userOffsetHrMin)) : converttoDt;
                        complexFilter.filterValue = DateUtils.GetTimestampSec(converttoDt);

                        switch (complexFilter.operation.ToUpper())
                        {
                            // BETWEEN becomes an inclusive pair of >= and <= conditions on two
                            // parameters, and filterValue2 goes through the same parse and shift.
                            case "BETWEEN":
                                //adjust second field
                                bool isConvertable_field2 = DateTime.TryParse(value2.ToString(), out converttoDt);
                                if (!isConvertable_field2)
                                {
                                    where += " 'Error' = 'Second Filter field could not be converted to a valid date' AND ";
                                }

                                converttoDt = isConvertable_field2 ? converttoDt.AddMinutes(-(userOffsetHrMin)) : converttoDt;
                                complexFilter.filterValue2 = DateUtils.GetTimestampSec(converttoDt);

                                where += tableAlias + ".[" + field + "] >= " + paramName + " AND " + tableAlias + ".[" + field + "] <= " + paramName2 + "";
                                whereStmt.paramList.Add(new SqlParams()
                                {
                                    paramName = paramName,
                                    paramValue = complexFilter.filterValue
                                });
                                whereStmt.paramList.Add(new SqlParams()
                                {
                                    paramName = paramName2,
                                    paramValue = complexFilter.filterValue2
                                });
                                toRemove.Add(complexFilter);
                                break;
                            // LIKE wraps the upper-cased value in % so it matches anywhere in the
                            // upper-cased column; for example "12" becomes "%12%".
                            case "LIKE":
                                where += "UPPER(" + tableAlias + ".[" + field + "]) " + complexFilter.operation + " " + paramName + "";
                                whereStmt.paramList.Add(new SqlParams()
                                {
                                    paramName = paramName,
                                    paramValue = "%" + complexFilter.filterValue.ToString().ToUpper() + "%"
                                });
                                toRemove.Add(complexFilter);
                                break;
                            // Any other validated operation is placed into the SQL text as given,
                            // with the converted timestamp upper-cased as its parameter.
                            default:
                                where += "UPPER(" + tableAlias + ".[" + field + "]) " + complexFilter.operation + " " + paramName + "";
                                whereStmt.paramList.Add(new SqlParams()
                                {
                                    paramName = paramName,
                                    paramValue = complexFilter.filterValue.ToString().ToUpper()
                                });
                                toRemove.Add(complexFilter);
                                break;
                        }
                        // The connector is appended after each clause and only AND or OR are
                        // allowed, so any other text becomes a blank joiner. The connector on the
                        // last handled filter is removed after the loop.
                        if (!string.IsNullOrWhiteSpace(where) && where != "  AND ")
                        {
                            string connector = (complexFilter.connector ?? "").Trim().ToUpper();
                            where += " " + (connector == "AND" || connector == "OR" ? connector : "") + " ";
                        }
                    }
                }
            }
            // Removal waits until here because the collection was being enumerated in the loop
            // above.
            foreach (var item in toRemove)
            {
                paging.complexFilters.Remove(item);
            }
            // outer parenthesis 
            where = where.TrimEnd();
            // Drops the connector left on the last clause. With connectors and then or, "A AND B
            // OR " trims to "A AND B OR", ends as "A AND B" and is wrapped as " (A AND B) ",
            // keeping the inner OR from binding across the caller's AND.
            if (where.EndsWith(" AND")) where = where.Substring(0, where.Length - 4);
            else if (where.EndsWith(" OR")) where = where.Substring(0, where.Length - 3);
            if (!string.IsNullOrEmpty(where))
                where = " (" + where + ") ";

            // When nothing was handled, Where is empty and paramList has no entries, which the
            // caller treats as no extra condition.
            whereStmt.Where = where;
            return whereStmt;
        }
        #endregion
    }
}
