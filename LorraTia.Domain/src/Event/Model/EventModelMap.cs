/*
 * Translates between the Event table's columns and EventModel objects, and builds the SQL
 * statement objects used to read, count, insert, update and delete events. One static dictionary
 * pairs each model property with its column. Every builder here passes that dictionary, with the
 * table description in currentTable, to the generic Select, Where, Insert, Update and Delete
 * generators. The paged select first turns the recognised calculated-field filters into a
 * parenthesised WHERE fragment with parameters, removes them from the caller's paging, and then
 * joins that fragment onto the generated statement. The default-filling methods prepare a model
 * before mapInsert or mapUpdate builds its statement.
 */
using LorraTia.DataAccessLayer;
using System;
using System.Collections.Generic;
using LorraTia.DataAccessLayer.Common;
using LorraTia.Common;
using LorraTia.Domain.User.Model;
using LorraTia.Common.Models;
using System.Linq;
using LorraTia.DataAccessLayer.Commands;
using LorraTia.DataAccessLayer.Models;

namespace LorraTia.Domain.Event.Model
{
    public static class EventModelMap
    {
        /// <summary>
        /// Keys are EventModel property names and values are column names. Changing a value changes
        /// the column read in mapDBToEventModel and the column passed to every statement generator.
        /// </summary>
        private static Dictionary<string, string> eventModelMapToLorraTiaDB = new Dictionary<string, string>()
        {
            // local prop name, database prop name
            {"uid", "u_id" },
            {"title", "what" },
            {"caseNum", "casenum" },
            {"contactNum", "id" },
            {"who", "who" },
            {"where", "abwhere" },
            {"when", "abwhen" },
            {"duration", "duration" },
            {"time", "time" },
            {"note", "note" },
            {"contactUid", "u_id1" },
            {"matterUid", "u_id3" },
            {"priority", "priority" },
            {"type", "type" },
            {"status", "status" },
            {"reminder1", "remind1" },
            {"reminder2", "remind2" },
            {"parent", "parent" },
            {"eventNo", "eventno" },
            {"privateAccess", "prvtaxs" },
            {"privateAccessOperator", "axs" },
            {"alarmMins", "alarmmins" },
            {"timeStamp", "time_stamp" },
            {"sendNameReminder", "sndnamerem" },
            {"banner", "banner" },
            {"appOperator", "operator" },
            {"entry", "entry" },
            {"rno", "rno" },
            {"ewAccess", "ewaxs" },
            {"cpShare", "cpshare" },
            {"billStatus", "billstatus" },
            {"rule", "rule" }
        };
        
        /// <summary>
        /// Returns the shared instance itself, so a caller that adds or removes entries changes the
        /// mapping for every later call. The custom-field methods below work on a deep copy for
        /// that reason.
        /// </summary>
        public static Dictionary<string, string> EventModelMapToLorraTiaDB
        {
            get { return eventModelMapToLorraTiaDB; }
        }


