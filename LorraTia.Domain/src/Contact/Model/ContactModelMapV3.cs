/*
 * Translates between contact model property names and contact table column names, and builds
 * contact queries on top of that translation. Raw string rows are turned into ContactModel
 * objects. Defaults are filled in before a contact is inserted or updated. Select, insert, update
 * and delete statements come from the shared generator classes, each of which receives the same
 * static column map and currentTable. Calculated paging filters are turned into a separate SQL
 * where fragment, and the filters it handles are removed from paging.complexFilters, so later
 * readers of that list see only ordinary column filters.
 */
using LorraTia.Common;
using LorraTia.Common.Models;
using LorraTia.DataAccessLayer.Commands;
using LorraTia.DataAccessLayer.Common;
using LorraTia.DataAccessLayer.Models;
using LorraTia.Domain.User.Model;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace LorraTia.Domain.Contact.Model
{
    public static class ContactModelMapV3
    {
        #region fields/properties
        /// <summary>
        /// Looked up once, when the class is first used. Every statement generator below receives
        /// this value, and the calculated-filter code takes its table alias from it.
        /// </summary>
        public static TableProperties currentTable = TableMap.GetTableMap("Contact");

        /// <summary>
        /// Keys are ContactModel property names and values are column names; several differ, such
        /// as faxphone to phone3 and access to axs. The row reader indexes these entries one by
        /// one, while the generators receive the whole dictionary, so an entry added here reaches
        /// every select, insert, update and delete.
        /// </summary>
        private static Dictionary<string, string> contactModelMapToLorraTiaDB = new Dictionary<string, string>
        {
            { "lastname", "last" },
            { "firstname", "first" },
            { "contactNum", "id" },
            { "uid", "u_id" },    //uniqueID
            { "pk", "pk" },    //primary_key
            { "open", "open" },
            { "contactClass", "class" },
            { "addrLabel1", "label1" },
            { "addrLabel2", "label2" },
            { "addrLabel3", "label3" },
            { "addrLabel4", "label4" },
            { "city", "city" },
            { "state", "state" },
            { "zip", "zip" },
            { "email", "email" },
            { "dayphone", "dayphone" },
            { "evephone", "evephone" },
            { "faxphone", "phone3" },
            { "cellphone", "phone4" },
            { "attorney", "attorney" },
            { "vendorRec", "vendor_rec" },
            { "timeStamp", "time_stamp" },
            { "dear", "dear" },
            { "referredBy", "referredby" },
            { "entry", "entry" },
            { "rateLevel", "ratelevel" },  //number
            { "sendReminder", "sendremind" }, //number
            { "appOperator", "operator" },
            { "access", "axs" },
            { "privateAccess", "prvtaxs" }, //boolean
            { "active", "active" },  //boolean
            { "cpShare", "cpshare" },  //boolean
        };

        /// <summary>
        /// Returns the shared instance itself, not a copy, so a caller that adds to it changes the
        /// mapping for every later call in the process; the object-based mapUpdate and mapInsert
        /// deep-copy it for that reason.
        /// </summary>
        public static Dictionary<string,string> ContactModelMapToLorraTiaDB
        {
            get
            {
                return contactModelMapToLorraTiaDB;
            }
        }

        //if no sort field passed in the SetPagingDefaults will used the defaultSortField which is expected to be the name of
        //the Mapped PrivateLorratiaDB field name.
        private static string defaultSortField = contactModelMapToLorraTiaDB["firstname"];
        #endregion

        #region map from database
        /// <summary> Expect a database table (row) in the form of a list of Dictionary value pairs.. all values assumed to be strings.
        public static List<ContactModel> mapDBToContactModel(List<Dictionary<string, string>> dbFields)
        {
            List<ContactModel> vmList = new List<ContactModel>();
            Dictionary<string, string> map = ContactModelMapToLorraTiaDB;

            // Every row must hold a key for every column read below; a missing column makes the
            // indexer throw KeyNotFoundException, so a select that leaves out any of these columns
            // cannot be mapped.
            foreach (Dictionary<string, string> row in dbFields)
            {
                // Text columns are copied as they are. Numeric, date and boolean columns go
                // through TryParse, and a failed or null value becomes null rather than an error:
                // a pk of "abc" gives null, and bool.TryParse accepts "True" or "false" but not
                // "1". The out variables l, dt and b are reused, which works because each result
                // is used at once in the same initializer.
                var contactModel = new ContactModel()
                {
                    lastname = row[map["lastname"]],
                    firstname = row[map["firstname"]],
                    contactNum = row[map["contactNum"]],
                    uid = row[map["uid"]],
                    pk = long.TryParse(row[map["pk"]], out long l) ? (long?)l : null,
                    contactClass = row[map["contactClass"]],
                    open = DateTime.TryParse(row[map["open"]], out DateTime dt) ? (DateTime?)dt : null,
                    addrLabel1 = row[map["addrLabel1"]],
                    addrLabel2 = row[map["addrLabel2"]],
                    addrLabel3 = row[map["addrLabel3"]],
                    addrLabel4 = row[map["addrLabel4"]],
                    city = row[map["city"]],
                    state = row[map["state"]],
                    zip = row[map["zip"]],
                    email = row[map["email"]],
                    dayphone = row[map["dayphone"]],
                    evephone = row[map["evephone"]],
                    faxphone = row[map["faxphone"]],
                    cellphone = row[map["cellphone"]],
                    attorney = row[map["attorney"]],
                    vendorRec = bool.TryParse(row[map["vendorRec"]], out bool b) ? (bool?)b : null,
                    timeStamp = row[map["timeStamp"]],
                    dear = row[map["dear"]],
                    referredBy = row[map["referredBy"]],
                    entry = DateTime.TryParse(row[map["entry"]], out dt) ? (DateTime?)dt : null,
                    rateLevel = long.TryParse(row[map["rateLevel"]], out l) ? (long?)l : null,
                    sendReminder = long.TryParse(row[map["sendReminder"]], out l) ? (long?)l : null,
                    appOperator = row[map["appOperator"]],
                    access = row[map["access"]],
                    privateAccess = bool.TryParse(row[map["privateAccess"]], out b) ? (bool?)b : null,
                    active = bool.TryParse(row[map["active"]], out b) ? (bool?)b : null,
                    cpShare = bool.TryParse(row[map["cpShare"]], out b) ? (bool?)b : null,
                };

                vmList.Add(contactModel);
            }
            // An empty input list gives an empty result list.
            return vmList;
        }

        /// <summary>
        /// Maps the where clause with the given sqlParams to the contact db
        /// </summary>
        /// <param name="sqlParams"></param>
        /// <param name="where"></param>
        /// <returns></returns>
        public static SelectStmt mapContactModelToDB(List<SqlParams> sqlParams = null, string where = "")
        {
            // The caller's clause is put in parentheses so that an OR inside it cannot bind across
            // the AND added below; where "a=1 OR b=2" and a generated "c=3" give " (a=1 OR b=2)
            // AND  (c=3) ".
            if (!string.IsNullOrWhiteSpace(where))
            {
                where = " (" + where + ") ";
            }

            if (sqlParams != null)
            {
                // The generated clause may come back blank, so both pieces are tested separately
                // before they are joined.
                string whereClause = WhereGenerate.mapGenerateWhereClause(sqlParams, currentTable);

                if (!string.IsNullOrWhiteSpace(whereClause) && !string.IsNullOrWhiteSpace(where))
                    where += " AND ";

                if (!string.IsNullOrWhiteSpace(whereClause))
                    where += " (" + whereClause + ") ";
            }

            // Both where and sqlParams may be empty or null here; when both are, the select
            // carries no filter from this method.
            return SelectGenerate.mapSelect(contactModelMapToLorraTiaDB, currentTable, where, sqlParams);
        }

        //to map the SimpleFilter paging model field names to the V3 database field name
        public static SimpleFilter GetSimpleFilterFieldList()
        {
            // Lists the five model properties that a simple paging filter may search, each one
            // typed AnsiString; the names are map keys, not column names.
            var SFFL = new SimpleFilter();
            SFFL.fieldNameList = new List<SimpleFilter.FilterFields>();
            SFFL.fieldNameList.Add(new SimpleFilter.FilterFields { FieldName = "lastname", FieldType = DbType.AnsiString });
            SFFL.fieldNameList.Add(new SimpleFilter.FilterFields { FieldName = "firstname", FieldType = DbType.AnsiString });
            SFFL.fieldNameList.Add(new SimpleFilter.FilterFields { FieldName = "contactClass", FieldType = DbType.AnsiString });
            SFFL.fieldNameList.Add(new SimpleFilter.FilterFields { FieldName = "contactNum", FieldType = DbType.AnsiString });
            SFFL.fieldNameList.Add(new SimpleFilter.FilterFields { FieldName = "email", FieldType = DbType.AnsiString });

            return SFFL;
        }
        //This takes the incoming name from the calcFields (ex.  "calcOpenDateYYYYMM") and then
        //takes the incoming filterValue - builds the correct SQl to do the search
        //then, must remove the "complexFilter" from the list - otherwise the DataAccess code will try to mae it into a Sql Param
        #endregion
        #region default mapping
        public static void MapContactDefaults(UserViewModel uvm, ContactModel vm)
        {
            // Fills defaults for a new contact. A blank or whitespace uid becomes empty. Only null
            // phones get the empty mask, so an empty string is kept. A missing open or entry date
            // becomes today's local date.
            vm.uid = string.IsNullOrWhiteSpace(vm.uid) ? "" : vm.uid;
            vm.dayphone = vm.dayphone == null ? "(   )   -" : vm.dayphone;
            vm.evephone = vm.evephone == null ? "(   )   -" : vm.evephone;
            vm.faxphone = vm.faxphone == null ? "(   )   -" : vm.faxphone;
            vm.cellphone = vm.cellphone == null ? "(   )   -" : vm.cellphone;
            vm.open = !vm.open.HasValue ? DateTime.Now.Date : vm.open;
            vm.privateAccess = !vm.privateAccess.HasValue ? false : vm.privateAccess;
            vm.vendorRec = !vm.vendorRec.HasValue ? false : vm.vendorRec;
            vm.active = !vm.active.HasValue ? true : vm.active;
            // cpShare is always overwritten from the signed-in user's type, whatever the caller
            // sent, and appOperator below is always taken from the user as well.
            vm.cpShare = uvm.user.calcUserType == "UserClient" ? true : false;
            vm.entry = !vm.entry.HasValue ? DateTime.Now.Date : vm.entry;
            // The timestamp is always refreshed, from the company's database-to-UTC offset, so any
            // incoming value is discarded.
            vm.timeStamp = DateUtils.GetCurrentTimestamp_DBTime(uvm.userCompany.TimeZoneOffset_DbToUTC, 3);
            vm.rateLevel = !vm.rateLevel.HasValue ? (long?)0 : vm.rateLevel;
            vm.sendReminder = !vm.sendReminder.HasValue ? (long?)0 : vm.sendReminder;
            vm.appOperator = uvm.user.appOperator;


        }

        /// <summary>
        /// Fills a modified contact from the stored one in the order new value, then old value,
        /// then constant: vm.active null with old.active false gives false, and both null gives
        /// true. old is dereferenced without a check, so it must not be null.
        /// </summary>
        public static void MapContactDefaults(UserViewModel uvm, ContactModel vm, ContactModel old, bool isPatch)
        {
            vm.dayphone = vm.dayphone ?? old.dayphone ?? "(   )   -";
            vm.evephone = vm.evephone ?? old.evephone ?? "(   )   -";
            vm.faxphone = vm.faxphone ?? old.faxphone ?? "(   )   -";
            vm.cellphone = vm.cellphone ?? old.cellphone ?? "(   )   -";

            // Phones and the timestamp are settled on every call. For a patch, every other field
            // left null stays null.
            vm.timeStamp = DateUtils.GetCurrentTimestamp_DBTime(uvm.userCompany.TimeZoneOffset_DbToUTC, 3);

            if (!isPatch)
            {
                vm.privateAccess = vm.privateAccess ?? old.privateAccess ?? false;
                vm.vendorRec = vm.vendorRec ?? old.vendorRec ?? false;
                vm.active = vm.active ?? old.active ?? true;
                vm.cpShare = uvm.user.calcUserType == "UserClient" ? true : false;
                // Unlike the new-contact overload, entry and open have no today fallback here and
                // stay null if both models lack them.
                vm.entry = vm.entry ?? old.entry;
                vm.open = vm.open ?? old.open;
                vm.rateLevel = vm.rateLevel ?? old.rateLevel ?? 0;
                vm.sendReminder = vm.sendReminder ?? old.sendReminder ?? 0;
                vm.appOperator = uvm.user.appOperator;
            }
        }

        #endregion
        #region map USING the Update/Insert/Delete generator
        /// <summary>
        /// The generator gets both the new and the original model, and locates the row through the
        /// uid property, whose value is passed alongside.
        /// </summary>
        public static UpdateStmt mapUpdate(ContactModel vm, ContactModel origVm)
        {
            return DataAccessLayer.Common.UpdateGenerate.mapUpdate<ContactModel>(vm, origVm, contactModelMapToLorraTiaDB, currentTable, vm.uid, "uid");
        }

        public static InsertStmt mapInsert(ContactModel vm)
        {
            return DataAccessLayer.Common.InsertGenerate.mapInsert<ContactModel>(vm, contactModelMapToLorraTiaDB, currentTable, vm.uid, "uid");
        }

        public static DeleteStmt mapDelete(string uid)
        {
            // Deletion needs only the uid value; no model is involved.
            return DataAccessLayer.Common.DeleteGenerate.mapDelete(contactModelMapToLorraTiaDB, currentTable, uid, "uid");
        }

        /// <summary>
        /// For using Customer Defined Fields defined by user, need to update the ModeltoDBTable
        /// outside of the defined - so what is constant is that it will be called with thVm of the ContactViewModel being updated
        /// So this method will look at the object and then map the fields of the object regardless of the type
        /// </summary>
        /// <param name="vm"></param>
        /// <param name="connectionInfo"></param>
        /// <param name="customFields"></param>
        /// <returns></returns>
        public static UpdateStmt mapUpdate(object vm, ConnectionInfo connectionInfo, Dictionary<string, object> customFields = null)
        {
            // A deep copy keeps custom field names out of the shared map, which other calls keep
            // using.
            var modelFields = ObjectUtils.DeepCopy(contactModelMapToLorraTiaDB);

            if (customFields != null && customFields.Count() > 0)
            {
                foreach (var cf in customFields)
                {
                    // A custom field's key serves as both property and column name. Dictionary.Add
                    // throws ArgumentException when a key repeats an existing entry, such as
                    // "email".
                    modelFields.Add(cf.Key, cf.Key);
                }
            }

            // The dynamic casts let the runtime type of vm choose the generator overload; vm must
            // expose a uid member or the call fails at run time with a binder error.
            return DataAccessLayer.Common.UpdateGenerate.mapPatchUpdate((dynamic)vm, modelFields, currentTable, ((dynamic)vm).uid, "uid");
        }

        public static InsertStmt mapInsert(object vm, ConnectionInfo connectionInfo, Dictionary<string, object> customFields = null)
        {
            var modelFields = ObjectUtils.DeepCopy(contactModelMapToLorraTiaDB);

            if (customFields != null && customFields.Count() > 0)
            {
                foreach (var cf in customFields)
                {
                    modelFields.Add(cf.Key, cf.Key);
                }
            }

            // Same steps as the update above, but the insert generator also receives
            // connectionInfo.
            return DataAccessLayer.Common.InsertGenerate.mapPatchInsert((dynamic)vm, modelFields, currentTable, connectionInfo, ((dynamic)vm).uid, "uid");
        }
        #endregion
        #region calcfields mapping
        /// <summary>
        /// Builds the where fragment for calculated fields and stores it in SQL.Where_CFF, adding
        /// each parameter it uses to SQL.paramList.
        /// </summary>
        public static void processFiltersOnCalcFields(UserViewModel uvm, Paging paging, SelectStmtV3 SQL)
        {
            // With no paging or no complex filters, SQL.Where_CFF is not assigned at all.
            if (paging == null || paging.complexFilters == null)
                return;

            string where = "";
            string tableName = currentTable.DBTableAlias;

            List<LorraTia.Common.Models.complexFilter> filtersToRemove = new List<LorraTia.Common.Models.complexFilter>();
            foreach (var filter in paging.complexFilters)
            {
                // Matches against "FIRST LAST" built from the two columns. Both the column text
                // and the parameter are uppercased, so the match ignores case: filterValue "ann
                // sm" with LIKE gives ":filter_calcFirstNameLastName" = "%ANN SM%", which matches
                // ANN SMITH. filterValue must not be null, as ToString is called on it.
                if (filter.fieldName == "calcFirstNameLastName" && global::LorraTia.Common.Models.pagingHelperUtils.ValidComplexFilterOperations(filter.operation))
                {
                    string filterValue = filter.operation.ToUpper() == "LIKE" ? "%" + filter.filterValue.ToString() + "%" : filter.filterValue.ToString();
                    string paramName = $":filter_{filter.fieldName}";

                    // Name conditions are joined to earlier ones with OR, unless the fragment
                    // already ends with a connector left by a timestamp filter.
                    if (!string.IsNullOrWhiteSpace(where) && !where.TrimEnd().EndsWith(" AND") && !where.TrimEnd().EndsWith(" OR"))
                        where += " OR ";

                    where += $"UPPER({tableName}.[{ContactModelMapToLorraTiaDB["firstname"]}]) + ' ' + UPPER({tableName}.[{ContactModelMapToLorraTiaDB["lastname"]}])  {filter.operation} {paramName}";
                    SQL.paramList.Add(new SqlParams { paramName = paramName, paramValue = filterValue.ToUpper() });

                    //remove this paging filter from the complexFilter as it is not a column in the DB
                    filtersToRemove.Add(filter);
                }

                // Tests both "LAST, FIRST" and "LAST,FIRST" against a single parameter, so
                // "SMITH,ANN" and "SMITH, ANN" both match the same contact.
                if (filter.fieldName == "calcLastNameFirstName" && global::LorraTia.Common.Models.pagingHelperUtils.ValidComplexFilterOperations(filter.operation))
                {
                    string filterValue = filter.operation.ToUpper() == "LIKE" ? "%" + filter.filterValue.ToString() + "%" : filter.filterValue.ToString();
                    string paramName = $":filter_{filter.fieldName}";

                    if (!string.IsNullOrWhiteSpace(where) && !where.TrimEnd().EndsWith(" AND") && !where.TrimEnd().EndsWith(" OR"))
                        where += " OR ";

                    where += $"UPPER({tableName}.[{ContactModelMapToLorraTiaDB["lastname"]}]) + ', ' + UPPER({tableName}.[{ContactModelMapToLorraTiaDB["firstname"]}]) {filter.operation} {paramName} OR ";
                    where += $"UPPER({tableName}.[{ContactModelMapToLorraTiaDB["lastname"]}]) + ',' + UPPER({tableName}.[{ContactModelMapToLorraTiaDB["firstname"]}]) {filter.operation} {paramName} ";

                    SQL.paramList.Add(new SqlParams { paramName = paramName, paramValue = filterValue.ToUpper() });
                    
                    //remove this paging filter from the complexFilter as it is not a column in the DB
                    filtersToRemove.Add(filter);
                }

                                //-- TimeStamp is an 'epoch' time =  seconds from 1/1/1970
                if (filter.fieldName.ToUpper() == "calcTimeStampUTC".ToUpper())
                {
                    // The field name here is compared without regard to case, unlike the two name
                    // filters above, which need the exact spelling.
                    if (global::LorraTia.Common.Models.pagingHelperUtils.ValidComplexFilterOperations(filter.operation))
                    {
                        // Offset in minutes; it is subtracted from each parsed date below to move
                        // the user's local time onto the stored UTC timestamp.
                        int offsetInMinutes = uvm.userCompany.TimeZoneOffset_DbToUTC;

                        if (!string.IsNullOrWhiteSpace(where) && !where.TrimEnd().EndsWith(" AND") && !where.TrimEnd().EndsWith(" OR"))
                            where += " AND ";

                        // The current map always holds timeStamp, so this throws only if that
                        // entry is taken out of the map.
                        if (!ContactModelMapToLorraTiaDB.ContainsKey("timeStamp"))
                        {
                            throw new System.ArgumentException("Time Stamp not found in Entity. ");
                        }

                        string tsField = ContactModelMapToLorraTiaDB["timeStamp"];
                        string paramName = $":filter_{filter.fieldName}";
                        string paramName2 = $":filter_{filter.fieldName}2";
                        object filterValue = filter.filterValue;
                        object filterValue2 = filter.filterValue2;
                        DateTime dt;
                        //since this is still incoming as a datetime format String
                        if (!DateTime.TryParse(filterValue.ToString(), out dt))
                        {
                            where += " 'Error' = 'First Filter field could not be converted to a valid date' AND ";
                        }
                        //Can NOT support seconds filter fields, because we are using the 
                        //setting the current filter to be the UTC equivalent TimeStamp
                        if (dt != DateTime.MinValue)
                            dt = dt.AddMinutes(0 - offsetInMinutes);
                        // When parsing fails, dt is DateTime.MinValue: the 'Error' = '...' text,
                        // which is always false, has already been appended, and no offset is
                        // applied. Otherwise, with an offset of 300, 10:00 becomes 05:00.
                        // filter.filterValue is then overwritten with the epoch seconds.
                        filter.filterValue = DateUtils.GetTimestampSec(dt);

                        switch (filter.operation.ToUpper())
                        {
                            // BETWEEN is inclusive at both ends and needs a non-null filterValue2,
                            // converted the same way as the first value.
                            case "BETWEEN":
                                //Since we are dealing with DateTime fields try to convert to DateTime
                                DateTime dt2;
                                if (!DateTime.TryParse(filterValue2.ToString(), out dt2))
                                {
                                    where += " 'Error' = 'Second Filter field could not be converted to a valid date' AND ";
                                }
                                //Timestamp stored in UTC time, frontend sends date timestamps in User's time zone
                                //so convert the date to UTC using the passed offset
                                if (dt2 != DateTime.MinValue)
                                    dt2 = dt2.AddMinutes(0 - offsetInMinutes);
                                filter.filterValue2 = DateUtils.GetTimestampSec(dt2);

                                where += $"{tableName}.[{tsField}] >= {paramName} AND {tableName}.[{tsField}] <= {paramName2}";
                                SQL.paramList.Add(new SqlParams { paramName = paramName, paramValue = filter.filterValue });
                                SQL.paramList.Add(new SqlParams { paramName = paramName2, paramValue = filter.filterValue2 });

                                //remove this paging filter from the complexFilter as it is not a column in the DB
                                filtersToRemove.Add(filter);
                                break;
                            // LIKE here is a substring match on the textual seconds value:
                            // 1700000000 becomes the parameter "%1700000000%".
                            case "LIKE":
                                where += $"UPPER({tableName}.[{tsField}]) {filter.operation} {paramName}";
                                SQL.paramList.Add(new SqlParams { paramName = paramName, paramValue = "%" + filter.filterValue.ToString().ToUpper() + "%" });
                                //remove this paging filter from the complexFilter as it is not a column in the DB
                                filtersToRemove.Add(filter);
                                break;
                            // Any other accepted operation, such as = or >, compares the column
                            // with the seconds value as uppercase text.
                            default:
                                where += $"UPPER({tableName}.[{tsField}]) {filter.operation} {paramName}";
                                SQL.paramList.Add(new SqlParams { paramName = paramName, paramValue = filter.filterValue.ToString().ToUpper() });
                                //remove this paging filter from the complexFilter as it is not a column in the DB
                                filtersToRemove.Add(filter);
                                break;
                        }

                        // Only AND or OR from the filter are kept; anything else becomes empty.
                        // The connector is appended after this condition so that it joins the next
                        // one.
                        string connector = (filter.connector ?? "").Trim().ToUpper();
                        connector = connector == "AND" || connector == "OR" ? connector : "";

                        if (!string.IsNullOrWhiteSpace(where) && where != "  AND ")  //not a great test but will work
                            where += " " + connector + " ";

                    }
                }
            }
            // Removal waits until after the loop, because removing from a list while it is being
            // enumerated with foreach throws InvalidOperationException.
            foreach (var filter in filtersToRemove)
            {
                paging.complexFilters.Remove(filter);
            }
            // A connector after the last calculated-field condition has nothing to join.
            string trimmedWhere = where.TrimEnd();
            // Strips the connector and keeps the text before the last space: "x >= :p AND x <= :p2
            // AND " becomes "x >= :p AND x <= :p2".
            if (trimmedWhere.EndsWith(" AND") || trimmedWhere.EndsWith(" OR"))
                where = trimmedWhere.Substring(0, trimmedWhere.LastIndexOf(' '));

            if (!string.IsNullOrEmpty(where))
                where = $" ({where}) ";

            // Set even when empty, so an empty Where_CFF means no calculated filter applied.
            SQL.Where_CFF = where;
        }

        #endregion
    }
}
