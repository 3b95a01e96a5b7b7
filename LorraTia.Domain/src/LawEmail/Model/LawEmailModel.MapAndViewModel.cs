/*
 * Translates between LawEmail table rows and LawEmailModel, and builds the select, count, insert,
 * update and delete statements for that table through shared generators. All of these rely on one
 * static map from property names to column names and on the "LawEmail" table properties. Reading
 * goes through mapDBToLawEmailModel, which parses text columns into nullable typed fields. Selects
 * come from a paged web-request overload with a simple filter over four fields, or from a
 * parameter overload that ANDs a raw where with a generated clause. MapLawEmailDefaults fills in
 * blank fields and stamps the user, time and client details onto a model before it is written.
 */
using LorraTia.Common;
using LorraTia.Common.Models;
using LorraTia.Domain.Contact.Model;
using LorraTia.Domain.Matter.Model;
using LorraTia.Domain.User.Model;
using LorraTia.DataAccessLayer.Common;
using LorraTia.DataAccessLayer.Commands;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LorraTia.Domain.LawEmail.Model
{
    public static class LawEmailModelMap
    {
        /// <summary>
        /// Map class fields to database fields
        /// "UID1", "ContactUid"
        /// "UID3", "MatterUid"
        /// </summary> 
        public static Dictionary<string, string> LawEmailModelMapToLorraTiaDB
        {
            get { return lawEmailModelMapToLorraTiaDB; }
        }

        /// <summary>
        /// Any mapped column missing from a row throws KeyNotFoundException. Unparseable dates,
        /// decimals and booleans become null, while pk falls back to 0. bool.TryParse accepts only
        /// "true" or "false" in any case, so a stored "1" becomes null; for example a duration of
        /// "1.5" gives 1.5m and "" gives null.
        /// </summary>
        public static List<LawEmailModel> mapDBToLawEmailModel(List<Dictionary<string, string>> dbFields)
        {
            List<LawEmailModel> lawModelList = new List<LawEmailModel>();

            Dictionary<string, string> mapping = LawEmailModelMapToLorraTiaDB;

            foreach (var row in dbFields)
            {
                // These locals serve as the out targets for every field; each value is read right
                // after its own TryParse within the same expression, so reusing them is harmless.
                decimal d;
                DateTime dt;
                long l;
                bool b;

                LawEmailModel lawModel = new LawEmailModel
                {
                    uid = row[mapping["uid"]],
                    contactUid = row[mapping["contactUid"]],
                    matterUid = row[mapping["matterUid"]],
                    caseNum = row[mapping["caseNum"]],
                    contactNum = row[mapping["contactNum"]],
                    hostId = row[mapping["hostId"]],
                    host = row[mapping["host"]],
                    subject = row[mapping["subject"]],
                    from = row[mapping["from"]],
                    to = row[mapping["to"]],
                    toExtra = row[mapping["toExtra"]],
                    when = DateTime.TryParse(row[mapping["when"]], out dt) ? (DateTime?)dt : null,
                    time = row[mapping["time"]],
                    duration = decimal.TryParse(row[mapping["duration"]], out d) ? (decimal?)d : null,
                    cc = row[mapping["cc"]],
                    bcc = row[mapping["bcc"]],
                    body = row[mapping["body"]],
                    entryDate = DateTime.TryParse(row[mapping["entryDate"]], out dt) ? (DateTime?)dt : null,
                    appOperator = row[mapping["appOperator"]],
                    orgUserId = row[mapping["orgUserId"]],
                    billStatus = row[mapping["billStatus"]],
                    isReplied = bool.TryParse(row[mapping["isReplied"]], out b) ? (bool?)b : null,
                    isForwarded = bool.TryParse(row[mapping["isForwarded"]], out b) ? (bool?)b : null,
                    privateAccessOperator = row[mapping["privateAccessOperator"]],
                    isPrivateAccess = bool.TryParse(row[mapping["isPrivateAccess"]], out b) ? (bool?)b : null,
                    pk = Int64.TryParse(row[mapping["pk"]], out l) ? l : 0,
                    ewAccess = row[mapping["ewAccess"]],
                    cpShare = bool.TryParse(row[mapping["cpShare"]], out b) ? (bool?)b : null,
                    attachment = bool.TryParse(row[mapping["attachment"]], out b) ? (bool?)b : null,
                    note = row[mapping["note"]],
                    timeStamp = row[mapping["timeStamp"]]
                };

                lawModelList.Add(lawModel);
            }

            return lawModelList;
        }

        /// <summary>
        /// Called when processing the Web Request.  Used the IQuery and Filter Class.
        /// </summary>
        /// <param name="where"></param>
        /// <param name="paging"></param>
        /// <returns></returns>
        public static SelectStmt mapLawEmailModelToDB(UserViewModel uvm, string where = "", Paging paging = null)
        {
            // Normalizes a null or whitespace-only where to an empty string before it reaches the
            // generator.
            if (string.IsNullOrWhiteSpace(where)) where = "";

            SelectStmt SQL = new SelectStmt();
            // processFiltersOnCalcFields returns null, so while that holds the merge block below
            // is skipped.
            SelectStmt calcFieldSQL = processFiltersOnCalcFields(uvm, paging);

            //EWA table LawEmail has four fields that that the simple filter should search.
            SimpleFilter inFilter = new SimpleFilter();
            // FieldName takes model property names, which the map turns into columns such as
            // abfrom, abto and casenum.
            inFilter.fieldNameList = new List<SimpleFilter.FilterFields>();
            inFilter.fieldNameList.Add(new SimpleFilter.FilterFields() {FieldName = "subject", FieldType = System.Data.DbType.AnsiString});
            inFilter.fieldNameList.Add(new SimpleFilter.FilterFields() { FieldName = "from", FieldType = System.Data.DbType.AnsiString });
            inFilter.fieldNameList.Add(new SimpleFilter.FilterFields() { FieldName = "to", FieldType = System.Data.DbType.AnsiString });
            inFilter.fieldNameList.Add(new SimpleFilter.FilterFields() { FieldName = "caseNum", FieldType = System.Data.DbType.AnsiString });

            // The default sort column is the one mapped from "when" (abwhen).
            SQL = SelectGenerateWithPaging.mapSelect(lawEmailModelMapToLorraTiaDB, currentTable, defaultSortField, inFilter, where, paging);

            

            // Calculated-field conditions are ANDed onto an existing Where or used on their own.
            // Their parameters are appended so that every placeholder stays bound.
            if (paging != null && calcFieldSQL != null)
            {
                if (!string.IsNullOrEmpty(SQL.Where) && !string.IsNullOrEmpty(calcFieldSQL.Where))
                    SQL.Where += " AND " + calcFieldSQL.Where;
                else if (string.IsNullOrEmpty(SQL.Where) && !string.IsNullOrEmpty(calcFieldSQL.Where))
                    SQL.Where += calcFieldSQL.Where;

                foreach (var param in calcFieldSQL.paramList)
                {
                    SQL.paramList.Add(param);
                }
            }


            return SQL;
        }
        /// <summary>
        /// The raw where and the generated clause are each wrapped in parentheses. For where "a=1"
        /// and a generated "b=2" the result is " (a=1)  AND  (b=2) ".
        /// </summary>
        public static SelectStmt mapLawEmailModelToDB(List<SqlParams> sqlParams = null, string where = "")
        {
            if (!string.IsNullOrWhiteSpace(where))
            {
                where = " (" + where + ") ";
            }

            if (sqlParams != null)
            {
                string filterWhere = WhereGenerate.mapGenerateWhereClause(sqlParams, currentTable);
                if (!string.IsNullOrWhiteSpace(filterWhere) && !string.IsNullOrWhiteSpace(where)) where += " AND ";
                if (!string.IsNullOrWhiteSpace(filterWhere)) where += " (" + filterWhere + ") ";
            }

            SelectStmt SQL = SelectGenerate.mapSelect(lawEmailModelMapToLorraTiaDB, currentTable, where, sqlParams);

            return SQL;
        }

        /// <summary>
        /// Builds condition text for each filter and appends its bound values to SQL.paramList; it
        /// throws ArgumentException for an unknown field or an invalid operation.
        /// </summary>
        private static string processFilter(List<complexFilter> complexFilters, SelectStmt SQL)
        {
            string clause = " ";

            string dbTableAlias = currentTable.DBTableAlias;  //This is for readability only

            foreach (var filter in complexFilters)
            {
                // First filter: a non-empty existing Where makes clause "  AND ", which the next
                // check recognizes and leaves alone. An empty Where leaves clause blank, so no
                // connector is added. For later filters the second check puts AND after the
                // previous condition.
                if (!String.IsNullOrWhiteSpace(SQL.Where)) clause += " AND ";
                if (!String.IsNullOrWhiteSpace(clause) && clause != "  AND ") clause += " AND ";

                // The field must be a model property name, such as "from", not a column name such
                // as "abfrom".
                if (lawEmailModelMapToLorraTiaDB.ContainsKey(filter.fieldName))
                {
                    if (pagingHelperUtils.ValidComplexFilterOperations(filter.operation))
                    {
                        string dbFieldName = lawEmailModelMapToLorraTiaDB[filter.fieldName];
                        // Placeholder names come from the property; for example "subject" gives
                        // ":filter_subject" and ":filter_subject2".
                        string operationValueParam = ":filter_" + filter.fieldName;
                        string operationValue2Param = ":filter_" + filter.fieldName + "2";

                        //"Like" and other operations
                        switch (filter.operation.ToUpper())
                        {
                            case "BETWEEN":
                                // Both bounds must pass ObjectUtils.IsDate. Otherwise the clause
                                // compares two different literals, which is false, so the query
                                // matches no rows instead of failing.
                                if (ObjectUtils.IsDate(filter.filterValue) && ObjectUtils.IsDate(filter.filterValue2))
                                {
                                    clause += $"{dbTableAlias}.[{dbFieldName}] {filter.operation} {operationValueParam}" + " AND " + operationValue2Param;
                                    SQL.paramList.Add(new SqlParams() { paramName = operationValueParam, paramValue = filter.filterValue });
                                    SQL.paramList.Add(new SqlParams() { paramName = operationValue2Param, paramValue = filter.filterValue2 });
                                }
                                else
                                {
                                    clause += " 'Error' = 'Filter field could not be converted to a valid date' ";
                                }
                                break;
                            case "LIKE":
                                // The column and the value are both upper-cased and the value is
                                // wrapped in %, which makes this a case-insensitive contains
                                // match; for example "smith" is bound as "%SMITH%".
                                clause += $"UPPER({dbTableAlias}.[{dbFieldName}]) {filter.operation} {operationValueParam}";
                                SQL.paramList.Add(new SqlParams() { paramName = operationValueParam, paramValue = "%" + filter.filterValue.ToString().ToUpper() + "%" });
                                break;
                            default:
                                //Equal By Default
                                clause += $"UPPER({dbTableAlias}.[{dbFieldName}]) {filter.operation} {operationValueParam}";
                                SQL.paramList.Add(new SqlParams() { paramName = operationValueParam, paramValue = filter.filterValue.ToString().ToUpper() });
                                break;
                        }
                    }
                    else
                    {
                        string responseMsg = "Error: Operation parameter was not valid. " + filter.operation + " ";
                        throw new ArgumentException(responseMsg);
                    }

                }
                else
                {
                    string responseMsg = "Error: Invalid Filter Field. " + filter.fieldName + " ";
                    throw new ArgumentException(responseMsg);
                }

            }

            return clause;
        }

        /// <summary>
        /// Changes the statement it was given in place and returns it, keeping From, Where and
        /// parameters. The caller's paged select therefore becomes a count of all matching rows.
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
        /// Fills only blank fields, except for cpShare, appOperator and timeStamp, which are
        /// overwritten on every call. Client users also have contactUid replaced by their own.
        /// </summary>
        public static void MapLawEmailDefaults(UserViewModel uvm, LawEmailModel vm)
        {
            //MAKE SURE THESE ARE SET BEFORE YOU DO ANYTHING ELSE with the model.
            vm.uid = string.IsNullOrWhiteSpace(vm.uid) ? "" : vm.uid;

            vm.duration = !vm.duration.HasValue ? Decimal.Zero : vm.duration;
            vm.when = !vm.when.HasValue ? DateTime.Now.Date : vm.when;

            var timeNow = DateUtils.mpm24HrTimeMinutesPastMidnight(DateTime.Now.ToString("HH:mm:ss"));
            // PadLeft(4) left-pads with spaces, so "75" becomes "  75". Longer values are left
            // unchanged.
            vm.time = vm.time == null ? timeNow.PadLeft(4) : vm.time.PadLeft(4);
            
            // Whatever value was submitted, cpShare ends up true only for users whose calcUserType
            // is "UserClient".
            vm.cpShare = uvm.user.calcUserType == "UserClient";

            vm.isPrivateAccess = !vm.isPrivateAccess.HasValue ? false : vm.isPrivateAccess;
            vm.isForwarded = !vm.isForwarded.HasValue ? false : vm.isForwarded;
            vm.isReplied = !vm.isReplied.HasValue ? false : vm.isReplied;
            vm.entryDate = !vm.entryDate.HasValue ? DateTime.Now.Date : vm.entryDate;
            vm.ewAccess = vm.ewAccess == null ? "<>" : vm.ewAccess;

            vm.appOperator = uvm.user.appOperator;

            // orgUserId defaults to the operator that was just set, so this line must stay after
            // the appOperator assignment.
            vm.orgUserId = vm.orgUserId == null ? vm.appOperator : vm.orgUserId;

            // The timestamp is regenerated on each call using the company's database-to-UTC
            // offset.
            vm.timeStamp = DateUtils.GetCurrentTimestamp_DBTime(uvm.userCompany.TimeZoneOffset_DbToUTC, 3);

            if (uvm.user.calcUserType == "UserClient")
            {
                UserClient.Service.IManageUserClients manageUserClients = new UserClient.Service.ManageUserClients();
                UserClient.Model.UserClientModel uc = manageUserClients.GetUserClientByLogin(uvm);
                // A client login with no matching client record throws ArgumentException instead
                // of saving without a contact.
                if (uc == null)
                {
                    throw new ArgumentException("User not found.  Account used to create token does not exist as a User Client. " + uvm.user.webUserID);
                }
                //we will always supply the clients UID to the LawEmail table.
                vm.contactUid = uc.contactUid;

                //We cannot validate other contacts with a userClient... we can only see ourselves and everything else should match that.
            }
        }

        public static UpdateStmt mapUpdate(LawEmailModel vm, LawEmailModel origVm)
        {

            // Builds an update from both the new and the original model, with the row identified
            // by vm.uid against the "uid" property.
            UpdateStmt stmt = UpdateGenerate.mapUpdate<LawEmailModel>(vm, origVm, lawEmailModelMapToLorraTiaDB, currentTable, vm.uid, "uid");

            return stmt;
        }
        public static InsertStmt mapInsert(LawEmailModel vm)
        {

            // The row key is vm.uid; after MapLawEmailDefaults a blank uid has become "".
            InsertStmt stmt = InsertGenerate.mapInsert(vm, lawEmailModelMapToLorraTiaDB, currentTable, vm.uid, "uid");

            return stmt;
        }

        public static DeleteStmt mapDelete(string uid)
        {
            DeleteStmt stmt = DeleteGenerate.mapDelete(lawEmailModelMapToLorraTiaDB, currentTable, uid, "uid");

            return stmt;
        }

        /// <summary>
        /// Returns null, so callers get no calculated-field conditions or parameters.
        /// </summary>
        public static SelectStmt processFiltersOnCalcFields(UserViewModel uvm, Paging paging)
        {
            return null;
        }  

        //MAP CLASS FIELDS to DATABASE FIELDS
        static Dictionary<string, string> lawEmailModelMapToLorraTiaDB = new Dictionary<string, string>()
        {
            { "uid", "u_id" },
            { "contactUid", "u_id1" },
            { "matterUid", "u_id3" },
            { "caseNum", "casenum" },
            { "contactNum", "id" },
            { "hostId", "hostid" },
            { "host", "host" },
            { "subject", "subject" },
            { "from", "abfrom" },
            { "to", "abto" },
            { "toExtra", "to_extra" },
            { "when", "abwhen" },
            { "time", "time" },
            { "duration", "duration" },
            { "cc", "cc" },
            { "bcc", "bcc" },
            { "body", "body" },
            { "entryDate", "entry" },
            { "appOperator", "operator" },
            { "orgUserId", "orguserid" },
            { "billStatus", "billstatus" },
            { "isReplied", "replied" },
            { "isForwarded", "forwarded" },
            { "isPrivateAccess", "prvtaxs" },
            { "privateAccessOperator", "axs" },
            { "ewAccess", "ewaxs" },
            { "cpShare", "cpshare" },
            { "pk", "pk" },
            { "attachment", "attachment" },
            { "note", "note" },
            { "timeStamp", "time_stamp"}
        };
        public static TableProperties currentTable = TableMap.GetTableMap("LawEmail");
        /// <summary>
        /// Static initializers run in textual order, so this line needs the map above to exist
        /// already; moved above it, the map would still be null and the type initializer would
        /// throw.
        /// </summary>
        static string defaultSortField = lawEmailModelMapToLorraTiaDB["when"];

    }

    /// <summary>
    /// The constructor creates an empty email and ExtraFields, so a new instance has no null
    /// members.
    /// </summary>
    public class LawEmailViewModel
    {
        public LawEmailModel lawEmail;
        public ExtraFields extraFields;
        public LawEmailViewModel()
        {
            lawEmail = new LawEmailModel();
            extraFields = new ExtraFields();
        }
    }
    
    /// <summary>
    /// The constructor creates empty matter and contact models, so both are non-null on a new
    /// instance.
    /// </summary>
    public class ExtraFields
    {
        public MatterModel matter;
        public ContactModel contact;

        public ExtraFields()
        {
            matter = new MatterModel();
            contact = new ContactModel();
        }

    }




}