        /// <summary>
        /// Builds one EventModel per row, where each row is a column-name-to-text dictionary. Every
        /// column named below must be present in every row, or the indexer throws
        /// KeyNotFoundException. Text that fails to parse into a number, date or Boolean becomes
        /// null rather than an error. An empty list yields an empty list.
        /// </summary>
        public static List<EventModel> mapDBToEventModel(List<Dictionary<string, string>> dbFields)
        {
            List<EventModel> modelList = new List<EventModel>();
            var modelMap = EventModelMapToLorraTiaDB;
            // These out variables are shared by all the TryParse calls below. Each is read only
            // immediately after the TryParse that set it, so reusing one across fields mixes no
            // values.
            decimal dd;
            
            long l1;
            bool b1;
            DateTime dt;

            foreach (Dictionary<string, string> data in dbFields)
            {
                // Example: a duration column of "1.5" gives 1.5m and "" gives null.
                // Boolean.TryParse accepts only "true" or "false" in any case, so a privateAccess
                // column holding "1" or "Y" also becomes null. Date text is parsed with the
                // current culture.
                EventModel vm = new EventModel()
                {
                    uid = data[modelMap["uid"]],
                    title = data[modelMap["title"]],
                    caseNum = data[modelMap["caseNum"]],
                    contactNum = data[modelMap["contactNum"]],
                    who = data[modelMap["who"]],
                    where = data[modelMap["where"]],
                    when = DateTime.TryParse(data[modelMap["when"]], out dt) ? dt : (DateTime?)null,
                    duration = decimal.TryParse(data[modelMap["duration"]], out dd) ? dd : (decimal?)null,
                    time = data[modelMap["time"]],
                    note = data[modelMap["note"]],
                    contactUid = data[modelMap["contactUid"]],
                    matterUid = data[modelMap["matterUid"]],
                    priority = data[modelMap["priority"]],
                    type = data[modelMap["type"]],
                    status = data[modelMap["status"]],
                    reminder1 = long.TryParse(data[modelMap["reminder1"]], out l1) ? l1 : (long?)null,
                    reminder2 = long.TryParse(data[modelMap["reminder2"]], out l1) ? l1 : (long?)null,
                    parent = long.TryParse(data[modelMap["parent"]], out l1) ? l1 : (long?) null,
                    eventNo = long.TryParse(data[modelMap["eventNo"]], out l1) ? l1 : (long?) null,
                    privateAccess = Boolean.TryParse(data[modelMap["privateAccess"]], out b1) ? b1 : (Boolean?)null,
                    privateAccessOperator = data[modelMap["privateAccessOperator"]],
                    alarmMins = long.TryParse(data[modelMap["alarmMins"]], out l1) ? l1 : (long?)null,
                    timeStamp = data[modelMap["timeStamp"]],
                    sendNameReminder = long.TryParse(data[modelMap["sendNameReminder"]], out l1) ? l1 : (long?)null,
                    banner = long.TryParse(data[modelMap["banner"]], out l1) ? l1 : (long?)null,
                    appOperator = data[modelMap["appOperator"]],
                    entry = DateTime.TryParse(data[modelMap["entry"]], out dt) ? dt : (DateTime?)null,
                    rno = long.TryParse(data[modelMap["rno"]], out l1) ? l1 : (long?) null,
                    ewAccess = data[modelMap["ewAccess"]],
                    cpShare = Boolean.TryParse(data[modelMap["cpShare"]], out b1) ? b1 : (Boolean?) null,
                    billStatus = data[modelMap["billStatus"]],
                    rule = data[modelMap["rule"]]

            };

                // This column is optional, so it is checked first and left unset when the query
                // did not select it.
                if (data.ContainsKey(("calctimeticket_uid")))
                {
                    vm.calcTimeticket_uid = data["calctimeticket_uid"];
                }
                
                modelList.Add(vm);
            }
            return modelList;
        }

        /// <summary>
        /// Table description shared by all builders below, resolved once when the class is first
        /// used.
        /// </summary>
        public static TableProperties currentTable = TableMap.GetTableMap("Event");

        /// <summary>
        /// Sorts by the column mapped to "when" by default. Static fields initialise in textual
        /// order, so this works only because the dictionary is declared above. If the dictionary
        /// were moved below, it would still be null here and the type initialiser would fail.
        /// </summary>
        private static string defaultSortField = eventModelMapToLorraTiaDB["when"];

