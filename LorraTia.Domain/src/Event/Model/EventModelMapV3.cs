/*
 * Maps event records between API property names and database column names, and builds the select,
 * insert, update, delete and record-count statements for the "Event" table. Every statement
 * builder reads the same static name map and table properties. Rows come back from the database as
 * string dictionaries, and mapDBToEventModel parses them into typed EventModel values. The
 * MapEventDefaults overloads fill in fields before an insert or update. processFiltersOnCalcFields
 * turns the calculated-field filters it recognises into a separate WHERE fragment and removes
 * those filters from the paging object, so later generic WHERE processing never sees them.
 */
using LorraTia.Common.Models;
using LorraTia.DataAccessLayer.Commands;
using LorraTia.DataAccessLayer.Common;
using LorraTia.DataAccessLayer.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using LorraTia.Domain.UserClient.Model;
using LorraTia.Common;
using LorraTia.Domain.User.Model;

namespace LorraTia.Domain.Event.Model
{
    public static class EventModelMapV3
    {
        #region Properties
        /// <summary>
        /// Keys are EventModel property names and values are database column names. The select,
        /// insert, update and delete generators all read this one static instance, so it must not
        /// be changed at runtime; the dynamic overloads below add their extra fields to a copy
        /// instead.
        /// </summary>
        private static Dictionary<string, string> eventModelMapToLorraTiaDB = new Dictionary<string, string>()
        {
            {"uid", "u_id"}, 
            { "title", "what"},
            {"caseNum", "casenum"},
            {"contactNum", "id"},
            {"who", "who"},
            {"where", "where"},
            {"when", "when"},
            {"duration", "duration"},
            {"time", "time"},
            {"note", "note"},
            {"contactUid", "u_id1"},
            {"matterUid", "u_id3"},
            {"priority", "priority"},
            {"type", "type"},
            {"status", "status"},
            {"reminder1", "remind1"},
            {"reminder2", "remind2"},
            { "parent", "parent"}, 
            {"eventNo", "eventno"},
            {"privateAccess", "prvtaxs"},
            {"privateAccessOperator", "axs"},
            {"alarmMins", "alarmmins"},
            {"timeStamp", "time_stamp"},
            {"sendNameReminder", "sndnamerem"},
            {"banner", "banner"},
            {"appOperator", "operator"},
            {"entry", "entry"},
            {"rno", "rno"},
            {"ewAccess", "ewaxs"},
            {"cpShare", "cpshare"},
            {"billStatus", "billstatus"},
            {"rule", "rule"},

        };

        public static Dictionary<string, string> EventModelMapToLorraTiaDB
        {
            get { return eventModelMapToLorraTiaDB; }
        }

        /// <summary>
        /// Table properties for "Event", resolved once when the class is first used; the alias and
        /// table details here feed every generated statement.
        /// </summary>
        public static TableProperties currentTable = TableMap.GetTableMap("Event");
        static string defaultSortField = eventModelMapToLorraTiaDB["when"];
        #endregion

