/*
 * Translates between the API's law note field aliases and database column names, and builds the
 * select, count, insert, update and delete statement objects for the LawNote table through the
 * shared generators. The static alias map and table properties are shared by every method, and
 * rows read back are turned into LawNoteModel objects through the same map. Filters on calculated
 * fields (contact names, UTC time stamps, combined date and time) are turned into SQL here and
 * removed from the paging request before the generic paging generator runs, so the paged select
 * overload must call processFiltersOnCalcFields first. The MapLawNoteDefaults overloads fill
 * server-side values before an insert or update.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using LorraTia.Common;
using LorraTia.Common.Models;
using LorraTia.Domain.UserClient.Service;
using LorraTia.DataAccessLayer.Common;
using LorraTia.DataAccessLayer.Commands;
using LorraTia.DataAccessLayer.Models;
using LorraTia.Domain.User.Model;
using LorraTia.Domain.Contact.Model;

namespace LorraTia.Domain.LawNote.Model
{
    /// <summary>
    /// Every member is static, so the alias map and table properties are shared by all callers and
    /// threads.
    /// </summary>
    public static class LawNoteModelMap
    {
        //
        // This is the Alias to Field mapping in the database
        // The Key (Left string) is the Alias used by the Api
        // The Right side string is the field name in the database

        #region Private fields
        private static Dictionary<string, string> lawNoteModelMapToLorraTiaDB = new Dictionary<string, string>
        {
            {"uid", "u_id"},
            {"when", "abwhen"},
            {"time", "time"},
            {"contactNum", "id"},
            {"caseNum", "casenum"},
            {"appOperator", "operator"},
            {"type", "type"},
            {"note", "note"},
            {"billStatus", "billstatus"},
            {"access", "axs"},
            {"privateAccess", "prvtaxs"},
            {"phone", "phone"},
            {"result", "result"},
            {"timeStamp", "time_stamp"},
            {"duration", "duration"},
            {"cpShare", "cpshare"},
            {"contactUid", "u_id1"},
            {"matterUid", "u_id3"},
            {"ewAccess", "ewaxs"},
        };
        #endregion

        #region public fields

        /// <summary>
        /// Returns the shared dictionary itself, not a copy, so any change a caller makes alters
        /// the mapping for every later statement; the dynamic overloads deep-copy it before adding
        /// fields for that reason.
        /// </summary>
        public static Dictionary<string, string> LawNoteModelMapToLorraTiaDB
        {
            get { return lawNoteModelMapToLorraTiaDB; }
        }

        /// <summary>
        /// Resolved once when the class is first used; the table alias it carries is used to
        /// qualify the columns in the calculated-field filters.
        /// </summary>
        public static TableProperties currentTable = TableMap.GetTableMap("LawNote");

        /// <summary>
        /// Static fields initialise in text order, so this lookup works only because the dictionary
        /// is declared above it; it yields the "u_id" column.
        /// </summary>
        private static string defaultSortField = lawNoteModelMapToLorraTiaDB["uid"];

        #endregion

        #region LorraTia Mapping
        // normal mapping - from DB to viewModel

        public static List<LawNoteModel> mapDBToLawNoteModel(List<Dictionary<string, string>> dbFields)
        {
            // Each row must hold every mapped column name, because the indexer throws
            // KeyNotFoundException for a missing key; unparsable dates, numbers and booleans
            // become null instead of failing.
            var returnModels = new List<LawNoteModel>();
            var fieldMap = LawNoteModelMapToLorraTiaDB;

            // build out the model
            foreach (Dictionary<string, string> dict in dbFields)
            {
                // Receive the TryParse outputs; blCpShare is reused for both boolean fields, which
                // works because each TryParse overwrites it before it is read.
                DateTime dtWhen;
                decimal dcDuration;
                bool blCpShare;
                
                // bool.TryParse accepts only "true" or "false" in any letter case, so stored
                // values such as "1" or "Y" leave privateAccess and cpShare null.
                var dbModel = new LawNoteModel
                {
                    uid = dict[fieldMap["uid"]],
                    when = DateTime.TryParse(dict[fieldMap["when"]], out dtWhen) ? dtWhen : (DateTime?)null,
                    time = dict[fieldMap["time"]],
                    contactNum = dict[fieldMap["contactNum"]],
                    caseNum = dict[fieldMap["caseNum"]],
                    appOperator = dict[fieldMap["appOperator"]],
                    type = dict[fieldMap["type"]],
                    note = dict[fieldMap["note"]],
                    billStatus = dict[fieldMap["billStatus"]],
                    access = dict[fieldMap["access"]],
                    privateAccess = bool.TryParse(dict[fieldMap["privateAccess"]], out blCpShare) ? blCpShare : (bool?)null,
                    phone = dict[fieldMap["phone"]],
                    result = dict[fieldMap["result"]],
                    timeStamp = dict[fieldMap["timeStamp"]],
                    duration = decimal.TryParse(dict[fieldMap["duration"]], out dcDuration) ? dcDuration : (decimal?)null,
                    cpShare = bool.TryParse(dict[fieldMap["cpShare"]], out blCpShare) ? blCpShare : (bool?)null,
                    contactUid = dict[fieldMap["contactUid"]],
                    matterUid = dict[fieldMap["matterUid"]],
                    ewAccess = dict[fieldMap["ewAccess"]]
                };
                // This column appears only when the query returned it, so it is copied when
                // present and left unset otherwise.
                if(dict.ContainsKey("calctimeticket_uid"))                
                    dbModel.calcTimeticket_uid = dict["calctimeticket_uid"];

                returnModels.Add(dbModel);
            }
            return returnModels;
        }     
        #endregion

        /// <summary>
        /// A blank or whitespace where clause becomes empty so the generator gets no stray text.
        /// </summary>
        public static SelectStmt mapLawNoteModelToDB(UserViewModel uvm, string where = "", Paging paging = null)
        {
            if (String.IsNullOrWhiteSpace(where))
                where = "";

            var result = new SelectStmt();
            // Must run before mapSelect: it removes the calculated-field filters it handles from
            // paging.complexFilters, so the generic generator never sees field names it cannot map
            // to a column.
            var calcFilters = processFiltersOnCalcFields(uvm, paging); //modifies paging complexfilters..
            // Names the casenum, type and phone columns as ANSI string fields for the paging
            // generator's simple filter.
            var filterFields = new SimpleFilter()
            {
                fieldNameList = new List<SimpleFilter.FilterFields>()
            {
                new SimpleFilter.FilterFields(){FieldName = "casenum", FieldType = DbType.AnsiString},
                new SimpleFilter.FilterFields(){FieldName = "type", FieldType = DbType.AnsiString},
                new SimpleFilter.FilterFields(){FieldName = "phone", FieldType = DbType.AnsiString},
            }
            };
            result = SelectGenerateWithPaging.mapSelect(lawNoteModelMapToLorraTiaDB, currentTable, defaultSortField, filterFields, where, paging);
            // The calculated-field clause is ANDed onto the generated one; for example a generated
            // "x = :a" and a calculated " (y) " give "x = :a AND  (y) ".
            if (paging != null && calcFilters != null) //paging may be null under certain circumstances
            {
                if (!string.IsNullOrEmpty(result.Where) && !string.IsNullOrEmpty(calcFilters.Where))
                    result.Where = result.Where + " AND " + calcFilters.Where;
                else if (string.IsNullOrEmpty(result.Where) && !string.IsNullOrEmpty(calcFilters.Where))
                    result.Where += calcFilters.Where;
                // Its parameters go into the same list, because the merged where text refers to
                // them by name.
                foreach (var item in calcFilters.paramList)
                {
                    result.paramList.Add(item);
                }
            }
            return result;
        }

        /// <summary>
        /// The caller's where is wrapped in parentheses before anything is ANDed to it, so an OR
        /// inside it cannot change how the combined clause groups.
        /// </summary>
        public static SelectStmt mapLawNoteModelToDB(List<SqlParams> sqlParams = null, string where = "")
        {
            if (!String.IsNullOrWhiteSpace(where))
            {
                where = $" ({where}) ";
            }
            if (sqlParams != null)
            {
                // With where "a = 1" and parameters that generate "b = :b", the result is " (a =
                // 1)  AND  (b = :b) "; when only one side exists, no AND is added.
                var tempWhere = WhereGenerate.mapGenerateWhereClause(sqlParams, currentTable);
                if (!String.IsNullOrWhiteSpace(tempWhere) && !String.IsNullOrWhiteSpace(where))
                    where += " AND ";
                if (!String.IsNullOrWhiteSpace(tempWhere))
                    where += $" ({tempWhere}) ";
            }

            return SelectGenerate.mapSelect(lawNoteModelMapToLorraTiaDB, currentTable, where, sqlParams);
        }

        /// <summary>
        /// Changes the statement it is given rather than a copy: the caller's select becomes a
        /// count, and its order, limit and offset are gone after this call.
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
        /// Prepares a new note: the time stamp and the ClientPath flag are always set by the
        /// server, and the other listed fields are filled only where the caller left them null.
        /// </summary>
        public static void MapLawNoteDefaults(UserViewModel uvm, LawNoteModel vm)
        {
            vm.uid = String.IsNullOrWhiteSpace(vm.uid) ? "" : vm.uid;
            // Set on every call, whatever the caller sent, using the company's database-to-UTC
            // offset.
            vm.timeStamp = DateUtils.GetCurrentTimestamp_DBTime(uvm.userCompany.TimeZoneOffset_DbToUTC, 3);
            vm.phone = vm.phone == null ? "(   )   -" : vm.phone;
            vm.duration = vm.duration == null ? 0 : vm.duration;
            // DateTime.Now uses the server's local clock, so the default date and time follow the
            // server and not the company offset used for the time stamp.
            vm.when = vm.when == null ? DateTime.Now.Date : vm.when;
            var currentTime = DateUtils.mpm24HrTimeMinutesPastMidnight(DateTime.Now.ToString("HH:mm:ss"));
            // Both a supplied time and the computed one are left-padded with spaces to four
            // characters, for example "615" becomes " 615"; longer strings are left as they are.
            vm.time = vm.time == null ? currentTime.PadLeft(4) : vm.time.PadLeft(4);
            vm.privateAccess = vm.privateAccess == null ? false : vm.privateAccess;
            vm.type = vm.type == null ? "GENERAL" : vm.type;
            vm.ewAccess = vm.ewAccess == null ? "<>" : vm.ewAccess;
            // Overrides any cpShare the caller sent: true only for a UserClient login, false for
            // everyone else.
            vm.cpShare = uvm.user.calcUserType == "UserClient" ? true : false; //ClientPath Check
            vm.appOperator = vm.appOperator ?? uvm.user.appOperator;

	        // A client login always gets the contact linked to its account, replacing any
	        // contactUid in the request.
	        if(uvm.user.calcUserType == "UserClient")
	        {
		        IManageUserClients userClientService = new LorraTia.Domain.UserClient.Service.ManageUserClients();
		        var userClient = userClientService.GetUserClientByLogin(uvm);
		        if (userClient == null)
		        {
			        // A login that has no matching user client stops the save with
			        // ArgumentException, so no note is written without its contact.
			        throw new ArgumentException("User not found.  Account used to create token does not exist as a User Client. " + uvm.user.webUserID);
		        }
		        vm.contactUid = userClient.contactUid;
	        }
        }

        /// <summary>
        /// Prepares an update against the stored record; old is read for the phone fallback on
        /// every call, so it must not be null even for a patch.
        /// </summary>
        public static void MapLawNoteDefaults(UserViewModel uvm, LawNoteModel vm, LawNoteModel old, bool isPatch)
        {
            vm.timeStamp = DateUtils.GetCurrentTimestamp_DBTime(uvm.userCompany.TimeZoneOffset_DbToUTC, 3);
            // Falls back first to the stored phone and then to the blank phone placeholder used
            // for new notes.
            vm.phone = vm.phone ?? old.phone ?? "(   )   -";

            // A patch changes only the time stamp and phone here; the other fields are left as
            // sent, for the patch generators to handle.
            if (!isPatch)
            {
                // For a full update, fields the request left null take the stored values, so a PUT
                // that omits them does not blank them.
                vm.privateAccess = (vm.privateAccess ?? old.privateAccess) ?? false;
                vm.cpShare = uvm.user.calcUserType == "UserClient" ? true : false; //ClientPath Check
                vm.appOperator = vm.appOperator ?? uvm.user.appOperator;
                vm.ewAccess = vm.ewAccess ?? old.ewAccess ?? "<>";
                vm.caseNum = vm.caseNum ?? old.caseNum;
                vm.contactNum = vm.contactNum ?? old.contactNum;
                vm.when = vm.when != null ? vm.when : old.when;

                // The same user-client rule as for new notes: the contact is forced to the
                // client's own and a missing client throws.
                if (uvm.user.calcUserType == "UserClient")
                {
                    IManageUserClients userClientService = new LorraTia.Domain.UserClient.Service.ManageUserClients();
                    var userClient = userClientService.GetUserClientByLogin(uvm);
                    if (userClient == null)
                    {
                        throw new ArgumentException("User not found.  Account used to create token does not exist as a User Client. " + uvm.user.webUserID);
                    }
                    vm.contactUid = userClient.contactUid;
                }
            }
        }

        public static UpdateStmt mapUpdate(LawNoteModel vm, LawNoteModel origVm)
        {
            // Both the edited and the original model are passed, with vm.uid as the key value
            // matched through the "uid" alias.
            var newProps = UpdateGenerate.mapUpdate(vm, origVm, lawNoteModelMapToLorraTiaDB, currentTable, vm.uid, "uid");

            return newProps;
        }

        public static InsertStmt mapInsert(LawNoteModel vm)
        {
            // The new record's uid is passed as the key under the "uid" alias; the create defaults
            // above set it to "" when it was missing.
            var newProps = InsertGenerate.mapInsert(vm, lawNoteModelMapToLorraTiaDB, currentTable, vm.uid, "uid");

            return newProps;
        }

        /// <summary>
        /// Map Delete statement for the record with the given uid.
        /// </summary>
        /// <param name="uid"></param>
        /// <returns>DeleteStmt</returns>
        public static DeleteStmt mapDelete(string uid)
        {
            // The uid is matched through the "uid" alias, so the statement targets the u_id
            // column.
            var newProps = DeleteGenerate.mapDelete(lawNoteModelMapToLorraTiaDB, currentTable, uid, "uid");
            
            return newProps;
        }
        // ADVANCED !! Map To Map - Make sure to remove added fields or could get unexpected results !! 

        public static UpdateStmt mapUpdate(dynamic vm, ConnectionInfo connectionInfo, Dictionary<string, object> customFields = null)
        {
            // A deep copy keeps the custom fields out of the shared static map; adding them to the
            // original would leak them into every later statement.
            var customFieldMap = ObjectUtils.DeepCopy(lawNoteModelMapToLorraTiaDB);
            if (customFields != null && customFields.Count() > 0)
            {
                // Dictionary.Add throws ArgumentException when a custom field has the same name as
                // an existing alias, such as "note" or "uid". vm is dynamic, so vm.uid is resolved
                // only at run time.
                foreach (var customField in customFields) { customFieldMap.Add(customField.Key, customField.Key); } //to map all new fields, assuming your alias property names are the same as the field name to be converted.
            }
            
            var newProps = UpdateGenerate.mapPatchUpdate(vm, customFieldMap, currentTable, connectionInfo, vm.uid, "uid");
            
            return newProps;
        }

        /// <summary>
        /// Same steps as the dynamic update: the map is copied, custom fields are added as
        /// alias-equals-column entries, and vm.uid supplies the key.
        /// </summary>
        public static InsertStmt mapInsert(dynamic vm, ConnectionInfo connectionInfo, Dictionary<string, object> customFields = null)
        {
            var customFieldMap = ObjectUtils.DeepCopy(lawNoteModelMapToLorraTiaDB);
            if (customFields != null && customFields.Count() > 0)
            {
                foreach (var customField in customFields) { customFieldMap.Add(customField.Key, customField.Key); } //to map all new fields, assuming your alias property names are the same as the field name to be converted.
            }
            
            var newProps = InsertGenerate.mapPatchInsert(vm, customFieldMap, currentTable, connectionInfo, vm.uid, "uid");
            
            return newProps;
        }


        /// <summary>
        /// Returns null when there is nothing to process. Otherwise it returns a statement holding
        /// only a where clause and its parameters, and it changes the caller's paging: handled
        /// filters are removed and date filters get their converted values written back.
        /// </summary>
        public static SelectStmt processFiltersOnCalcFields(UserViewModel uvm, Paging paging)
        {
            // simple checks out of the gate
            if (paging == null || paging.complexFilters == null) return null;

            var result = new SelectStmt();
            string where = "";            
            // Time stamp and when columns are qualified with the note table's alias, and names
            // with the contact table's alias.
            string tableAlias = currentTable.DBTableAlias;
            string nameAlias = ContactModelMap.currentTable.DBTableAlias;
            var nameMap = ContactModelMap.ContactModelMapToLorraTiaDB;
            // Filters are gathered here and removed after the loop, because removing from a list
            // while foreach walks it throws InvalidOperationException.
            var filterToRemove = new List<LorraTia.Common.Models.complexFilter>();
            // Joins a clause onto an earlier one that did not end with its own connector: a name
            // clause with OR, a date clause with AND.
            Func<string, string> joinTo = connector => string.IsNullOrWhiteSpace(where) || where.TrimEnd().EndsWith(" AND") || where.TrimEnd().EndsWith(" OR") ? "" : " " + connector + " ";
            #region Build out additional SQL Where statement from complex filters
            // The joinTo lambda reads where each time it is called, so it always sees the clause
            // built so far.
            foreach (var filter in paging.complexFilters)
            {
                // Only valid operations are turned into SQL; a filter that fails the check stays
                // in paging and is left to the generic generator.
                if (filter.fieldName == "calcFirstNameLastName" && pagingHelperUtils.ValidComplexFilterOperations(filter.operation))
                {
                    // For LIKE the value is wrapped in % wildcards; the value is then uppercased
                    // to match the UPPER() columns, so "Jo" becomes "%JO%".
                    var sqlOperator = filter.operation.ToUpper() == "LIKE" ? "%" + filter.filterValue.ToString() + "%" : filter.filterValue.ToString();
                    // The parameter name is built from the field name alone, for example
                    // ":filter_calcFirstNameLastName".
                    var paramName = ":filter_" + filter.fieldName;

                    // The names are the contact's, read from the contact table the note views join.
                    where += joinTo("OR");
                    where += "concat(UPPER(" + nameAlias + ".[" + nameMap["firstname"] + "]) , ' ' , UPPER(" + nameAlias + ".[" + nameMap["lastname"] + "]))  " + filter.operation + " " + paramName;
                    result.paramList.Add(new SqlParams() { paramName = paramName, paramValue = sqlOperator.ToUpper() });
                    filterToRemove.Add(filter);
                }
                // No connector follows this clause; the next calculated clause supplies one
                // through joinTo.
                if (filter.fieldName == "calcLastNameFirstName" && pagingHelperUtils.ValidComplexFilterOperations(filter.operation))
                {
                    // The one parameter is compared against two forms of the name, "LAST, FIRST"
                    // and "LAST,FIRST"; for example LIKE "smith,jo" becomes "%SMITH,JO%" and
                    // matches the second form.
                    var sqlOperator = filter.operation.ToUpper() == "LIKE" ? "%" + filter.filterValue.ToString() + "%" : filter.filterValue.ToString();
                    var paramName = ":filter_" + filter.fieldName;

                    where += joinTo("OR");
                    where += "concat(UPPER(" + nameAlias + ".[" + nameMap["lastname"] + "]) , ', ' , UPPER(" + nameAlias + ".[" + nameMap["firstname"] + "])) " + filter.operation + " " + paramName + " OR ";
                    where += "concat(UPPER(" + nameAlias + ".[" + nameMap["lastname"] + "]) , ',' , UPPER(" + nameAlias + ".[" + nameMap["firstname"] + "])) " + filter.operation + " " + paramName + " ";

                    result.paramList.Add(new SqlParams() { paramName = paramName, paramValue = sqlOperator.ToUpper() });
                    filterToRemove.Add(filter);
                }
                // Unlike the name filters, the field name here is matched without regard to letter
                // case.
                if (filter.fieldName.ToUpper() == "calcTimeStampUTC".ToUpper())
                {
                    if (pagingHelperUtils.ValidComplexFilterOperations(filter.operation))
                    {
                        where += joinTo("AND");
                        var user = uvm;
                        var timeZoneOffset = user.userCompany.TimeZoneOffset_DbToUTC;
                        string fieldName;
                        if (!lawNoteModelMapToLorraTiaDB.ContainsKey("timeStamp"))
                        {
                            throw new ArgumentException("Time Stamp not found in Entity. ");
                        }

                        fieldName = lawNoteModelMapToLorraTiaDB["timeStamp"];

                        // The count of filters handled so far makes names unique across date
                        // filters: after one name filter, this gives ":filter_calcTimeStampUTC_1",
                        // and its BETWEEN partner is ":filter_calcTimeStampUTC_1_2".
                        var paramName = ":filter_" + filter.fieldName + "_" + filterToRemove.Count;
                        var paramName_2 = paramName + "_2";
                        var filterValue = filter.filterValue;
                        var filterValue2 = filter.filterValue2;
                        DateTime dateTime;
                        // If parsing fails, a comparison between two unequal string literals that
                        // carries the message is ANDed in front, so this clause cannot match, and
                        // the default DateTime is still converted below.
                        var validCheck = DateTime.TryParse(filterValue.ToString(), out dateTime);
                        if (!validCheck)
                        {
                            where += " 'Error' = 'First Filter field could not be converted to a valid date' AND ";
                        }
                        if (validCheck)
                            dateTime = dateTime.AddMinutes(-timeZoneOffset);
                        // The filter's own value is replaced with the converted time stamp, and it
                        // is this value that is bound as the parameter.
                        filter.filterValue = DateUtils.GetTimestampSec(dateTime);

                        switch (filter.operation.ToUpper())
                        {
                            // BETWEEN is inclusive at both ends (>= and <=) and checks and
                            // converts the second value the same way as the first.
                            case "BETWEEN":
                                DateTime dateTime2;
                                var validCheck2 = DateTime.TryParse(filterValue2.ToString(), out dateTime2);
                                if (!validCheck2)
                                {
                                    where += " 'Error' = 'Second Filter field could not be converted to a valid date' AND ";
                                }
                                if (validCheck2)
                                    dateTime2 = dateTime2.AddMinutes(-timeZoneOffset);
                                filter.filterValue2 = DateUtils.GetTimestampSec(dateTime2);
                                where = where + tableAlias + ".[" + fieldName + "]" + " >= " + paramName + " AND " + tableAlias + ".[" + fieldName + "]" + " <= " + paramName_2;
                                result.paramList.Add(new SqlParams() { paramName = paramName, paramValue = filter.filterValue });
                                result.paramList.Add(new SqlParams() { paramName = paramName_2, paramValue = filter.filterValue2 });
                                filterToRemove.Add(filter);
                                break;
                            // For LIKE the converted time stamp is uppercased and wrapped in %
                            // wildcards, and the column is compared through UPPER().
                            case "LIKE":
                                where = where + "UPPER(" + tableAlias + ".[" + fieldName + "]" + ") " + filter.operation + " " + paramName;
                                result.paramList.Add(new SqlParams() { paramName = paramName, paramValue = "%" + filter.filterValue.ToString().ToUpper() + "%" });
                                filterToRemove.Add(filter);
                                break;
                            // Any other valid operation is written as UPPER(column), then the
                            // operation text, then the parameter.
                            default:
                                where = where + "UPPER(" + tableAlias + ".[" + fieldName + "]" + ") " + filter.operation + " " + paramName;
                                result.paramList.Add(new SqlParams() { paramName = paramName, paramValue = filter.filterValue.ToString().ToUpper() });
                                filterToRemove.Add(filter);
                                break;
                        }
                        
                        // The filter's own connector follows the clause; anything other than AND
                        // or OR becomes an empty string, leaving only spaces, so the next clause
                        // adds its own connector through joinTo.
                        if (!string.IsNullOrWhiteSpace(where) && where != "  AND ")
                            where = where + " " + SanitizeConnector(filter.connector) + " ";
                    }
                }
                // The combined when filter needs both the when and time aliases, and throws if
                // either is missing from the map.
                if (filter.fieldName.ToUpper() == "calcWhenDateTimeUTC".ToUpper())
                {
                    if (pagingHelperUtils.ValidComplexFilterOperations(filter.operation))
                    {
                        where += joinTo("AND");
                        var user = uvm;
                        var timeZoneOffset = user.userCompany.TimeZoneOffset_DbToUTC;
                        string fieldName;
                        if (!lawNoteModelMapToLorraTiaDB.ContainsKey("when"))
                        {
                            throw new ArgumentException("When not found in Entity. ");
                        }
                        if (!lawNoteModelMapToLorraTiaDB.ContainsKey("time"))
                        {
                            throw new ArgumentException("Time field not found in Entity. ");
                        }

                        fieldName = lawNoteModelMapToLorraTiaDB["when"];

                        var paramName = ":filter_" + filter.fieldName + "_" + filterToRemove.Count;
                        var paramName_2 = paramName + "_2";
                        var filterValue = filter.filterValue;
                        var filterValue2 = filter.filterValue2;
                        DateTime dateTime;
                        var validCheck = DateTime.TryParse(filterValue.ToString(), out dateTime);
                        if (!validCheck)
                        {
                            where += " 'Error' = 'First Filter field could not be converted to a valid date' AND ";
                        }
                        if (validCheck)
                            dateTime = dateTime.AddMinutes(-timeZoneOffset);
                        // Unlike the time stamp filter, the shifted DateTime itself is bound, not
                        // converted to a time stamp.
                        filter.filterValue = dateTime;

                        switch (filter.operation.ToUpper())
                        {
                            // BETWEEN compares only the when column, without adding the time
                            // column, inclusive at both ends.
                            case "BETWEEN":
                                DateTime dateTime2;
                                var validCheck2 = DateTime.TryParse(filterValue2.ToString(), out dateTime2);
                                if (!validCheck2)
                                {
                                    where += " 'Error' = 'Second Filter field could not be converted to a valid date' AND ";
                                }
                                if (validCheck2)
                                    dateTime2 = dateTime2.AddMinutes(-timeZoneOffset);
                                filter.filterValue2 = dateTime2;
                                where = where + tableAlias + ".[" + fieldName + "]" + " >= " + paramName + " AND " + tableAlias + ".[" + fieldName + "]" + " <= " + paramName_2;
                                result.paramList.Add(new SqlParams() { paramName = paramName, paramValue = filter.filterValue });
                                result.paramList.Add(new SqlParams() { paramName = paramName_2, paramValue = filter.filterValue2 });
                                filterToRemove.Add(filter);
                                break;
                            // LIKE adds only a message comparison that cannot match, binds no
                            // parameter and does not remove the filter, so the filter stays in
                            // paging.
                            case "LIKE":
                                where += " 'Error' = 'LIKE operator not supported for dates' ";
                                break;
                            // Adds the time column, cast to whole minutes, to the when column; a
                            // time of 615 moves the value 615 minutes, to 10:15, before it is
                            // compared.
                            default:
                                where = where + "( abwhen + (CAST([time] AS INTEGER) * interval '1 minute') ) " + filter.operation + " " + paramName;
                                result.paramList.Add(new SqlParams() { paramName = paramName, paramValue = filter.filterValue });
                                filterToRemove.Add(filter);
                                break;
                        }

                        if (!string.IsNullOrWhiteSpace(where) && where != "  AND ")
                            where = where + " " + SanitizeConnector(filter.connector) + " ";
                    }
                }
            }
            #endregion

            //remove all our built filters
            foreach (var filter in filterToRemove)
            {
                // Removing these keeps the paging generator from treating calculated fields as
                // real columns.
                paging.complexFilters.Remove(filter);
            }

            // A trailing connector from the last clause is trimmed: " AND " is five characters and
            // " OR " four.
            if (where.EndsWith(" AND "))
                where = where.Substring(0, where.Length - 5);
            else if (where.EndsWith(" OR "))
                where = where.Substring(0, where.Length - 4);
            // The outer parentheses keep OR clauses grouped when the caller ANDs this clause onto
            // the generated one.
            if (!string.IsNullOrEmpty(where))
                where = " (" + where + ") ";
            
            result.Where = where;
            
            return result;
        }

        /// <summary>
        /// Only the words AND and OR, in any case and with surrounding spaces trimmed, are passed
        /// into the SQL text; null and any other value become an empty string.
        /// </summary>
        private static string SanitizeConnector(string connector)
        {
            var value = (connector ?? "").Trim().ToUpper();
            return value == "AND" || value == "OR" ? value : "";
        }

    }
}
