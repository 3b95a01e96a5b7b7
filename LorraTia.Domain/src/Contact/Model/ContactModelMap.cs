/*
 * Translates between contact records and SQL for the Contact table. One dictionary pairs each
 * model field name with its column, and the read, select, insert, update and delete methods all
 * work from that dictionary plus the table properties loaded once from the table map. Reads turn
 * raw string rows into ContactModel objects column by column. Writes hand the model, the
 * dictionary and the uid key to the generic statement builders. Paged selects first take the
 * computed-field filters out of the paging object, build their own parenthesised WHERE fragment
 * from them, let the generic paged builder handle the rest, and then append the fragment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LorraTia.DataAccessLayer.Common;
using LorraTia.DataAccessLayer.Commands;
using System.Data;
using LorraTia.Common;
using LorraTia.Domain.User.Model;
using LorraTia.Common.Models;
using Newtonsoft.Json;
using LorraTia.DataAccessLayer.Models;

namespace LorraTia.Domain.Contact.Model
{
    public static class ContactModelMap
    {
        /// <summary>
        /// Keys are model field names and values are column names. Every statement builder and the
        /// row reader look fields up here, so a field missing from this map is neither read nor
        /// written by these methods. Static initializers run in textual order, so this must stay
        /// above defaultSortField, which indexes into it.
        /// </summary>
        static Dictionary<string, string> contactModelMapToLorraTiaDB = new Dictionary<string, string>()
        {
       {ContactFields.lastname, "last" },
       {ContactFields.firstname ,"first"},
       {ContactFields.contactNum ,"id"},
       {ContactFields.uid ,"u_id"},
       {ContactFields.pk, "pk" },
       {ContactFields.open, "open" },
       {ContactFields.contactClass ,"class"},
       {ContactFields.addrLabel1 ,"label1"},
       {ContactFields.addrLabel2 ,"label2"},
       {ContactFields.addrLabel3 ,"label3"},
       {ContactFields.addrLabel4 ,"label4"},
       {ContactFields.city ,"city"},
       {ContactFields.state ,"state"},
       {ContactFields.zip ,"zip"},
       {ContactFields.email ,"email"},
       {ContactFields.dayphone, "dayphone" },
       {ContactFields.evephone ,"evephone"},
       {ContactFields.faxphone, "phone3" },
       {ContactFields.cellphone ,"phone4"},
       {ContactFields.attorney ,"attorney"},
       { ContactFields.vendorRec, "vendor_rec" },
       {ContactFields.timeStamp ,"time_stamp"},
       {ContactFields.dear, "dear" },
       { ContactFields.referredBy, "referredby" },
       { ContactFields.entry, "entry" },
        { ContactFields.rateLevel, "ratelevel" },
       {ContactFields.sendReminder ,"sendremind"},
       {ContactFields.appOperator , "operator" },
       { ContactFields.access, "axs" },
       {ContactFields.privateAccess , "prvtaxs" },
       {ContactFields.active ,"active" },
        {ContactFields.cpShare ,"cpshare"},
        };

        /// <summary>
        /// Returns the shared instance, not a copy, so any change a caller makes to it affects
        /// every later mapping in the process.
        /// </summary>
        public static Dictionary<string, string> ContactModelMapToLorraTiaDB
        {
            get { return contactModelMapToLorraTiaDB; }
        }



        /// <summary>
        /// Resolved once, when the class is first used, and shared by every statement built here.
        /// </summary>
        public static TableProperties currentTable = TableMap.GetTableMap("Contact");
        /// <summary>
        /// This resolves to the column mapped to firstname, "first". It is passed to the paged
        /// select builder as the default sort.
        /// </summary>
        static string defaultSortField = contactModelMapToLorraTiaDB[ContactFields.firstname];

        /// <summary>
        /// Each row is indexed by column name through the map, so a row lacking any mapped column
        /// throws KeyNotFoundException. Every text field is copied as it is. Numeric, boolean and
        /// date columns go through TryParse, and any text that does not parse becomes null instead
        /// of failing. For example, pk "42" gives 42 and pk "" gives null. bool.TryParse accepts
        /// only "true" or "false" in any case, so an active value of "1" gives null.
        /// </summary>
        public static List<ContactModel> mapDBToContactModel(List<Dictionary<string, string>> dbFields)
        {


            var returnList = new List<ContactModel>();
            var modeltoDB = contactModelMapToLorraTiaDB;

            foreach (var row in dbFields)
            {
                // These scratch variables are shared by every TryParse in the initializer below.
                // That works because each result is copied out right after its parse succeeds.
                DateTime tempDate;
                Boolean tempBool;
                long tempLong;
                var returnVal = new ContactModel
                {
                    lastname = row[modeltoDB[ContactFields.lastname]],
                    firstname = row[modeltoDB[ContactFields.firstname]],
                    contactNum = row[modeltoDB[ContactFields.contactNum]],
                    uid = row[modeltoDB[ContactFields.uid]],
                    pk = long.TryParse(row[modeltoDB[ContactFields.pk]], out tempLong) ? (long?)tempLong : null,
                    contactClass = row[modeltoDB[ContactFields.contactClass]],
                    open = DateTime.TryParse(row[modeltoDB[ContactFields.open]], out tempDate)? (DateTime?)tempDate:null,
                    addrLabel1 = row[modeltoDB[ContactFields.addrLabel1]],
                    addrLabel2 = row[modeltoDB[ContactFields.addrLabel2]],
                    addrLabel3 = row[modeltoDB[ContactFields.addrLabel3]],
                    addrLabel4 = row[modeltoDB[ContactFields.addrLabel4]],
                    city = row[modeltoDB[ContactFields.city]],
                    state = row[modeltoDB[ContactFields.state]],
                    zip = row[modeltoDB[ContactFields.zip]],
                    email = row[modeltoDB[ContactFields.email]],
                    dayphone = row[modeltoDB[ContactFields.dayphone]],
                    evephone = row[modeltoDB[ContactFields.evephone]],
                    faxphone = row[modeltoDB[ContactFields.faxphone]],
                    cellphone = row[modeltoDB[ContactFields.cellphone]],
                    attorney = row[modeltoDB[ContactFields.attorney]],
                    vendorRec = bool.TryParse(row[modeltoDB[ContactFields.vendorRec]], out tempBool) ? (bool?)tempBool : null,
                    timeStamp = row[modeltoDB[ContactFields.timeStamp]],
                    dear = row[modeltoDB[ContactFields.dear]],
                    referredBy = row[modeltoDB[ContactFields.referredBy]],
                    entry = DateTime.TryParse(row[modeltoDB[ContactFields.entry]], out tempDate) ? (DateTime?)tempDate : null,
                    rateLevel = long.TryParse(row[modeltoDB[ContactFields.rateLevel]], out tempLong) ? (long?)tempLong : null,
                    sendReminder = long.TryParse(row[modeltoDB[ContactFields.sendReminder]], out tempLong) ? (long?)tempLong : null,
                    appOperator = row[modeltoDB[ContactFields.appOperator]],
                    access = row[modeltoDB[ContactFields.access]],
                    privateAccess = bool.TryParse(row[modeltoDB[ContactFields.privateAccess]], out tempBool) ? (bool?)tempBool : null,
                    active = bool.TryParse(row[modeltoDB[ContactFields.active]], out tempBool) ? (bool?)tempBool : null,
                    cpShare = bool.TryParse(row[modeltoDB[ContactFields.cpShare]], out tempBool) ? (bool?)tempBool : null,


                };


                returnList.Add(returnVal);



            }
            return returnList;
        }

        /// <summary>
        /// Builds the paged list query. Order matters here: processFiltersOnCalcFields runs first
        /// and removes the computed-name and timestamp filters it handles from
        /// paging.complexFilters. As a result, mapSelect below receives only the remaining filters
        /// and also gets the caller's where text and the five quick-search fields.
        /// </summary>
        public static SelectStmt mapContactModelToDB(UserViewModel uvm, string where = "", Paging paging = null)
        {
            // Turns a null or whitespace-only where into an empty string before it reaches the
            // builder.
            if (String.IsNullOrWhiteSpace(where)) where = "";
            var returnVal = new SelectStmt();
            // This returns null when paging or its complex filters are null. The merge below
            // checks for that null.
            var extraWhere = processFiltersOnCalcFields(uvm, paging);

            // Lastname, firstname, class, id and email are the fields offered to the simple
            // filter, each typed as an ANSI string.
            SimpleFilter simpleFilter = new SimpleFilter();

            simpleFilter.fieldNameList = new List<SimpleFilter.FilterFields>();
            simpleFilter.fieldNameList.Add(new SimpleFilter.FilterFields() { FieldName = ContactFields.lastname, FieldType = DbType.AnsiString });
            simpleFilter.fieldNameList.Add(new SimpleFilter.FilterFields() { FieldName = ContactFields.firstname, FieldType = DbType.AnsiString });
            simpleFilter.fieldNameList.Add(new SimpleFilter.FilterFields() { FieldName = ContactFields.contactClass, FieldType = DbType.AnsiString });
            simpleFilter.fieldNameList.Add(new SimpleFilter.FilterFields() { FieldName = ContactFields.contactNum, FieldType = DbType.AnsiString });
            simpleFilter.fieldNameList.Add(new SimpleFilter.FilterFields() { FieldName = ContactFields.email, FieldType = DbType.AnsiString });

            returnVal = SelectGenerateWithPaging.mapSelect(contactModelMapToLorraTiaDB, currentTable, defaultSortField, simpleFilter, where, paging);

            // The computed-field fragment is joined with AND when the builder already produced a
            // WHERE. It is used on its own when the builder produced none. Its parameters are
            // copied over in either case, so the placeholders in the merged text still have
            // values.
            if (paging != null && extraWhere != null)
            {
                    if (!String.IsNullOrEmpty(returnVal.Where) && !String.IsNullOrEmpty(extraWhere.Where))
                        returnVal.Where = returnVal.Where + " AND " + extraWhere.Where;
                    else if (String.IsNullOrEmpty(returnVal.Where) && !String.IsNullOrEmpty(extraWhere.Where))
                        returnVal.Where += extraWhere.Where;

                    foreach (var sqlPArams in extraWhere.paramList)
                    {
                        returnVal.paramList.Add(sqlPArams);
                    }
            }


            return returnVal;
        }
        // This gets called with Filters for joined columns or if a non-joined column needs a join to the Contact table
        public static SelectStmt mapContactModelToDB(List<SqlParams> sqlParams = null, string where = "")
        {
            //Add the paranteses in just in case this is complex where clause
            if (!String.IsNullOrWhiteSpace(where))
            {
                where = " (" + where + ") ";
            }

            if (sqlParams != null)
            {

                // The generated clause is built from the same parameter list that is passed to
                // mapSelect below along with the combined text.
                var whereClause = WhereGenerate.mapGenerateWhereClause(sqlParams, currentTable);
                if (!String.IsNullOrWhiteSpace(whereClause) && !String.IsNullOrWhiteSpace(where))
                    where += " AND ";
                if (!String.IsNullOrWhiteSpace(whereClause))
                    where += " (" + whereClause + ") ";

            }

            var returnVal = SelectGenerate.mapSelect(contactModelMapToLorraTiaDB, currentTable, where, sqlParams);

            return returnVal;

        }

        /// <summary>
        /// Used for a new contact. Each unset value gets a fixed default: a null phone becomes the
        /// empty mask "(   )   -", while an empty but non-null phone is kept. A null open or entry
        /// date becomes today's local date at midnight. cpShare, timeStamp and appOperator are
        /// always overwritten from the current user, whatever the model held.
        /// </summary>
        public static void MapContactDefaults(UserViewModel uvm, ContactModel vm)
        {
            // A null, empty or whitespace-only uid is stored as an empty string.
            vm.uid = String.IsNullOrWhiteSpace(vm.uid) ? "" : vm.uid;
            vm.dayphone = vm.dayphone == null ? "(   )   -" : vm.dayphone;
            vm.evephone = vm.evephone == null ? "(   )   -" : vm.evephone;
            vm.faxphone = vm.faxphone == null ? "(   )   -" : vm.faxphone;
            vm.cellphone = vm.cellphone == null ? "(   )   -" : vm.cellphone;
            vm.open = vm.open == null ? DateTime.Now.Date : vm.open;
            vm.privateAccess = vm.privateAccess == null ? false : vm.privateAccess;
            vm.vendorRec = vm.vendorRec == null ? false : vm.vendorRec;
            vm.active = vm.active == null ? true : vm.active;
            // True only when the current user's computed type is UserClient. Any value already on
            // the model is replaced.
            vm.cpShare = uvm.user.calcUserType == DropDownList.UserType.UserClient;
            vm.entry = vm.entry == null ? DateTime.Now.Date : vm.entry;
            // Stamps the current time shifted by the company's DB-to-UTC offset, so the stored
            // timestamp follows database time rather than the server clock.
            vm.timeStamp = DateUtils.GetCurrentTimestamp_DBTime(uvm.userCompany.TimeZoneOffset_DbToUTC, 1);
            vm.rateLevel = vm.rateLevel == null ? 0 : vm.rateLevel;
            vm.sendReminder = vm.sendReminder == null ? 0 : vm.sendReminder;
            vm.appOperator = uvm.user.appOperator;



        }

        /// <summary>
        /// Used when saving over an existing contact. Each field takes the incoming value first,
        /// then the stored value in old, then a fixed default. For example, a null incoming
        /// dayphone over a stored "(555) 111-2222" keeps the stored number. old is read only where
        /// the incoming value is null.
        /// </summary>
        public static void MapContactDefaults(UserViewModel uvm, ContactModel vm, ContactModel old, bool isPatch)
        {
            vm.dayphone = vm.dayphone ?? old.dayphone ?? "(   )   -";
            vm.evephone = vm.evephone ?? old.evephone ?? "(   )   -";
            vm.faxphone = vm.faxphone ?? old.faxphone ?? "(   )   -";
            vm.cellphone = vm.cellphone ?? old.cellphone ?? "(   )   -";
            // The timestamp is refreshed on every save, patch or not.
            vm.timeStamp = DateUtils.GetCurrentTimestamp_DBTime(uvm.userCompany.TimeZoneOffset_DbToUTC, 1);
            // For a patch, the fields below are left exactly as sent, so an absent value stays
            // null. Only the phones and the timestamp above are filled in.
            if (!isPatch)
            {
                vm.privateAccess = vm.privateAccess ?? old.privateAccess ?? false;
                vm.vendorRec = vm.vendorRec ?? old.vendorRec ?? false;
                vm.active = vm.active ?? old.active ?? true;
                vm.cpShare = uvm.user.calcUserType == DropDownList.UserType.UserClient;
                // Entry and open have no fixed default here, so they stay null when both the
                // incoming and the stored values are null.
                vm.entry = vm.entry ?? old.entry;
                vm.open = vm.open ?? old.open;
                vm.rateLevel = vm.rateLevel ?? old.rateLevel ?? 0;
                vm.sendReminder = vm.sendReminder ?? old.sendReminder ?? 0;
                vm.appOperator = uvm.user.appOperator;

            }
        }

        public static UpdateStmt mapUpdate(ContactModel vm, ContactModel origVm)
        {
            // The row to change is identified by vm.uid against the uid field. origVm goes to the
            // builder alongside vm.
            var returnUpdate = UpdateGenerate.mapUpdate<ContactModel>(vm, origVm, contactModelMapToLorraTiaDB, currentTable, vm.uid, ContactFields.uid);

            return returnUpdate;
        }
        public static InsertStmt mapInsert(ContactModel vm)
        {
            // The new row is keyed by vm.uid, so a uid should be set first, for example by
            // MapContactDefaults, which turns a missing uid into "".
            var returnInsert = InsertGenerate.mapInsert<ContactModel>(vm, contactModelMapToLorraTiaDB, currentTable, vm.uid, ContactFields.uid);

            return returnInsert;
        }

        public static DeleteStmt mapDelete(string uid)
        {

            // Builds the delete for the row whose uid column equals the given uid.
            var returnDelete = DeleteGenerate.mapDelete(contactModelMapToLorraTiaDB, currentTable, uid, ContactFields.uid);

            return returnDelete;
        }

        /// <summary>
        /// Works on any object that has a uid member. That member is read through dynamic binding,
        /// so an object without one fails at run time.
        /// </summary>
        public static UpdateStmt mapUpdate(object vm, ConnectionInfo connectionInfo, Dictionary<string, object> customFields = null)
        {
            // The map is deep-copied so that the custom fields added for this call never enter the
            // shared static dictionary.
            var tempContactMap = ObjectUtils.DeepCopy<Dictionary<string, string>>(contactModelMapToLorraTiaDB);


            if (customFields != null && customFields.Count() > 0)
            {
                foreach (var field in customFields)
                {
                    // Each custom field name serves as both the model name and the column name,
                    // and only the keys are used. If a name equals an existing map key,
                    // Dictionary.Add throws ArgumentException.
                    tempContactMap.Add(field.Key, field.Key);
                }
            }
            return UpdateGenerate.mapPatchUpdate(vm, tempContactMap, currentTable, connectionInfo, ((dynamic)vm).uid, ContactFields.uid);
        }

        public static InsertStmt mapInsert(object vm, ConnectionInfo connectionInfo, Dictionary<string, object> customFields = null)
        {
            // This copies the map for the same reason as the patch update, so per-call custom
            // fields stay out of the shared dictionary.
            var tempContactMap = ObjectUtils.DeepCopy<Dictionary<string, string>>(contactModelMapToLorraTiaDB);


            if (customFields != null && customFields.Count() > 0)
            {
                foreach (var field in customFields)
                {
                    tempContactMap.Add(field.Key, field.Key);
                }
            }
            return InsertGenerate.mapPatchInsert(vm, tempContactMap, currentTable, connectionInfo, ((dynamic)vm).uid, ContactFields.uid);
        }
        /// <summary>
        /// Builds one WHERE group for the computed filters. These are the combined first-last name,
        /// the combined last-first name, and the timestamp given in UTC. Each handled filter is
        /// taken out of the caller's paging.complexFilters. Timestamp filters also have their
        /// filterValue and filterValue2 replaced with converted database timestamps, so this method
        /// changes its input. Filters whose operation fails the validity check are left in the list
        /// untouched.
        /// </summary>
        public static SelectStmt processFiltersOnCalcFields(UserViewModel uvm, Paging paging )
        {
            if (paging == null || paging.complexFilters == null) return null;

            SelectStmt returnVal = new SelectStmt();

            var wherePart = "";
            var contactTableAlias = currentTable.DBTableAlias;

            // Handled filters are collected here and removed after the loop, because removing from
            // a list during its own foreach throws InvalidOperationException.
            var removeFilters = new List<complexFilter>();
            // Set only after a timestamp filter and cleared by each name filter. A null or blank
            // value means the next condition uses its default connector.
            string pendingConnector = null;

            foreach (var cf in paging.complexFilters)
            {
                //Process Filer for First Name Last Name Combo
                if (cf.fieldName == ContactFields.calcFirstNameLastName && pagingHelperUtils.ValidComplexFilterOperations(cf.operation))
                {
                    // For LIKE, the value is wrapped as a contains-match and then upper-cased with
                    // the column side. For example, "jo" becomes "%JO%", which matches the
                    // combined "JOHN SMITH".
                    string filterValue = cf.operation.ToUpper() == "LIKE" ? "%" + cf.filterValue.ToString() + "%" : cf.filterValue.ToString();
                    string operation = " " + cf.operation + " ";
                    var paramName = ":filter_" + cf.fieldName;

                    // A timestamp condition before it is joined with its own connector, another
                    // combined-name condition with OR.
                    if (!String.IsNullOrWhiteSpace(wherePart)) wherePart += " " + (String.IsNullOrWhiteSpace(pendingConnector) ? "OR" : pendingConnector) + " ";
                    pendingConnector = null;

                    // Compares the upper-cased first name, a space and the upper-cased last name
                    // as one string.
                    wherePart += "concat(UPPER(" + contactTableAlias + ".[" + ContactModelMapToLorraTiaDB[ContactFields.firstname] + "]) , ' ' , UPPER(" + contactTableAlias + ".[" + ContactModelMapToLorraTiaDB[ContactFields.lastname] + "]))  " + operation + " " + paramName;
                    returnVal.paramList.Add(new SqlParams() { paramName = paramName, paramValue = filterValue.ToUpper() });
                    removeFilters.Add(cf);
                }



                if (cf.fieldName == ContactFields.calcLastNameFirstName && pagingHelperUtils.ValidComplexFilterOperations(cf.operation))
                {
                    string filterValue = cf.operation.ToUpper() == "LIKE" ? "%" + cf.filterValue.ToString() + "%" : cf.filterValue.ToString();
                    string operation = " " + cf.operation + " ";
                    var paramName = ":filter_" + cf.fieldName;


                    // Joins this condition to the first/last one with OR, so a row that matches
                    // either combined-name form passes. After a timestamp condition its connector
                    // is used.
                    if (!String.IsNullOrWhiteSpace(wherePart)) wherePart += " " + (String.IsNullOrWhiteSpace(pendingConnector) ? "OR" : pendingConnector) + " ";
                    pendingConnector = null;

                    // The same parameter is tested against both "LAST, FIRST" and "LAST,FIRST", so
                    // "SMITH,JOHN" and "SMITH, JOHN" both match with =. Only one parameter is
                    // added, because both comparisons share the same placeholder.
                    wherePart += "concat(UPPER(" + contactTableAlias + ".[" + ContactModelMapToLorraTiaDB[ContactFields.lastname] + "]) , ', ' , UPPER(" + contactTableAlias + ".[" + ContactModelMapToLorraTiaDB[ContactFields.firstname] + "])) " + operation + " " + paramName + " OR ";
                    wherePart += "concat(UPPER(" + contactTableAlias + ".[" + ContactModelMapToLorraTiaDB[ContactFields.lastname] + "]) , ',' , UPPER(" + contactTableAlias + ".[" + ContactModelMapToLorraTiaDB[ContactFields.firstname] + "])) " + operation + " " + paramName + " ";
                    returnVal.paramList.Add(new SqlParams() { paramName = paramName, paramValue = filterValue.ToUpper() });
                    removeFilters.Add(cf);

                }

                // Unlike the name filters, this field name is compared without regard to case.
                if (cf.fieldName.ToUpper() == ContactFields.calcTimeStampUTC.ToUpper())
                {
                    if (pagingHelperUtils.ValidComplexFilterOperations(cf.operation))
                    {
                        // By default a timestamp condition joins the earlier ones with AND.
                        if (!String.IsNullOrWhiteSpace(wherePart)) wherePart += " " + (String.IsNullOrWhiteSpace(pendingConnector) ? "AND" : pendingConnector) + " ";

                        int timeOffset = uvm.userCompany.TimeZoneOffset_DbToUTC;
                        //check model contains field and mapping is in db
                        if (!ContactModelMapToLorraTiaDB.ContainsKey(ContactFields.timeStamp))
                        {
                            throw new ArgumentException("Time Stamp not found in Entity. ");
                        }

                        var dbField = ContactModelMapToLorraTiaDB[ContactFields.timeStamp];
                        var param1Name = ":filter_" + cf.fieldName;
                        var param2Name = ":filter_" + cf.fieldName + "2";

                        /* The Filters come in with the timezones uncorreted UTC we need to convert it to DB so we need to subtract the minutes from filter for join
                        */
                        var fv1 = cf.filterValue;
                        var fv2 = cf.filterValue2;

                        DateTime tempDate;

                        //Validate that both filter values are DateTimes
                        var worked = DateTime.TryParse(fv1.ToString(), out tempDate);

                        //If they do not convert to date return invalid filter
                        if (!worked)
                        {
                            // The literal comparison is never true, and it is joined to the
                            // timestamp condition that follows by AND, so that condition matches
                            // nothing.
                            wherePart += " 'Error' = 'First Filter field could not be converted to a valid date' AND ";

                        }

                        // Example: with an offset of 300, a filter time of 10:00 becomes 05:00.
                        // When parsing fails, tempDate holds DateTime.MinValue, and that value is
                        // still converted below.
                        if (worked) tempDate = tempDate.AddMinutes(-timeOffset);

                        cf.filterValue = DateUtils.GetTimestampSec(tempDate);


                        switch (cf.operation.ToUpper())
                        {
                            // BETWEEN becomes an inclusive range of two comparisons, with both
                            // converted timestamps bound as parameters.
                            case "BETWEEN":
                                worked = DateTime.TryParse(fv2.ToString(), out tempDate);
                                //If they do not convert to date return invalid filter
                                if (!worked)
                                {
                                    wherePart += " 'Error' = 'Second Filter field could not be converted to a valid date' AND ";

                                }


                                if (worked) tempDate = tempDate.AddMinutes(-timeOffset);
                                cf.filterValue2 = DateUtils.GetTimestampSec(tempDate);

                                wherePart += contactTableAlias + "." + dbField + " >= " + param1Name +
                                    " AND " + contactTableAlias + "." + dbField + " <= " + param2Name;
                                returnVal.paramList.Add(new SqlParams() { paramName = param1Name, paramValue = cf.filterValue });
                                returnVal.paramList.Add(new SqlParams() { paramName = param2Name, paramValue = cf.filterValue2 });
                                removeFilters.Add(cf);
                                break;

                            // LIKE compares the upper-cased column with the converted value, which
                            // is wrapped in % on both sides.
                            case "LIKE":
                                wherePart += "UPPER(" + contactTableAlias + ".[" + dbField + "]) " + cf.operation + " " + param1Name;
                                returnVal.paramList.Add(new SqlParams() { paramName = param1Name, paramValue = "%" + cf.filterValue.ToString().ToUpper() + "%" });
                                removeFilters.Add(cf);
                                break;

                            // Any other valid operation compares the upper-cased column directly
                            // with the upper-cased converted value.
                            default:
                                wherePart += "UPPER(" + contactTableAlias + ".[" + dbField + "]) " + cf.operation + " " + param1Name;
                                returnVal.paramList.Add(new SqlParams() { paramName = param1Name, paramValue = cf.filterValue.ToString().ToUpper() });
                                removeFilters.Add(cf);
                                break;
                        }


                        // Keeps the filter's own connector, so the next timestamp filter is
                        // joined with AND or OR as the caller asked.
                        pendingConnector = connectorSql(cf.connector);
                    }

                }

            }

            foreach (var cf in removeFilters)
            {
                paging.complexFilters.Remove(cf);
            }

            // The whole group is wrapped so that the caller's AND applies to all of it. An empty
            // result stays empty, which the caller treats as no extra filter.
            if (!String.IsNullOrEmpty(wherePart)) wherePart = " (" + wherePart + ") ";

            returnVal.Where = wherePart;



            return returnVal;
        }

        /// <summary>
        /// Normalises a filter connector. A null or blank connector is returned as it is, so the
        /// default connector applies. " and " becomes "AND". Any word other than AND or OR throws,
        /// after the condition for that filter has already been built.
        /// </summary>
        private static string connectorSql(string connector)
        {
            if (String.IsNullOrWhiteSpace(connector)) return connector;
            var upper = connector.Trim().ToUpper();
            if (upper == "AND" || upper == "OR") return upper;
            throw new ArgumentException("Invalid filter connector. ");
        }
    }
}