        #region Selects
        /// <summary>
        /// Builds one EventModel per row. Each row must contain every column named in the map, or
        /// the dictionary indexer throws. A value that fails to parse becomes null instead of
        /// raising an error, so an empty string in "when" or "duration" gives a null date or
        /// number.
        /// </summary>
        public static List<EventModel> mapDBToEventModel(List<Dictionary<string, string>> dbFields)
        {
            List<EventModel> list = new List<EventModel>();

            foreach (Dictionary<string, string> dict in dbFields)
            {
                Dictionary<string, string> names = EventModelMapToLorraTiaDB;

                // Shared out-variables reused across the TryParse calls; each conditional reads
                // its own result right away, so reusing them is harmless.
                decimal outvalue;
                DateTime date;
                long longvalue;
                Boolean boolvalue;

                EventModel em = new EventModel
                {
                    uid = dict[names["uid"]],
                    title = dict[names["title"]],
                    caseNum = dict[names["caseNum"]],
                    contactNum = dict[names["contactNum"]],
                    who = dict[names["who"]],
                    where = dict[names["where"]],
                    when = DateTime.TryParse(dict[names["when"]], out date) ? date : (DateTime?)null,
                    duration = Decimal.TryParse(dict[names["duration"]], out outvalue) ? outvalue : (decimal?)null,
                    time = dict[names["time"]],
                    note = dict[names["note"]],
                    contactUid = dict[names["contactUid"]],
                    matterUid = dict[names["matterUid"]],
                    priority = dict[names["priority"]],
                    type = dict[names["type"]],
                    status = dict[names["status"]],
                    reminder1 = Int64.TryParse(dict[names["reminder1"]], out longvalue) ? longvalue : (long?)null,
                    reminder2 = Int64.TryParse(dict[names["reminder2"]], out longvalue) ? longvalue : (long?)null,
                    parent = Int64.TryParse(dict[names["parent"]], out longvalue) ? longvalue : (long?)null,
                    eventNo = Int64.TryParse(dict[names["eventNo"]], out longvalue) ? longvalue : (long?)null,
                    privateAccess = Boolean.TryParse(dict[names["privateAccess"]], out boolvalue) ? boolvalue : (bool?)null,
                    privateAccessOperator = dict[names["privateAccessOperator"]],
                    alarmMins = Int64.TryParse(dict[names["alarmMins"]], out longvalue) ? longvalue : (long?)null,
                    timeStamp = dict[names["timeStamp"]],
                    sendNameReminder = Int64.TryParse(dict[names["sendNameReminder"]], out longvalue) ? longvalue : (long?)null,
                    banner = Int64.TryParse(dict[names["banner"]], out longvalue) ? longvalue : (long?)null,
                    appOperator = dict[names["appOperator"]],
                    entry = DateTime.TryParse(dict[names["entry"]], out date) ? date : (DateTime?)null,
                    rno = Int64.TryParse(dict[names["rno"]], out longvalue) ? longvalue : (long?)null,
                    ewAccess = dict[names["ewAccess"]],
                    cpShare = Boolean.TryParse(dict[names["cpShare"]], out boolvalue) ? boolvalue : (bool?)null,
                    billStatus = dict[names["billStatus"]],
                    rule = dict[names["rule"]],
                };
                // Optional column outside the map, copied only when the query produced it, so rows
                // without it still map.
                if (dict.ContainsKey("calctimeticket_uid"))
                    em.calcTimeticket_uid = dict["calctimeticket_uid"];
                

                list.Add(em);
            }

            return list;
        }

        /// <summary>
        /// Lists the fields offered for simple text filtering: who, title and where, each bound as
        /// a non-Unicode string parameter.
        /// </summary>
        public static SimpleFilter GetSimpleFilterFieldList()
        {
            SimpleFilter sf = new SimpleFilter();

            sf.fieldNameList = new List<SimpleFilter.FilterFields>();
            sf.fieldNameList.Add(new SimpleFilter.FilterFields
            {
                FieldName = "who",
                FieldType = DbType.AnsiString
            });
            sf.fieldNameList.Add(new SimpleFilter.FilterFields
            {
                FieldName = "title",
                FieldType = DbType.AnsiString
            });
            sf.fieldNameList.Add(new SimpleFilter.FilterFields
            {
                FieldName = "where",
                FieldType = DbType.AnsiString
            });

            return sf;
        }

        /// <summary>
        /// The caller's raw where text and the clause generated from sqlParams are each wrapped in
        /// parentheses and joined with AND. For example, where "a=1" with a generated "b=2" gives "
        /// (a=1)  AND  (b=2) ". With neither, the where passed on is empty.
        /// </summary>
        public static SelectStmt mapEventModelToDB(List<SqlParams> sqlParams = null, string where = "")
        {
            if (!String.IsNullOrWhiteSpace(where))
            {
                where = " (" + where + ") ";
            }

            if (sqlParams != null)
            {
                // Generated against currentTable, so parameter field names are resolved through
                // this table's properties.
                var compiledWhere = WhereGenerate.mapGenerateWhereClause(sqlParams, currentTable);
                if (!string.IsNullOrWhiteSpace(compiledWhere) && !string.IsNullOrWhiteSpace(where))
                    where += " AND ";
               
                if (!String.IsNullOrWhiteSpace(compiledWhere))
                    where += " (" + compiledWhere + ") ";
            }
            // sqlParams is passed along as well so the select generator can use the parameter
            // values.
            return SelectGenerate.mapSelect(EventModelMapToLorraTiaDB, currentTable, where, sqlParams);
        }


