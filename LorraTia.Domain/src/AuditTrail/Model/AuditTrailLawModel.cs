/*
 * Maps audit-trail rows between the AuditTrailLawModel contract and database columns, using one
 * name-to-column dictionary for reading rows, building select, update, insert and delete
 * statements, and turning calculated-field filters into SQL. The paged select first runs
 * processFiltersOnCalcFields, which writes its own WHERE text and parameters for the timestamp
 * filter and removes the filters it handled from paging. Only then is the generic paged generator
 * called, so it sees just the remaining filters; afterwards the two WHERE parts and their
 * parameter lists are merged. MapAuditTrailDefaults fills in operator and contact data from the
 * caller's UserViewModel before a write.
 */
using LorraTia.Common;
using LorraTia.Common.Models;
using LorraTia.DataAccessLayer.Commands;
using LorraTia.DataAccessLayer.Common;
using LorraTia.Domain.Common;
using LorraTia.Domain.Contact.Model;
using LorraTia.Domain.LawCode.Model;
using LorraTia.Domain.Matter.Model;
using LorraTia.Domain.User.Model;
using LorraTia.Domain.UserClient.Model;
using LorraTia.Domain.UserClient.Service;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;



namespace LorraTia.Domain.AuditTrail.Model
{
    /// <summary>
    /// Flat audit-row contract. calcTimeStampLocal and calcTimeStampUTC have no entry in the column
    /// map, so mapDBToAuditTrailModel leaves them null, and calcTimeStampUTC is used only as a
    /// filter name.
    /// </summary>
    public class AuditTrailLawModel
    {
        public string uid { get; set; }
        public string tableName { get; set; }
        //I, U, D
        public string action { get; set; }
        public string contactUid { get; set; }
        public string matterUid { get; set; }
        public string data { get; set; }
        public long? fk { get; set; }
        public long? pk { get; set; }
        public string modifiedByApp { get; set; }
        public string modifiedBy { get; set; }
        public string modifiedByMachine { get; set; }
        public string modifiedByIPAddress { get; set; }
        public DateTime? modifiedDate { get; set; }
        public DateTime? calcTimeStampLocal { get; set; }
        public DateTime? calcTimeStampUTC { get; set; }

    }

    /// <summary>
    /// Static mapping helpers. Every method here shares the single column dictionary and the
    /// currentTable properties.
    /// </summary>
    public static class AuditTrailLawModelMap
    {
        //maps our programming contract name to the name of the DB Fields 
        private static Dictionary<string, string> auditTrailModelMapToLorraTiaDB = new Dictionary<string, string>
        {
            {nameof(AuditTrailLawModel.tableName),                  "tablename"},
            {nameof(AuditTrailLawModel.action),                     "action"},
            {nameof(AuditTrailLawModel.modifiedByApp),              "modifiedbyapplication"},
            {nameof(AuditTrailLawModel.modifiedBy),                 "modifiedby"},
            {nameof(AuditTrailLawModel.modifiedByMachine),          "modifiedbyusermachine"},
            {nameof(AuditTrailLawModel.modifiedByIPAddress),        "modifiedbyipaddress"},
            {nameof(AuditTrailLawModel.modifiedDate),               "modifieddate"},
            {nameof(AuditTrailLawModel.uid),                        "u_id"},
            {nameof(AuditTrailLawModel.contactUid),                 "u_id1"},
            {nameof(AuditTrailLawModel.matterUid),                  "u_id3"},
            {nameof(AuditTrailLawModel.data),                       "data"},
            {nameof(AuditTrailLawModel.fk),                         "fk"},
            {nameof(AuditTrailLawModel.pk),                         "pk"}
        };

        /// <summary>
        /// Exposes the same dictionary instance, not a copy, so entries added through it change
        /// every mapping in this class.
        /// </summary>
        public static Dictionary<string, string> AuditTrailModelMapToLorraTiaDB => auditTrailModelMapToLorraTiaDB;