        /// <summary>
        /// Builds the paged list query. Calculated-field filters must be processed before
        /// SelectGenerateWithPaging.mapSelect runs, because processing removes them from
        /// paging.complexFilters and the generator then receives only the remaining filters. The
        /// simple filters allowed on who, title and where are passed to the generator along with
        /// the caller's where text.
        /// </summary>
        public static SelectStmt mapEventModelToDB(UserViewModel uvm, string where = "", Paging paging = null)
        {
            // Null or whitespace-only where text becomes "" before it is passed on.
            if (string.IsNullOrWhiteSpace(where)) { where = ""; }

            /*
             * add all filter processing before calling SelectGenerate in the function below.
             */

            SelectStmt SQL = new SelectStmt();

            SelectStmt complexFiltersSQL = processFiltersOnCalcFields(uvm, paging);

            SimpleFilter validFilters = new SimpleFilter();
            validFilters.fieldNameList = new List<SimpleFilter.FilterFields>();
            validFilters.fieldNameList.Add(new SimpleFilter.FilterFields() { FieldName = "who", FieldType = System.Data.DbType.AnsiString });
            validFilters.fieldNameList.Add(new SimpleFilter.FilterFields() { FieldName = "title", FieldType = System.Data.DbType.AnsiString });
            validFilters.fieldNameList.Add(new SimpleFilter.FilterFields() { FieldName = "where", FieldType = System.Data.DbType.AnsiString });

            SQL = SelectGenerateWithPaging.mapSelect(eventModelMapToLorraTiaDB, currentTable, defaultSortField, validFilters, where, paging);

            // complexFiltersSQL is null when paging or its complex filters are absent; otherwise
            // its Where is either empty or already parenthesised. Example: generated "a = :p" and
            // fragment " (x >= :f) " give "a = :p AND  (x >= :f) ". Its parameters are appended so
            // the placeholders in the merged text have values.
            if (paging != null && complexFiltersSQL != null)
            {
                if (!string.IsNullOrEmpty(SQL.Where) && !string.IsNullOrEmpty(complexFiltersSQL.Where))
                    SQL.Where += " AND " + complexFiltersSQL.Where;
                else if (string.IsNullOrEmpty(SQL.Where) && !string.IsNullOrEmpty(complexFiltersSQL.Where))
                    SQL.Where += complexFiltersSQL.Where;

                foreach (SqlParams sp in complexFiltersSQL.paramList)
                {
                    SQL.paramList.Add(sp);
                }


            }
            return SQL;
        }

        /// <summary>
        /// Builds an unpaged query from optional free where text and an optional parameter list.
        /// Each part is parenthesised and the two are joined with AND. For example, where "a = 1"
        /// plus generated "b = :p" give " (a = 1)  AND  (b = :p) ". The same sqlParams are passed
        /// on with the combined text.
        /// </summary>
        public static SelectStmt mapEventModelToDB(List<SqlParams> sqlParams = null, string where = "")
        {

            if (!string.IsNullOrWhiteSpace(where))
            {
                where = " (" + where + ") ";
            }

            if (sqlParams != null)
            {
                string generatedWhere = WhereGenerate.mapGenerateWhereClause(sqlParams, currentTable);
                if (!string.IsNullOrWhiteSpace(generatedWhere) && !string.IsNullOrWhiteSpace(where))
                    where += " AND ";
                if (!string.IsNullOrWhiteSpace(generatedWhere))
                    where += " (" + generatedWhere + ") ";
            }

            return SelectGenerate.mapSelect(EventModelMapToLorraTiaDB, currentTable, where, sqlParams);

        }

        /// <summary>
        /// Turns a select into a row count by editing the given object in place and returning the
        /// same instance, so the caller's statement changes too. Clearing ordering, limit and
        /// offset makes the count cover the whole filtered set instead of one page.
        /// </summary>
        public static SelectStmt GetRecordCount(SelectStmt SQL)
        {
            SQL.Select = " Count(*) ";
            SQL.OrderBy = "";
            SQL.Limit = "";
            SQL.Offset = "";
            return SQL;
        }