        /// <summary>
        /// Turns a built select into a count query. Ordering, limit and offset are cleared so the
        /// count covers every matching row rather than one page.
        /// </summary>
        public static SelectStmt GetRecordCount(SelectStmt SQL)
        {
            SQL.Select = " Count(*) ";
            SQL.OrderBy = "";
            SQL.Limit = "";
            SQL.Offset = "";
            return SQL;
        }
        #endregion

        #region Common
        /// <summary>
        /// Defaults for a new event. Text fields keep a value the caller supplied, but the
        /// reminder, parent, eventNo, alarm, banner and rno counters are always reset to 0, and
        /// cpShare and appOperator always come from the current user.
        /// </summary>
        public static void MapEventDefaults(UserViewModel uvm, EventModel vm)
        {
            if (uvm.user.calcUserType == "UserClient")
            {
                // Client users get "APPT" as the default title; all other user types get
                // "REMINDER".
                vm.title = String.IsNullOrWhiteSpace(vm.title) ? "APPT" : vm.title;
            }
            else
            {
                vm.title = String.IsNullOrWhiteSpace(vm.title) ? "REMINDER" : vm.title;
            }

            vm.when = !vm.when.HasValue ? DateTime.Now.Date : vm.when;
            
            // The current time of day is converted by DateUtils.mpm24HrTimeMinutesPastMidnight and
            // used only when the caller gave no time.
            var timeNowCelStyle = DateUtils.mpm24HrTimeMinutesPastMidnight(DateTime.Now.ToString("HH:mm:ss"));
            // Left-padded with spaces to at least four characters, so "930" becomes " 930"; longer
            // values are left unchanged.
            vm.time = vm.time == null ? timeNowCelStyle.PadLeft(4) : vm.time.PadLeft(4);


            vm.uid = String.IsNullOrWhiteSpace(vm.uid) ? "" : vm.uid;
            vm.duration = !vm.duration.HasValue ? 0 : vm.duration;
            vm.status = String.IsNullOrWhiteSpace(vm.status) ? "N" : vm.status;
            vm.privateAccess = !vm.privateAccess.HasValue ? false : vm.privateAccess;
            vm.cpShare = uvm.user.calcUserType == "UserClient" ? true : false;
            vm.reminder1 = 0;
            vm.reminder2 = 0;
            vm.parent = 0;
            vm.eventNo = 0;
            vm.alarmMins = 0;
            // The last argument 3 and the company offset are passed to DateUtils unchanged; the
            // stamp is refreshed on every call.
            vm.timeStamp = DateUtils.GetCurrentTimestamp_DBTime(uvm.userCompany.TimeZoneOffset_DbToUTC, 3);
            vm.sendNameReminder = 0;
            vm.banner = 0;
            vm.entry = !vm.entry.HasValue ? DateTime.Now.Date : vm.entry;
            vm.rno = 0;
            // "<>" is the default ewAccess value when none is given.
            vm.ewAccess = vm.ewAccess == null ? "<>" : vm.ewAccess;
            vm.appOperator = uvm.user.appOperator;

            // A client user's event is tied to that client's own contact. Creating it fails with
            // ArgumentException when the login has no matching user client record.
            if (uvm.user.calcUserType == "UserClient")
            {
                LorraTia.Domain.UserClient.Service.IManageUserClients mc = new LorraTia.Domain.UserClient.Service.ManageUserClients();
                var userClient = mc.GetUserClientByLogin(uvm);
                if (userClient == null)
                {
                    throw new ArgumentException("User not found.  Account used to create token does not exist as a User Client. " + uvm.user.webUserID);
                }
                vm.contactUid = userClient.contactUid;
            }
            
        }
        /// <summary>
        /// Update defaults. The timestamp is always refreshed. For a full update (isPatch false),
        /// each field takes the new value, else the stored value from old, else a fixed default;
        /// entry has no fixed default and can stay null. For a patch, no other field is touched, so
        /// unsent fields stay null and old may even be null.
        /// </summary>
        public static void MapEventDefaults(UserViewModel uvm, EventModel vm, EventModel old, bool isPatch)
        {
            vm.timeStamp = DateUtils.GetCurrentTimestamp_DBTime(uvm.userCompany.TimeZoneOffset_DbToUTC, 3);
            if (!isPatch)
            {
                vm.privateAccess = vm.privateAccess ?? old.privateAccess ?? false;
                vm.privateAccessOperator = vm.privateAccessOperator ?? old.privateAccessOperator  ?? "";
                // Reset from the current user on every full update, whatever the caller or the old
                // record held.
                vm.cpShare = uvm.user.calcUserType == "UserClient" ? true : false;
                vm.entry = vm.entry ?? old.entry;
                vm.ewAccess = vm.ewAccess ?? old.ewAccess ?? "<>";
                vm.appOperator = uvm.user.appOperator;
                vm.reminder1        = vm.reminder1 ?? old.reminder1 ?? 0;
                vm.reminder2        = vm.reminder2 ?? old.reminder2 ?? 0;
                vm.parent           = vm.parent ?? old.parent ?? 0;
                vm.eventNo          = vm.eventNo ?? old.eventNo ?? 0;
                vm.alarmMins        = vm.alarmMins ?? old.alarmMins ?? 0;
                vm.sendNameReminder = vm.sendNameReminder ?? old.sendNameReminder ?? 0;
                vm.banner           = vm.banner ?? old.banner ?? 0;
                vm.rno              = vm.rno ?? old.rno ?? 0;
                vm.rule             = vm.rule ?? old.rule ?? "";
            }
            
        }
        #endregion