        /// <summary>
        /// Each input row is a dictionary keyed by database column name, and each property is read
        /// by looking its name up in the map and then the column in the row. A column missing from
        /// a row throws KeyNotFoundException. fk and pk become null when the text is not a whole
        /// number, for example "" or "12a", and modifiedDate becomes null when DateTime.TryParse
        /// under the current culture rejects it. One model is returned per row, in input order, and
        /// an empty input gives an empty list.
        /// </summary>
        public static List<AuditTrailLawModel> mapDBToAuditTrailModel(List<Dictionary<string, string>> dbFields)
        {
            var returnData = new List<AuditTrailLawModel>();
            var dbFieldMap = AuditTrailModelMapToLorraTiaDB;
            foreach (var dbField in dbFields)
            {
                long convertedLong;
                DateTime convertedDateTime;
                var row = new AuditTrailLawModel
                {
                    uid = dbField[dbFieldMap[nameof(AuditTrailLawModel.uid)]],
                    contactUid = dbField[dbFieldMap[nameof(AuditTrailLawModel.contactUid)]],
                    matterUid = dbField[dbFieldMap[nameof(AuditTrailLawModel.matterUid)]],
                    tableName = dbField[dbFieldMap[nameof(AuditTrailLawModel.tableName)]],
                    fk = (long.TryParse(dbField[dbFieldMap[nameof(AuditTrailLawModel.fk)]], out convertedLong)) ? convertedLong : (long?)null,
                    pk = (long.TryParse(dbField[dbFieldMap[nameof(AuditTrailLawModel.pk)]], out convertedLong)) ? convertedLong : (long?)null,
                    action = dbField[dbFieldMap[nameof(AuditTrailLawModel.action)]],
                    data = dbField[dbFieldMap[nameof(AuditTrailLawModel.data)]],
                    modifiedByApp = dbField[dbFieldMap[nameof(AuditTrailLawModel.modifiedByApp)]],
                    modifiedBy = dbField[dbFieldMap[nameof(AuditTrailLawModel.modifiedBy)]],
                    modifiedByMachine = dbField[dbFieldMap[nameof(AuditTrailLawModel.modifiedByMachine)]],
                    modifiedByIPAddress = dbField[dbFieldMap[nameof(AuditTrailLawModel.modifiedByIPAddress)]],
                    modifiedDate = (DateTime.TryParse(dbField[dbFieldMap[nameof(AuditTrailLawModel.modifiedDate)]], out convertedDateTime)) ? convertedDateTime : (DateTime?)null
                };
                returnData.Add(row);
            }
            return returnData;
        }       

        /// <summary>
        /// Static initializers run in textual order, so defaultSortField can read the map declared
        /// above it. With the map as declared it resolves to the "pk" column.
        /// </summary>
        private static TableProperties currentTable = TableMap.GetTableMap("AuditTrailLaw");
        private static string defaultSortField = auditTrailModelMapToLorraTiaDB[nameof(AuditTrailLawModel.pk)];

        /// <summary>
        /// Order matters here: processFiltersOnCalcFields runs before mapSelect and removes the
        /// filters it handled from paging.complexFilters, so the generic generator does not build
        /// them a second time. A null or whitespace where is normalized to "".
        /// </summary>
        public static SelectStmt mapAuditTrailModelToDB(UserViewModel uvm, string where = "" , Paging paging = null)
        {
            if (string.IsNullOrWhiteSpace(where)) where = "";

            SelectStmt SQL = new SelectStmt();
            SelectStmt customFilters = processFiltersOnCalcFields(uvm, paging);

            SimpleFilter simpleFilter = new SimpleFilter();

            simpleFilter.fieldNameList = new List<SimpleFilter.FilterFields>();
            // Lists tableName, action and modifiedDate by contract name as the simple-filter
            // fields, each typed AnsiString, including the date.
            simpleFilter.fieldNameList.Add(new SimpleFilter.FilterFields() { FieldName = nameof(AuditTrailLawModel.tableName), FieldType= DbType.AnsiString });
            simpleFilter.fieldNameList.Add(new SimpleFilter.FilterFields() { FieldName = nameof(AuditTrailLawModel.action), FieldType = DbType.AnsiString });
            simpleFilter.fieldNameList.Add(new SimpleFilter.FilterFields() { FieldName = nameof(AuditTrailLawModel.modifiedDate), FieldType = DbType.AnsiString });


            SQL = SelectGenerateWithPaging.mapSelect(auditTrailModelMapToLorraTiaDB, currentTable, defaultSortField, simpleFilter, where, paging);

            // customFilters is null whenever paging or its complexFilters list is null, so nothing
            // is merged in those cases.
            if (paging != null && customFilters != null)
            {

                // Joins the generated and custom parts. For example, "a = :p" and " (b >= :q) "
                // become "a = :p AND  (b >= :q) ", and an empty generated WHERE simply takes the
                // custom text.
                if (!string.IsNullOrEmpty(SQL.Where) && !string.IsNullOrEmpty(customFilters.Where)) SQL.Where = SQL.Where + " AND " + customFilters.Where;
                else if (string.IsNullOrEmpty(SQL.Where) && !string.IsNullOrEmpty(customFilters.Where)) SQL.Where = SQL.Where + customFilters.Where;

                //strip out invalid where that can exist
                if (SQL.Where.Contains("AND ) AND"))
                {
                    // This turns "x AND ) AND y" into "x AND y" and then appends ")" so the
                    // parenthesis dropped from the middle is still closed at the end.
                    SQL.Where = SQL.Where.Replace("AND ) AND", "AND");
                    SQL.Where = SQL.Where + ")";
                }

                // The custom parameters are appended so that every :filter_ name placed in the
                // merged WHERE has a matching value.
                foreach (var sqlparam in customFilters.paramList)
                {
                    SQL.paramList.Add(sqlparam);
                }
            }


            return SQL;
        }