        //This is to be used with a POST, not a PATCH.  This will add defaults to non-required fields if they are left blank.
        public static void MapEventDefaults(UserViewModel uvm, EventModel vm)
        {

            // Portal clients (calcUserType "UserClient") get the default title "APPT" and everyone
            // else gets "REMINDER". A supplied non-blank title is kept.
            if (uvm.user.calcUserType == "UserClient")
            {
                vm.title = (string.IsNullOrWhiteSpace(vm.title) ? "APPT" : vm.title);
            }
            else
            {
                vm.title = (string.IsNullOrWhiteSpace(vm.title) ? "REMINDER" : vm.title);
            }
            vm.when = (vm.when == null ? DateTime.Now.Date : vm.when);
            // The current local clock time as "HH:mm:ss" is converted by the helper. Both that
            // value and a supplied time are left-padded with spaces to four characters, so "75"
            // becomes "  75". A longer supplied string is kept unchanged.
            string currTime = DateUtils.mpm24HrTimeMinutesPastMidnight(DateTime.Now.ToString("HH:mm:ss"));
            vm.time = (vm.time == null ? currTime.PadLeft(4) : vm.time.PadLeft(4));

            // A null or whitespace uid becomes "". mapInsert later passes this value as the key.
            vm.uid = (string.IsNullOrWhiteSpace(vm.uid) ? "" : vm.uid);

            vm.duration = (vm.duration == null ? 0 : vm.duration);
            vm.status = (string.IsNullOrWhiteSpace(vm.status) ? "N" : vm.status);
            vm.privateAccess = (vm.privateAccess == null ? false : vm.privateAccess);
            // Unlike the fields above, these are set from the caller or from fixed values
            // regardless of what the model carried. cpShare is true only for portal clients, the
            // numeric flags are reset to 0, and the stamp is taken now using the company's
            // database-to-UTC offset.
            vm.cpShare = (uvm.user.calcUserType == "UserClient" ? true : false);
            vm.reminder1 = 0;
            vm.reminder2 = 0;
            vm.parent = 0;
            vm.eventNo = 0;
            vm.alarmMins = 0;
            vm.timeStamp = DateUtils.GetCurrentTimestamp_DBTime(uvm.userCompany.TimeZoneOffset_DbToUTC, 3);
            vm.sendNameReminder = 0;
            vm.banner = 0;
            vm.entry = (vm.entry == null ? DateTime.Now.Date : vm.entry);
            vm.rno = 0;
            vm.ewAccess = (vm.ewAccess == null ? "<>" : vm.ewAccess);
            vm.appOperator = uvm.user.appOperator;

            // For portal clients the contact is taken from the client account tied to the login,
            // overwriting any contactUid sent in. An unknown login throws ArgumentException
            // carrying the web user ID.
            if (uvm.user.calcUserType == "UserClient")
            {
                //Client In Portal.  Needs the contactUid.
                Domain.UserClient.Service.IManageUserClients mUsrCl = new Domain.UserClient.Service.ManageUserClients();
                var userClient = mUsrCl.GetUserClientByLogin(uvm);

                if (userClient == null)
                {
                    throw new System.ArgumentException("User not found.  Account used to create token does not exist as a User Client. " + uvm.user.webUserID);
                }

                vm.contactUid = userClient.contactUid;
            }


        }

        //This is to be used with a PATCH.  This will add defaults to non-required fields if they are left blank.
        public static void MapEventDefaults(UserViewModel uvm, EventModel vm, EventModel old, bool isPatch)
        {
            // The stamp is refreshed on every call, whatever the value of isPatch. When isPatch is
            // true, nothing else changes.
            vm.timeStamp = DateUtils.GetCurrentTimestamp_DBTime(uvm.userCompany.TimeZoneOffset_DbToUTC, 3);

            // Each null field of vm is filled from old and then from a constant. For example, a
            // null reminder1 becomes 0 when old.reminder1 is also null, and 7 when old.reminder1
            // is 7. old is read whenever one of these fields of vm is null, so it must be non-null
            // then. entry has no constant fallback and can stay null. cpShare and appOperator
            // always come from the current user rather than from vm or old.
            if (isPatch == false)
            {
                vm.privateAccess = (vm.privateAccess == null ? (old.privateAccess == null ? false : old.privateAccess) : vm.privateAccess);
                vm.privateAccessOperator = vm.privateAccessOperator ?? old.privateAccessOperator ?? "";
                vm.cpShare = (uvm.user.calcUserType == "UserClient" ? true : false);
                vm.entry = vm.entry ?? old.entry;
                vm.ewAccess = vm.ewAccess ?? old.ewAccess ?? "<>";
                vm.appOperator = uvm.user.appOperator;
                vm.reminder1 = vm.reminder1 ?? old.reminder1 ?? 0;
                vm.reminder2 = vm.reminder2 ?? old.reminder2 ?? 0;
                vm.parent = vm.parent ?? old.parent ?? 0;
                vm.eventNo = vm.eventNo ?? old.eventNo ?? 0;
                vm.alarmMins = vm.alarmMins ?? old.alarmMins ?? 0;
                vm.sendNameReminder = vm.sendNameReminder ?? old.sendNameReminder ?? 0;
                vm.banner = vm.banner ?? old.banner ?? 0;
                vm.rno = vm.rno ?? old.rno ?? 0;
                vm.rule = vm.rule ?? old.rule ?? "";
            }

        }