        #region CRUD
        /// <summary>
        /// Typed update: the generator is given both the new and the original model, and the record
        /// is identified by vm.uid under the "uid" key.
        /// </summary>
        public static UpdateStmt mapUpdate(EventModel vm, EventModel origVm)
        {
            return UpdateGenerate.mapUpdate(vm, origVm, eventModelMapToLorraTiaDB, currentTable, vm.uid, "uid");
        }
        public static InsertStmt mapInsert(EventModel vm)
        {
            return InsertGenerate.mapInsert(vm, eventModelMapToLorraTiaDB, currentTable, vm.uid, "uid");
        }


        /// <summary>
        /// Patch update from a dynamic object. Each custom field is mapped to a column of the same
        /// name. If a custom key matches an existing map key, Dictionary.Add throws
        /// ArgumentException.
        /// </summary>
        public static UpdateStmt mapUpdate(dynamic vm, ConnectionInfo connectionInfo, Dictionary<string, object> customFields = null)
        {
            //Must clone this so as to not permanently add fields to this map. 
            var dbFields = ObjectUtils.DeepCopy(eventModelMapToLorraTiaDB);

            if (customFields != null && customFields.Count() > 0)
            {
                foreach (var cf in customFields)
                {
                    dbFields.Add(cf.Key, cf.Key);
                }
            }

            // The extended copy, not the shared map, is passed on, so the custom columns apply to
            // this statement only.
            return UpdateGenerate.mapPatchUpdate(vm, dbFields, currentTable, connectionInfo, vm.uid, "uid");
        }

        /// <summary>
        /// Insert counterpart of the dynamic update, with the same per-call copy and the same rule
        /// for duplicate custom keys.
        /// </summary>
        public static InsertStmt mapInsert(dynamic vm, ConnectionInfo connectionInfo, Dictionary<string, object> customFields = null)
        {
            //Must clone this so as to not permanently add fields to this map. 
            var dbFields = ObjectUtils.DeepCopy(eventModelMapToLorraTiaDB);

            if (customFields != null && customFields.Count() > 0)
            {
                foreach (var cf in customFields)
                {
                    dbFields.Add(cf.Key, cf.Key);
                }
            }

            return InsertGenerate.mapPatchInsert(vm, dbFields, currentTable, connectionInfo, vm.uid, "uid");
        }



        /// <summary>
        /// Deletes by uid through the same map and table properties.
        /// </summary>
        public static DeleteStmt mapDelete(string uid)
        {
            return DeleteGenerate.mapDelete(eventModelMapToLorraTiaDB, currentTable, uid, "uid");
        }
        #endregion