        /// <summary>
        /// Non-paged select. A caller's where is wrapped in parentheses, and a clause generated
        /// from sqlParams is AND-ed after it. For example, "x = 1" with a generated "y = :y" gives
        /// " (x = 1)  AND  (y = :y) ". The same sqlParams are then handed to mapSelect as well.
        /// </summary>
        public static SelectStmt mapAuditTrailModelToDB(List<SqlParams> sqlParams=null, string where = "")
        {
            if (!string.IsNullOrWhiteSpace(where))
            {
                where = " (" + where + ") ";
            }


            if (sqlParams != null)
            {
                var whereFilter = WhereGenerate.mapGenerateWhereClause(sqlParams, currentTable);
                if (!string.IsNullOrWhiteSpace(whereFilter) && !string.IsNullOrWhiteSpace(where)) where += " AND ";
                if (!string.IsNullOrWhiteSpace(whereFilter)) where += " (" + whereFilter + ") ";
            }

            return SelectGenerate.mapSelect(auditTrailModelMapToLorraTiaDB, currentTable, where, sqlParams);
        }


        //Begin API to DB Update/Select/Insert/Delete Hydration
        public static SelectStmt GetRecordCount(SelectStmt SQL)
        {
            // Mutates and returns the statement passed in rather than a copy, so the caller's
            // SelectStmt becomes a count query with ordering and paging cleared while keeping its
            // WHERE and parameters.
            SQL.Select = " Count(*) ";
            SQL.OrderBy = "";
            SQL.Limit = "";
            SQL.Offset = "";

            return SQL;
        }

        //set all default values.  This would typically be where default values are also inserted.
        public static void MapAuditTrailDefaults(UserViewModel uvm, AuditTrailLawModel vm)
        {
            // A null or whitespace uid becomes "", which is then the value passed as the key to
            // mapUpdate and mapInsert.
            vm.uid = string.IsNullOrWhiteSpace(vm.uid) ? "" : vm.uid;
            // modifiedBy is always overwritten with the caller's appOperator, so a value sent by
            // the client is discarded.
            vm.modifiedBy = uvm.user.appOperator;

            //security check.  Validate that the Contact being updated is assigned to the User Client accessing the system.
            if (uvm.user.calcUserType == "UserClient")
            {
                IManageUserClients userClientService = new ManageUserClients();
                UserClientModel assignedContactOfUserClient = userClientService.GetUserClientByLogin(uvm);

                if (assignedContactOfUserClient==null)
                {
                    throw new ArgumentException("User not found.  Account used to create token does not exist as a User Client. " + uvm.user.webUserID );
                }
                vm.contactUid = assignedContactOfUserClient.contactUid;
            }
        }