        /// <summary>
        /// Passes both the edited model and its stored original to UpdateGenerate, with uid as the
        /// key property.
        /// </summary>
        public static UpdateStmt mapUpdate(EventModel vm, EventModel origVm)
        {
            return UpdateGenerate.mapUpdate(vm, origVm, eventModelMapToLorraTiaDB, currentTable, vm.uid, "uid");
        }

        /// <summary>
        /// Uses vm.uid as the key value, which the POST defaults set to "" when blank.
        /// </summary>
        public static InsertStmt mapInsert(EventModel vm)
        {
            return InsertGenerate.mapInsert(vm, eventModelMapToLorraTiaDB, currentTable, vm.uid, "uid");
        }



        //CALLED THROUGH REFLECTION IN CUSTOMFIELDS CONTROLLER
        public static UpdateStmt mapUpdate(dynamic vm, ConnectionInfo connectionInfo, Dictionary<string, dynamic> customFields = null)
        {
            //update the dictionary mapping.  Wasn't sure how expensive this was, so didn't add to static classes....
            Dictionary<string, string> currentDic = ObjectUtils.DeepCopy<Dictionary<string, string>>(eventModelMapToLorraTiaDB);
            // Each custom field is mapped to a column of the same name in the copy, so the shared
            // map stays untouched. Dictionary.Add throws ArgumentException if a custom field name
            // equals an existing property name such as "note".
            if (customFields != null && customFields.Count() > 0)
            {
                foreach (KeyValuePair<string, dynamic> kv in customFields)
                {
                    currentDic.Add(kv.Key, kv.Key);
                }
            }

            // Because vm is dynamic, vm.uid is resolved at run time and fails if the object has no
            // uid member.
            return UpdateGenerate.mapPatchUpdate(vm, currentDic, currentTable, connectionInfo, vm.uid, "uid");
        }

        //CALLED THROUGH REFLECTION IN CUSTOMFIELDS CONTROLLER
        public static InsertStmt mapInsert(dynamic vm, ConnectionInfo connectionInfo, Dictionary<string, dynamic> customFields = null)
        {
            //update the dictionary mapping.  Wasn't sure how expensive this was, so didn't add to static classes....
            Dictionary<string, string> currentDic = ObjectUtils.DeepCopy<Dictionary<string, string>>(eventModelMapToLorraTiaDB);
            // Same copy-and-extend step as the update above. A custom field named like an existing
            // property makes Add throw.
            if (customFields != null && customFields.Count() > 0)
            {
                foreach (KeyValuePair<string, dynamic> kv in customFields)
                {
                    currentDic.Add(kv.Key, kv.Key);
                }
            }
            return InsertGenerate.mapPatchInsert(vm, currentDic, currentTable, connectionInfo, vm.uid, "uid");
        }


        /// <summary>
        /// Passes the uid value and the key property name "uid" to the delete generator along with
        /// the map.
        /// </summary>
        public static DeleteStmt mapDelete(string uid)
        {
            return DeleteGenerate.mapDelete(eventModelMapToLorraTiaDB, currentTable, uid, "uid");
        }