        #region FilterProcessors
        /// <summary>
        /// Builds SQL.Where_CFF from the complex filters on calculated fields. Filters it does not
        /// recognise stay in paging.complexFilters for the regular WHERE handling. Each handled
        /// filter adds a ":filter_"-prefixed parameter to SQL.paramList.
        /// </summary>
        public static void processFiltersOnCalcFields(UserViewModel uvm, Paging paging, SelectStmtV3 SQL)
        {
            if (paging == null || paging.complexFilters == null)
                return;

            var SQL_cff = "";
            var alias = currentTable.DBTableAlias;
            var usedFilters = new List<complexFilter>();

            //you will need to modify the paging.complexFilters.filterValue to reflect the manipulation of the field. This cannot happen before you assign the string but you need 
            //to remove the filter from the paging because it will fail a WhereClause check later

            foreach (complexFilter FILTER in paging.complexFilters)
            {
                try
                {
                    // A filter is handled only when pagingHelperUtils.ValidComplexFilterOperations
                    // accepts its operation; filters it rejects are left in the paging object.
                    if (FILTER.fieldName == "calcFirstNameLastName" && pagingHelperUtils.ValidComplexFilterOperations(FILTER.operation))
                    {

                        var theValueFilter = FILTER.operation.ToUpper() == "LIKE" ? "%" + FILTER.filterValue.ToString() + "%" : FILTER.filterValue.ToString();
                        var filterFieldName = ":filter_" + FILTER.fieldName;

                        SQL_cff += "UPPER(" + alias + ".[" + eventModelMapToLorraTiaDB["firstname"] + "]) + ' ' + UPPER(" + alias + ".[" + eventModelMapToLorraTiaDB["lastname"] + "])  " + FILTER.operation + " " + filterFieldName;
                        SQL.paramList.Add(new SqlParams
                        {
                            paramName = filterFieldName,
                            paramValue = theValueFilter.ToUpper()
                        });
                        usedFilters.Add(FILTER);
                    }

                    if (FILTER.fieldName == "calcLastNameFirstName" && pagingHelperUtils.ValidComplexFilterOperations(FILTER.operation))
                    {
                        var theValueFilter = FILTER.operation.ToUpper() == "LIKE" ? "%" + FILTER.filterValue.ToString() + "%" : FILTER.filterValue.ToString();
                        var filterFieldName = ":filter_" + FILTER.fieldName;


                        if (!String.IsNullOrEmpty(SQL_cff))
                            SQL_cff += " OR ";
                        SQL_cff += "UPPER(" + alias + ".[" + eventModelMapToLorraTiaDB["lastname"] + "]) + ', ' + UPPER(" + alias + ".[" + eventModelMapToLorraTiaDB["firstname"] + "]) " + FILTER.operation + " " + filterFieldName + " OR ";
                        SQL_cff += "UPPER(" + alias + ".[" + eventModelMapToLorraTiaDB["lastname"] + "]) + ',' + UPPER(" + alias + ".[" + eventModelMapToLorraTiaDB["firstname"] + "]) " + FILTER.operation + " " + filterFieldName + " ";
                        SQL.paramList.Add(new SqlParams
                        {
                            paramName = filterFieldName,
                            paramValue = theValueFilter.ToUpper()
                        });
                        usedFilters.Add(FILTER);
                    }

                    // The field name is compared without regard to case here, unlike the two name
                    // fields above.
                    if (FILTER.fieldName.ToUpper() == "calcTimeStampUTC".ToUpper())
                    {
                        if (pagingHelperUtils.ValidComplexFilterOperations(FILTER.operation))
                        {
                            // Convert the UTC filter values to DB time and compare them as timestamps.
                            var tzOffset = uvm.userCompany.TimeZoneOffset_DbToUTC;
                            // Adds AND when earlier fragments exist and do not already end in a
                            // connector, so two conditions are never run together.
                            if (!String.IsNullOrWhiteSpace(SQL_cff) && !SQL_cff.TrimEnd().EndsWith(" AND", StringComparison.OrdinalIgnoreCase) && !SQL_cff.TrimEnd().EndsWith(" OR", StringComparison.OrdinalIgnoreCase)) SQL_cff += " AND ";

                            //Ensure Entity contains field timeStamp
                            if (!eventModelMapToLorraTiaDB.ContainsKey("timeStamp"))
                            {
                                throw new ArgumentException("Time Stamp not found in Entity. ");
                            }
                            string dbField = eventModelMapToLorraTiaDB["timeStamp"];
                            var filterParamName = ":filter_" + FILTER.fieldName;
                            var filterParamName2 = ":filter_" + FILTER.fieldName + "2";

                            var filterValue     =   FILTER.filterValue;
                            var filterValue2    =   FILTER.filterValue2;

                            DateTime userDateTime;
                            // The filter value is read as local company time; subtracting the
                            // DB-to-UTC offset in minutes converts it, so with an offset of 300,
                            // 14:00 becomes 09:00.
                            var validDate = DateTime.TryParse(filterValue.ToString(), out userDateTime);
                            if (!validDate)
                            {
                                // This literal comparison is always false, so a date that cannot
                                // be parsed makes the condition match no rows, and the message
                                // travels inside the SQL text.
                                SQL_cff += " 'Error' = 'First Filter field could not be converted to a valid date' AND ";
                            }
                            if (validDate) userDateTime = userDateTime.AddMinutes(-tzOffset);


                            //Regardless of whether its valid DateTime or not we need to overrite the filter with the new timestamp value after timezone processing.

                            FILTER.filterValue = DateUtils.GetTimestampSec(userDateTime);
                            // Selects the SQL shape by operation. The converted timestamp in
                            // FILTER.filterValue is what gets bound, and the filter objects
                            // themselves are updated in place.
                            switch (FILTER.operation.ToUpper())
                            {
                                case "BETWEEN":
                                    DateTime userDateTime2;
                                    var validDate2 = DateTime.TryParse(filterValue2.ToString(), out userDateTime2);
                                    if (!validDate2)
                                    {
                                        SQL_cff += " 'Error' = 'Second Filter field could not be converted to a valid date' AND ";
                                    }
                                    if (validDate2) userDateTime2 = userDateTime2.AddMinutes(-tzOffset);

                                    FILTER.filterValue2 = DateUtils.GetTimestampSec(userDateTime2);

                                    // Inclusive range on the timestamp column using both converted
                                    // values.
                                    SQL_cff += alias + ".[" + dbField + "] >= " + filterParamName + " AND " + alias + ".[" + dbField + "] <= " + filterParamName2;
                                    SQL.paramList.Add(new SqlParams
                                    {
                                        paramName = filterParamName,
                                        paramValue = FILTER.filterValue
                                    });
                                    SQL.paramList.Add(new SqlParams
                                    {
                                        paramName = filterParamName2,
                                        paramValue = FILTER.filterValue2
                                    });

                                    usedFilters.Add(FILTER);
                                    break;

                                case "LIKE":
                                    // LIKE compares the uppercased column with the uppercased
                                    // value wrapped in % wildcards, so it matches anywhere in the
                                    // stored stamp.
                                    SQL_cff += "UPPER(" + alias + ".[" + dbField + "]) " + FILTER.operation + " " + filterParamName;
                                    SQL.paramList.Add(new SqlParams
                                    {
                                        paramName = filterParamName,
                                        paramValue = "%" + FILTER.filterValue.ToString().ToUpper() + "%"
                                    });
                                    usedFilters.Add(FILTER);
                                    break;

                                default:
                                    // Any other accepted operation is applied directly to the
                                    // uppercased column and value.
                                    SQL_cff += "UPPER(" + alias + ".[" + dbField + "]) " + FILTER.operation + " " + filterParamName;
                                    SQL.paramList.Add(new SqlParams
                                    {
                                        paramName = filterParamName,
                                        paramValue = FILTER.filterValue.ToString().ToUpper()
                                    });
                                    usedFilters.Add(FILTER);
                                    break;
                            }

                            // Adds the filter's own connector after each condition; a connector
                            // left at the end is removed below.
                            if (!String.IsNullOrWhiteSpace(SQL_cff) && SQL_cff != "  AND ")
                                SQL_cff += " " + FILTER.connector + " ";
                        }
                    }
                }
                catch
                {
                    // Any exception raised while handling a filter is replaced with this message
                    // naming the field, and the original exception is not kept.
                    throw new InvalidOperationException("Filters on " + FILTER.fieldName + " are not supported at this time.");
                }
            }


            // Removal happens after the loop because removing items from the list while it is
            // being enumerated would throw.
            foreach (var usedFilter in usedFilters)
            {
                paging.complexFilters.Remove(usedFilter);
            }

            
            // Strips one trailing AND or OR, with the spaces around it, left by the last
            // connector.
            SQL_cff = System.Text.RegularExpressions.Regex.Replace(SQL_cff, @"\s+(AND|OR)\s*$", " ", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            // Wrapped in parentheses so the combined conditions join the main WHERE as one group;
            // if no filter was handled, Where_CFF is set to an empty string.
            if (!String.IsNullOrEmpty(SQL_cff))
                SQL_cff = " (" + SQL_cff + ") ";
            SQL.Where_CFF = SQL_cff;
            return;
        }
        #endregion
    }
}