        /// <summary>
        /// Both the new and the original model are handed on with uid as the key value and key name
        /// for the generated update.
        /// </summary>
        public static UpdateStmt mapUpdate(AuditTrailLawModel vm, AuditTrailLawModel origVm)
        {
            return UpdateGenerate.mapUpdate<AuditTrailLawModel>(vm, origVm, auditTrailModelMapToLorraTiaDB, currentTable, vm.uid, nameof(vm.uid));
        }

        public static InsertStmt mapInsert(AuditTrailLawModel vm)
        {
            return InsertGenerate.mapInsert<AuditTrailLawModel>(vm, auditTrailModelMapToLorraTiaDB, currentTable, vm.uid, nameof(vm.uid));
        }

        /// <summary>
        /// Deletes by uid only, passing the contract name of the key so the generator can resolve
        /// its column through the map.
        /// </summary>
        public static DeleteStmt mapDelete(string uid)
        {
            return DeleteGenerate.mapDelete(auditTrailModelMapToLorraTiaDB, currentTable, uid, nameof(AuditTrailLawModel.uid));
        }

        //End API to DB Update/Select/Insert/Delete

        //This is kind of a hack for now, as the implementation of the BaseRepository cannot utilize a where
        //clause for any of it's derived data other than an '=' and matching Id
        public static SelectStmt processFiltersOnCalcFields(UserViewModel uvm, Paging paging)
        {
            //check for Custom Filters that need to be handled manually
            //if we have any custom/calc Filters we should inspect them
            //if we find them then we should identify candidates to build our union query of the result set of the filters and those from our
            //main query

            if (paging == null || paging.complexFilters == null) return null;

            // This SelectStmt only carries a WHERE fragment and its parameters back to
            // mapAuditTrailModelToDB; its other parts stay unset.
            var sqlParams = new SelectStmt();

            var Where = "";
            var dbTable = currentTable.DBTableAlias;
            // Handled filters are collected and removed after the loop, because removing from
            // paging.complexFilters while enumerating it would throw InvalidOperationException.
            var f = new List<complexFilter>(); //tracks the filters we are considering to remove them when known
            foreach (var cf in paging.complexFilters) //complexFilter
            {
                if (cf.fieldName == "calcFirstNameLastName" && pagingHelperUtils.ValidComplexFilterOperations(cf.operation))
                {
                    var filterValue = (cf.operation.ToUpper() == "LIKE") ? "%" + cf.filterValue.ToString() + "%" : cf.filterValue.ToString();
                    string filterParamName = $":filter_{cf.fieldName}";
                    Where += $"UPPER({dbTable}.[{auditTrailModelMapToLorraTiaDB["firstname"]}]) + ' ' + UPPER({dbTable}.[{auditTrailModelMapToLorraTiaDB["lastname"]}])  {cf.operation} {filterParamName}";
                    sqlParams.paramList.Add(new SqlParams { paramName = filterParamName, paramValue = filterValue.ToUpper() });
                    f.Add(cf);
                }
                if (cf.fieldName == "calcLastNameFirstName" && pagingHelperUtils.ValidComplexFilterOperations(cf.operation))
                {
                    var filterValue = (cf.operation.ToUpper() == "LIKE") ? "%" + cf.filterValue.ToString() + "%" : cf.filterValue.ToString();
                    string filterParamName = $":filter_{cf.fieldName}";

                    if (!string.IsNullOrEmpty(Where)) Where += " OR ";
                    Where += $"UPPER({dbTable}.[{auditTrailModelMapToLorraTiaDB["lastname"]}]) + ', ' + UPPER({dbTable}.[{auditTrailModelMapToLorraTiaDB["firstname"]}]) {cf.operation} {filterParamName} OR ";
                    Where += $"UPPER({dbTable}.[{auditTrailModelMapToLorraTiaDB["lastname"]}]) + ',' + UPPER({dbTable}.[{auditTrailModelMapToLorraTiaDB["firstname"]}]) {cf.operation} {filterParamName} ";
                    sqlParams.paramList.Add(new SqlParams { paramName = filterParamName, paramValue = filterValue.ToUpper() });
                    f.Add(cf);
                }
                // The calcTimeStampUTC filter is matched case-insensitively, so "CALCTIMESTAMPUTC"
                // is also handled here.
                if (cf.fieldName.ToUpper() == nameof(AuditTrailLawModel.calcTimeStampUTC).ToUpper())
                {
                    if (pagingHelperUtils.ValidComplexFilterOperations(cf.operation))
                    {
                        var mapFieldStyle = "";

                        //the AbacusDate/Time fields are dumb and sometimes need to be looked at differently, fyi

                        //calcTimeStampUTC has been replaced with the timeStamp field (this was a calc field but will now
                        //exist in the database so realtime computation of every value is not required for every record returned.
                        int userTZOffsetDbToUTC = uvm.userCompany.TimeZoneOffset_DbToUTC;
                        // Adds an AND before this filter only when Where already has text that
                        // does not already end with a connector.
                        if (!string.IsNullOrWhiteSpace(Where) && !Where.TrimEnd().EndsWith(" AND") && !Where.TrimEnd().EndsWith(" OR")) Where += " AND ";

                        string fieldToFilter = "";
                        #region CalcTimestampUtc
                        if (!auditTrailModelMapToLorraTiaDB.ContainsKey("timeStamp")
                            && !auditTrailModelMapToLorraTiaDB.ContainsKey(nameof(AuditTrailLawModel.modifiedDate)))
                        {
                            throw new ArgumentException("Time Stamp not found in Entity. ");
                        }

                        // With the map as declared there is no "timeStamp" key, so the
                        // modifiedDate branch is taken, giving the column "modifieddate" and the
                        // DateTime style.
                        if (auditTrailModelMapToLorraTiaDB.ContainsKey("timeStamp"))
                        {
                            fieldToFilter = auditTrailModelMapToLorraTiaDB["timeStamp"];
                            mapFieldStyle = "ALTimeStamp";
                        }
                        else if (auditTrailModelMapToLorraTiaDB.ContainsKey(nameof(AuditTrailLawModel.modifiedDate)))
                        {
                            fieldToFilter = auditTrailModelMapToLorraTiaDB[nameof(AuditTrailLawModel.modifiedDate)];
                            mapFieldStyle = "DateTime";
                        }
                        
                        string filter_ParamName = $":filter_{cf.fieldName}";
                        string filter2_ParamName = $":filter_{cf.fieldName}2";

                        var calcDateTime = new DateTime(0);
                        object filterValueOrig = cf.filterValue; object filterValueOrig2 = cf.filterValue2;

                        // If the first value does not parse, the clause gets a comparison of two
                        // different string literals, which is false, and calcDateTime keeps its
                        // zero value, which is DateTime.MinValue.
                        var success = DateTime.TryParse(filterValueOrig.ToString(), out calcDateTime);
                        if (!success)
                        {
                            Where += " 'Error' = 'First Filter field could not be converted to a valid date' AND ";
                        }

                        // Moves the entered time by the company offset, in minutes. An offset of
                        // 300 turns 10:00 into 05:00, and -120 turns 10:00 into 12:00.
                        if (success) calcDateTime = calcDateTime.AddMinutes(-1 * userTZOffsetDbToUTC);

                        // cf.filterValue is overwritten with the converted value, so the original
                        // text survives only in filterValueOrig. The ALTimeStamp style stores
                        // seconds from GetTimestampSec, while the DateTime style stores an ISO
                        // 8601 round-trip string.
                        if (mapFieldStyle == "ALTimeStamp")
                        {
                            cf.filterValue = DateUtils.GetTimestampSec(calcDateTime);
                        }
                        else if (mapFieldStyle == "DateTime")
                        {
                            cf.filterValue = calcDateTime.ToString("o");
                        }

                        // The operation is upper-cased only for choosing the case; the original
                        // text of cf.operation is still what is written into the SQL.
                        switch (cf.operation.ToUpper())
                        {
                            // BETWEEN is written as two inclusive comparisons with separate
                            // parameters, the second named with a trailing 2. The second value
                            // gets the same parse check and offset shift as the first.
                            case "BETWEEN":
                                var calcDateTime2 = new DateTime(0);
                                var success2 = DateTime.TryParse(filterValueOrig2.ToString(), out calcDateTime2);
                                if (!success2)
                                {
                                    Where += " 'Error' = 'Second Filter field could not be converted to a valid date' AND ";
                                }

                                if (success2) calcDateTime2 = calcDateTime2.AddMinutes(-1 * userTZOffsetDbToUTC);

                                if (mapFieldStyle == "ALTimeStamp")
                                {
                                    //set truncated to seconds because the timestamp doesn't currently have subseconds but may in the future
                                    //this gets rid of the equality on the upper bound so if we have between date1 12:34:01 - date 12:34:03 
                                    //and record with 12:34:03.345 this does not sneak in until timestamp is made more accurate
                                    cf.filterValue2 = DateUtils.GetTimestampSec(calcDateTime2);
                                    sqlParams.paramList.Add(new SqlParams { paramName = filter_ParamName, paramValue = cf.filterValue });
                                    sqlParams.paramList.Add(new SqlParams { paramName = filter2_ParamName, paramValue = cf.filterValue2 });

                                    Where += $"{dbTable}.[{fieldToFilter}] >= {filter_ParamName} AND {dbTable}.[{fieldToFilter}] <= {filter2_ParamName}";
                                }
                                else if (mapFieldStyle == "DateTime")
                                {
                                    cf.filterValue2 = calcDateTime2.ToString("o");
                                    sqlParams.paramList.Add(new SqlParams { paramName = filter_ParamName, paramValue = cf.filterValue });
                                    sqlParams.paramList.Add(new SqlParams { paramName = filter2_ParamName, paramValue = cf.filterValue2 });

                                    // The ::timestamp without time zone casts make the ISO strings
                                    // compare as timestamps rather than as text.
                                    Where += $"{dbTable}.[{fieldToFilter}] >= {filter_ParamName}::timestamp without time zone AND {dbTable}.[{fieldToFilter}] <= {filter2_ParamName}::timestamp without time zone";
                                }
                                else
                                    Where += $"{dbTable}.[{fieldToFilter}] >= {filter_ParamName} AND {dbTable}.[{fieldToFilter}] <= {filter2_ParamName}";

                                f.Add(cf);
                                break;
                            // LIKE compares the upper-cased column with the converted value
                            // wrapped in % on both sides, so it matches anywhere in the text.
                            case "LIKE":
                                Where += $"UPPER({dbTable}.[{fieldToFilter}]) {cf.operation} {filter_ParamName}";
                                sqlParams.paramList.Add(new SqlParams { paramName = filter_ParamName, paramValue = "%" + cf.filterValue.ToString().ToUpper() + "%" });
                                f.Add(cf);
                                break;
                            // Any other accepted operation is inserted as written, with the
                            // upper-cased converted value as its parameter.
                            default:
                                Where += $"UPPER({dbTable}.[{fieldToFilter}]) {cf.operation} {filter_ParamName}";
                                sqlParams.paramList.Add(new SqlParams { paramName = filter_ParamName, paramValue = cf.filterValue.ToString().ToUpper() });
                                f.Add(cf);
                                break;
                        }


                        #endregion
                        // Only "OR" or "AND", in any case, survive as the connector; any other
                        // value becomes empty. The connector is appended after each handled filter
                        // so the next one can follow, and a trailing one is stripped after the
                        // loop.
                        string connectorText = Convert.ToString(cf.connector);
                        string connector = string.Equals(connectorText, "OR", StringComparison.OrdinalIgnoreCase) ? "OR"
                            : string.Equals(connectorText, "AND", StringComparison.OrdinalIgnoreCase) ? "AND" : "";
                        if (!string.IsNullOrWhiteSpace(Where) && Where != "  AND ") Where += " " + connector + " ";
                    }
                }
            }

            //since we handled updating the where clause and filters above, we should remove the filters in the main query
            //remove what we just processed from the main query filters and put the rest into the main query
            foreach (var cf in f)
            {
                // Removal uses the same instances that were collected, so only the handled filters
                // leave the list and the rest stay for the generic generator.
                paging.complexFilters.Remove(cf);
            }

            // Drops a trailing connector left by the last filter. For example, "a >= :x AND"
            // becomes "a >= :x", and the result is then wrapped in parentheses unless it is empty.
            Where = Where.TrimEnd();
            if (Where.EndsWith(" AND")) Where = Where.Substring(0, Where.Length - 4);
            else if (Where.EndsWith(" OR")) Where = Where.Substring(0, Where.Length - 3);

            if (!string.IsNullOrEmpty(Where)) Where = " (" + Where + ") ";

            sqlParams.Where = Where;

            return sqlParams;
        }
    }
}