        /// <summary>
        /// Turns the recognised calculated-field filters into a WHERE fragment plus parameters, and
        /// removes those filters from paging.complexFilters, which changes the caller's paging.
        /// Returns null when there is nothing to process. Unrecognised filters, and timestamp
        /// filters whose operation the helper rejects, stay in the list untouched.
        /// </summary>
        public static SelectStmt processFiltersOnCalcFields(UserViewModel uvm, Paging paging)
        {
            if (paging == null || paging.complexFilters == null) { return null; }

            SelectStmt rtnStmt = new SelectStmt();
            string calcWhere = "";
            string tableAlias = currentTable.DBTableAlias;
            List<complexFilter> complexFiltersToBeRemoved = new List<complexFilter>();

            foreach (var filter in paging.complexFilters)
            {
                try
                {
                    // Field names are matched with exact case here and in the next branch, but the
                    // timestamp branch ignores case. For LIKE the value is wrapped in % on both
                    // sides. Column text and value are both upper-cased, so "smith" becomes
                    // "%SMITH%" and the match ignores case.
                    if (filter.fieldName == "calcFirstNameLastName")
                    {
                        //UPPER(ltrst.[cli]) + ' ' + UPPER(ltrst.[dba]) LIKE 'TEST USER 91'
                        string pNewString = (filter.operation.ToUpper() == "LIKE") ? "%" + filter.filterValue.ToString() + "%" : filter.filterValue.ToString();
                        // The parameter name comes only from the field name, so two filters on one
                        // field get the same name.
                        string pName = ":filter_" + filter.fieldName;
                        calcWhere += "UPPER(" + tableAlias + ".[" + EventModelMapToLorraTiaDB["firstname"] + "]) + ' ' + UPPER(" + tableAlias + ".[" + EventModelMapToLorraTiaDB["lastname"] + "])  "
                          + filter.operation + " " + pName;
                        rtnStmt.paramList.Add(new SqlParams() { paramName = pName, paramValue = pNewString.ToUpper() });
                        complexFiltersToBeRemoved.Add(filter);
                    }

                    if (filter.fieldName == "calcLastNameFirstName")
                    {
                        //UPPER(ltrst.[cli]) + ' ' + UPPER(ltrst.[dba]) LIKE 'TEST USER 91'
                        string pNewString = (filter.operation.ToUpper() == "LIKE") ? "%" + filter.filterValue.ToString() + "%" : filter.filterValue.ToString();
                        string pName = ":filter_" + filter.fieldName;
                        // This branch joins onto earlier text with OR. It matches both the "LAST,
                        // FIRST" and "LAST,FIRST" forms against one parameter, and its text ends
                        // with a space rather than a connector.
                        if (!string.IsNullOrEmpty(calcWhere)) calcWhere += " OR ";
                        calcWhere += "UPPER(" + tableAlias + ".[" + EventModelMapToLorraTiaDB["lastname"] + "]) + ', ' + UPPER(" + tableAlias + ".[" + EventModelMapToLorraTiaDB["firstname"] + "]) "
                            + filter.operation + " " + pName + " OR ";
                        calcWhere += "UPPER(" + tableAlias + ".[" + EventModelMapToLorraTiaDB["lastname"] + "]) + ',' + UPPER(" + tableAlias + ".[" + EventModelMapToLorraTiaDB["firstname"] + "]) "
                            + filter.operation + " " + pName + " ";
                        rtnStmt.paramList.Add(new SqlParams() { paramName = pName, paramValue = pNewString.ToUpper() });
                        complexFiltersToBeRemoved.Add(filter);
                    }

                    // The name is accepted in any case, for example "CALCTIMESTAMPUTC".
                    if (filter.fieldName.ToUpper() == "calcTimeStampUTC".ToUpper())
                    {
                        if (pagingHelperUtils.ValidComplexFilterOperations(filter.operation))
                        {
                            int timeZoneOffset = uvm.userCompany.TimeZoneOffset_DbToUTC;
                            // AND is added only when earlier text exists and does not already end
                            // in a connector, so this fragment is joined to earlier ones.
                            if (!string.IsNullOrWhiteSpace(calcWhere) && !calcWhere.TrimEnd().EndsWith(" AND") && !calcWhere.TrimEnd().EndsWith(" OR")) calcWhere += " AND ";
                            if (!EventModelMapToLorraTiaDB.ContainsKey("timeStamp"))
                            {
                                throw new ArgumentException("Time Stamp not found in Entity. ");
                            }
                            string tStampFld = EventModelMapToLorraTiaDB["timeStamp"];
                            string pNameOne = ":filter_" + filter.fieldName; //prevent collision w/ other vars when using + operation filter.
                            string pNameTwo = ":filter_" + filter.fieldName + "2"; //prevent collision w/ pName when using + operation filter.  Not libe the above keeping with the current variable name....
                            var filterOne = filter.filterValue;
                            var filterTwo = filter.filterValue2;

                            DateTime convFilterOne;
                            bool canConvOne = DateTime.TryParse(filterOne.ToString(), out convFilterOne);

                            if (!canConvOne)
                            {
                                calcWhere += " 'Error' = 'First Filter field could not be converted to a valid date' AND ";
                            }
                            // Example: with a database-to-UTC offset of 300, a filter value of
                            // 10:00 becomes 05:00 before conversion to a timestamp. An unparsable
                            // value adds a literal comparison that is always false, so the query
                            // returns no rows and the message appears in the SQL text. In that
                            // case convFilterOne stays at DateTime's default value.
                            if (canConvOne) convFilterOne = convFilterOne.AddMinutes(-timeZoneOffset);
                            filter.filterValue = DateUtils.GetTimestampSec(convFilterOne);

                            switch (filter.operation.ToUpper())
                            {
                                // BETWEEN is inclusive at both ends and uses two parameters; the
                                // second has a trailing "2" so its name differs from the first.
                                // filterValue2 is parsed and shifted the same way.
                                case "BETWEEN":
                                    DateTime convFilterTwo;
                                    bool canConvTwo = DateTime.TryParse(filterTwo.ToString(), out convFilterTwo);
                                    if (!canConvTwo)
                                    {
                                        calcWhere += " 'Error' = 'Second Filter field could not be converted to a valid date' AND ";
                                    }
                                    if (canConvTwo) convFilterTwo = convFilterTwo.AddMinutes(-timeZoneOffset);
                                    filter.filterValue2 = DateUtils.GetTimestampSec(convFilterTwo);
                                    calcWhere += tableAlias + ".[" + tStampFld + "] >= " + pNameOne + " AND " + tableAlias + ".[" + tStampFld + "] <= " + pNameTwo;
                                    rtnStmt.paramList.Add(new SqlParams() { paramName = pNameOne, paramValue = filter.filterValue });
                                    rtnStmt.paramList.Add(new SqlParams() { paramName = pNameTwo, paramValue = filter.filterValue2 });
                                    complexFiltersToBeRemoved.Add(filter);
                                    break;
                                // LIKE compares the upper-cased column against the converted
                                // value, upper-cased and wrapped in %. Any other accepted
                                // operation is placed in the SQL as written, with the converted
                                // value as its parameter.
                                case "LIKE":
                                    calcWhere += "UPPER(" + tableAlias + ".[" + tStampFld + "]) " + filter.operation + " " + pNameOne;
                                    rtnStmt.paramList.Add(new SqlParams() { paramName = pNameOne, paramValue = "%" + filter.filterValue.ToString().ToUpper() + "%" });
                                    complexFiltersToBeRemoved.Add(filter);
                                    break;
                                default:
                                    calcWhere += "UPPER(" + tableAlias + ".[" + tStampFld + "]) " + filter.operation + " " + pNameOne;
                                    rtnStmt.paramList.Add(new SqlParams() { paramName = pNameOne, paramValue = filter.filterValue.ToString().ToUpper() });
                                    complexFiltersToBeRemoved.Add(filter);
                                    break;
                            }
                            // After each timestamp filter its own connector is appended: AND or
                            // OR, with anything else becoming empty. For example, connector " or "
                            // gives "... OR ". A trailing connector is stripped after the loop.
                            if (!string.IsNullOrWhiteSpace(calcWhere) && calcWhere != "  AND ")
                            {
                                string connector = (filter.connector ?? "").Trim().ToUpper();
                                if (connector != "AND" && connector != "OR") { connector = ""; }
                                calcWhere += " " + connector + " ";
                            }

                        }
                    }
                }
                catch
                {
                    // Any exception raised while building one filter becomes this exception. The
                    // original is not attached as the inner exception.
                    throw new InvalidOperationException("Filters on " + filter.fieldName + " are not supported at this time.");
                }
            }

            //Remove the processed complex filters
            foreach (var filter in complexFiltersToBeRemoved)
            {
                // Removal waits until after the loop, because changing a collection while foreach
                // is enumerating it throws for the standard .NET collections.
                paging.complexFilters.Remove(filter);
            }

            // Strips one trailing AND or OR with its surrounding whitespace, so "x >= :a AND "
            // becomes "x >= :a ". The fragment is then parenthesised so its internal ORs stay
            // grouped when the caller joins it with AND.
            calcWhere = System.Text.RegularExpressions.Regex.Replace(calcWhere, @"\s+(AND|OR)\s*$", " ");
            if (!string.IsNullOrEmpty(calcWhere)) { calcWhere = " (" + calcWhere + ") "; }
            rtnStmt.Where = calcWhere;

            return rtnStmt;


        }
    }

}
