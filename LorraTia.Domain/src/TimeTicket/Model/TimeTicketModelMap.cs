/*
 * Translates between time ticket models and the time ticket table. A static map from model
 * property names to column names drives this: rows read as column-to-string dictionaries become
 * typed models, and the same map feeds the select, insert, update and patch generators along with
 * the table settings in currentTable. Two default routines fill null model fields before writing,
 * one from fixed values and one from the stored record. A filter routine pulls timestamp filters
 * out of a paging request and turns them into a separate parameterized where clause.
 */
using LorraTia.DataAccessLayer.Common;
using LorraTia.Domain.Common;
using LorraTia.Domain.Matter.Service;
using System;
using System.Collections.Generic;
using System.Linq;
using LorraTia.Common;
using LorraTia.Common.Models;
using LorraTia.DataAccessLayer.Commands;
using Newtonsoft.Json;
using LorraTia.Domain.User.Model;
using LorraTia.Domain.TimeTicket.Service;
using System.Net.Http;
using LorraTia.Domain.TimeTicketInactive.Model;
using LorraTia.DataAccessLayer.Models;
using LorraTia.Domain.User.Service;
using LorraTia.Domain.ActivityCode.Service;
namespace LorraTia.Domain.TimeTicket.Model
{
    public static class TimeTicketModelMap
    {
        /// <summary>
        /// Keys are model property names and values are column names; each pair is used both when
        /// reading rows and when generating SQL. calcTimeStampUTC is stored in the utcmodifieddate
        /// column.
        /// </summary>
        private static Dictionary<string, string> timeTicketModelMapToLorraTiaDB = new Dictionary<string, string>()
        {
            {"uid", "unique_identifier"},
            {"ticketNum", "ticket_number"},
            {"timeKeeper", "timekeeper"},
            {"date", "date"},
            {"hours", "hours"},
            {"type", "type"},
            {"taskCode", "task_code"},
            {"billingStatus", "billing_status"},
            {"taxStatus", "tax_status"},
            {"invoiceNum", "invoice_number"},
            {"flatRateAmount", "flat_rate_amount"},
            {"text", "text"},
            {"onHold", "on_hold"},
            {"nonBillableHours", "nonbillable_hours"},
            {"activityCode", "activity_code"},
            {"clientNum", "client_number"},
            {"matterNum", "matter_number"},
            {"abdb_uid", "abdb_uid"},
            {"masterMatterNum", "master_matter_number"},
            {"transID", "transid"},
            {"calcTimeStampUTC", "utcmodifieddate"},
        };

        /// <summary>
        /// Returns the shared dictionary itself, not a copy, so anything added through it changes
        /// the map for every caller; the dynamic update and insert below copy it first.
        /// </summary>
        public static Dictionary<string, string> TimeTicketModelMapToLorraTiaDB
        {
            get { return TimeTicketModelMap.timeTicketModelMapToLorraTiaDB; }
        }

        /// <summary>
        /// Table settings are looked up once, when the class is first used, and reused for table
        /// name, alias and where generation.
        /// </summary>
        public static TableProperties currentTable = TableMap.GetTableMap("TimeTicket");

        /// <summary>
        /// Each input row is keyed by column name; a missing key makes the indexer throw
        /// KeyNotFoundException, so every mapped column plus calctimestamplocal must be present in
        /// every row.
        /// </summary>
        public static List<TimeTicketModel> mapDBToTimeTicketModel(List<Dictionary<string, string>> dbFields)
        {
            var model = new List<TimeTicketModel>();
            var fieldMap = TimeTicketModelMapToLorraTiaDB;
            foreach (var location in dbFields)
            {
                // location is a dictionary with keys as column names and values as data

                DateTime myDate;
                double someValue;
                int intValue;
                bool result;


                TimeTicketModel timeTicket = new TimeTicketModel();

                // uid is parsed strictly, so an empty or non-numeric value throws; the other
                // numeric, date and boolean columns fall back to null when parsing fails, e.g. an
                // invoice_number of "" gives invoiceNum null.
                timeTicket.uid = long.Parse(location[fieldMap["uid"]]);
                timeTicket.ticketNum = int.TryParse(location[fieldMap["ticketNum"]], out intValue) ? (int?)intValue : null;
                timeTicket.timeKeeper = location[fieldMap["timeKeeper"]];
                timeTicket.date = DateTime.TryParse(location[fieldMap["date"]], out myDate) ? (DateTime?)myDate : null;
                timeTicket.hours = location[fieldMap["hours"]];
                timeTicket.type = location[fieldMap["type"]];
                timeTicket.taskCode = location[fieldMap["taskCode"]];
                timeTicket.billingStatus = location[fieldMap["billingStatus"]];
                timeTicket.taxStatus = location[fieldMap["taxStatus"]];
                timeTicket.invoiceNum = int.TryParse(location[fieldMap["invoiceNum"]], out intValue) ? (int?)intValue : null;
                timeTicket.flatRateAmount = double.TryParse(location[fieldMap["flatRateAmount"]], out someValue) ? (double?)someValue : null;
                timeTicket.text = location[fieldMap["text"]];
                timeTicket.onHold = Boolean.TryParse(location[fieldMap["onHold"]], out result) ? (Boolean?)result : null;
                timeTicket.nonBillableHours = location[fieldMap["nonBillableHours"]];
                timeTicket.activityCode = location[fieldMap["activityCode"]];
                timeTicket.clientNum = location[fieldMap["clientNum"]];
                timeTicket.matterNum = location[fieldMap["matterNum"]];
                timeTicket.abdb_uid = location[fieldMap["abdb_uid"]];
                timeTicket.masterMatterNum = location[fieldMap["masterMatterNum"]];
                timeTicket.transID = double.TryParse(location[fieldMap["transID"]], out someValue) ? (double?)someValue : null;
                timeTicket.calcTimeStampUTC = DateTime.TryParse(location[fieldMap["calcTimeStampUTC"]], out myDate) ? (DateTime?)myDate : null;
                // Read by its literal column name because it has no entry in the map.
                timeTicket.calcTimeStampLocal = DateTime.TryParse(location["calctimestamplocal"], out myDate) ? (DateTime?)myDate : null;
                model.Add(timeTicket);
            }
            return model;
        }


        /// <summary>
        /// The caller's where text and the clause generated from sqlParams are each wrapped in
        /// parentheses and joined with AND: where "a = 1" plus a generated "b = :b" gives " (a = 1)
        /// AND  (b = :b) "; with neither, an empty where is passed on.
        /// </summary>
        public static SelectStmt mapTimeTicketModelToDB(List<SqlParams> sqlParams = null, string where = "")
        {
            if (!string.IsNullOrWhiteSpace(where))
            {
                where = " (" + where + ") ";
            }

            if (sqlParams != null)
            {
                var localWhere = WhereGenerate.mapGenerateWhereClause(sqlParams, TimeTicketModelMap.currentTable);
                if (!string.IsNullOrWhiteSpace(localWhere) && !string.IsNullOrWhiteSpace(where))
                    where += " AND ";
                if (!string.IsNullOrWhiteSpace(localWhere))
                    where += " (" + localWhere + ") ";
            }

            return SelectGenerate.mapSelect(timeTicketModelMapToLorraTiaDB, TimeTicketModelMap.currentTable, where, sqlParams);
        }

        /// <summary>
        /// Fills only null fields: tax status N, type BL, today's server date at midnight, hours
        /// and nonbillable hours "0.00", not on hold, billing status U, and zero flat rate, invoice
        /// number and transID; values already set are kept.
        /// </summary>
        public static void MapTimeTicketDefaults(UserViewModel uvm, TimeTicketModel vm)
        {
            vm.taxStatus = (vm.taxStatus == null) ? "N" : vm.taxStatus;
            vm.type = (vm.type == null) ? "BL" : vm.type;
            vm.date = (!vm.date.HasValue) ? DateTime.Now.Date : vm.date;
            vm.hours = (vm.hours == null) ? "0.00" : vm.hours;
            vm.onHold = (!vm.onHold.HasValue) ? false : vm.onHold;
            vm.billingStatus = (vm.billingStatus == null) ? "U" : vm.billingStatus;
            vm.nonBillableHours = (vm.nonBillableHours == null) ? "0.00" : vm.nonBillableHours;
            vm.flatRateAmount = (!vm.flatRateAmount.HasValue) ? 0.0 : vm.flatRateAmount;
            vm.invoiceNum = (!vm.invoiceNum.HasValue) ? 0 : vm.invoiceNum;
            vm.transID = (!vm.transID.HasValue) ? 0.0 : vm.transID;

        }

        /// <summary>
        /// For a full update (isPatch false) each listed null field takes the stored record's
        /// value, and hours, onHold, invoiceNum and transID fall back to "0.00", false, 0 and 0
        /// when that is also null. For a patch nothing is filled. Unlisted fields such as text or
        /// clientNum are never copied from old.
        /// </summary>
        public static void MapTimeTicketDefaults(UserViewModel uvm, TimeTicketModel vm, TimeTicketModel old, bool isPatch)
        {
            if (!isPatch)
            {
                vm.taxStatus = vm.taxStatus ?? old.taxStatus;
                vm.flatRateAmount = vm.flatRateAmount ?? old.flatRateAmount;
                vm.nonBillableHours = vm.nonBillableHours ?? old.nonBillableHours;
                vm.masterMatterNum = vm.masterMatterNum ?? old.masterMatterNum;
                vm.type = vm.type ?? old.type;
                vm.date = vm.date ?? old.date;
                vm.hours = vm.hours ?? (old.hours ?? "0.00");
                vm.onHold = vm.onHold ?? old.onHold ?? false;
                vm.billingStatus = vm.billingStatus ?? old.billingStatus;
                vm.invoiceNum = vm.invoiceNum ?? old.invoiceNum ?? 0;
                vm.transID = vm.transID ?? old.transID ?? 0;
                vm.ticketNum = vm.ticketNum ?? old.ticketNum;

            }
        }

        public static UpdateStmt mapUpdate(TimeTicketModel vm, TimeTicketModel origVm)
        {
            // Builds the update keyed on vm.uid, giving the generator the original model alongside
            // the new one.
            return UpdateGenerate.mapUpdate<TimeTicketModel>(vm, origVm, timeTicketModelMapToLorraTiaDB, currentTable, vm.uid, "uid");
        }

        public static InsertStmt mapInsert(TimeTicketModel vm)
        {
            return InsertGenerate.mapInsert<TimeTicketModel>(vm, timeTicketModelMapToLorraTiaDB, currentTable, null, "uid");
        }

        public static DeleteStmt mapDelete(object uid)
        {
            DeleteStmt mt = new DeleteStmt();
            var fields = TimeTicketModelMap.TimeTicketModelMapToLorraTiaDB;

            // The uid is bound as a parameter rather than spliced into the text; the where uses
            // the bracketed mapped column name.
            mt.paramList.Add(new SqlParams { paramName = ":uid", paramValue = uid });
            mt.From = currentTable.DBTableName;
            mt.Where = "[" + fields["uid"] + "] = :uid::integer";
            return mt;
        }

        public static UpdateStmt mapUpdate(dynamic vm, ConnectionInfo connectionInfo, Dictionary<string, object> customFields = null)
        {

            // Works on a deep copy so custom field names added below don't leak into the shared
            // static map.
            Dictionary<string, string> fields = ObjectUtils.DeepCopy(TimeTicketModelMapToLorraTiaDB);

            if (customFields != null && customFields.Count() > 0)
            {
                foreach (var field in customFields)
                {
                    // Each custom field maps to a column of the same name; Dictionary.Add throws
                    // ArgumentException if a custom key equals a mapped key such as "uid".
                    fields.Add(field.Key, field.Key);
                }
            }
            // vm is dynamic, so vm.uid is resolved at run time and a missing member fails only
            // then.
            return UpdateGenerate.mapPatchUpdate(vm, fields, currentTable, connectionInfo, vm.uid, "uid");

        }
        public static InsertStmt mapInsert(dynamic vm, ConnectionInfo connectionInfo, Dictionary<string, object> customFields = null)
        {
            // Same copy and custom-field handling as the dynamic update, including the throw on a
            // key that is already mapped.
            Dictionary<string, string> fields = ObjectUtils.DeepCopy(TimeTicketModelMapToLorraTiaDB);

            if (customFields != null && customFields.Count() > 0)
            {
                foreach (var field in customFields)
                {
                    fields.Add(field.Key, field.Key);
                }
            }

            return InsertGenerate.mapPatchInsert(vm, fields, currentTable, connectionInfo, null, "uid");

        }


        /*  Tickets with Calc timestamp filters applied are sent here for them to be handled.
            *   They are removed from the original paging filter list.
            */

        public static SelectStmt processFiltersOnCalcFields(UserViewModel uvm, Paging paging)
        {
            // Returns null rather than an empty statement when there is nothing to filter, so
            // callers must allow for null.
            if (paging == null || paging.complexFilters == null)
                return null;


            SelectStmt stmt = new SelectStmt();
            string where = "";
            string conn = TimeTicketModelMap.currentTable.DBTableAlias;
            List<complexFilter> usedFilters = new List<complexFilter>();

            //  Will need a count to append to param names should there be any conflicting param names.
            int i = 1;

            //  validate and then apply 
            foreach (var filter in paging.complexFilters)
            {
                //  Lets only build up stuff for our your local calctimestamp 
                if (filter.fieldName.ToUpper() == "calcTimeStampUTC".ToUpper())
                {
                    // Timestamp filters whose operation fails this check add nothing and stay in
                    // paging.complexFilters.
                    if (pagingHelperUtils.ValidComplexFilterOperations(filter.operation))
                    {

                        int offset = uvm.userCompany.TimeZoneOffset_DbToUTC;

                        string sqlField = "UTCModifiedDate";
                        // Default names are ":filter_" plus the field name as given, e.g.
                        // :filter_calcTimeStampUTC and :filter_calcTimeStampUTC2.
                        string _paramName = ":filter_" + filter.fieldName;
                        string _paramName2 = ":filter_" + filter.fieldName + "2";
                        //  Verify Param Name isn't in use,  If it is used.  append i value to make it unique.

                        var cnt = from x in stmt.paramList where x.paramName == _paramName select x;
                        var cnt2 = from x in stmt.paramList where x.paramName == _paramName2 select x;

                        // A name already bound gets the counter spliced in: with two BETWEEN
                        // filters the second uses :filter1_calcTimeStampUTC and, since i has moved
                        // to 2, :filter2_calcTimeStampUTC2.
                        if (cnt.Count() > 0)
                        {
                            _paramName = string.Format(":filter{0}_{1}", i, filter.fieldName);
                            i++;
                        }

                        if (cnt2.Count() > 0)
                        {
                            _paramName2 = string.Format(":filter{0}_{1}2", i, filter.fieldName);
                        }

                        //  validate filters
                        var filterValue = filter.filterValue;
                        var filterValue2 = filter.filterValue2;


                        DateTime userDate;

                        // A null filter value throws here on ToString.
                        var isValid = DateTime.TryParse(filterValue.ToString(), out userDate);

                        // An unparsable date adds a comparison of two different string literals,
                        // which is always false, ahead of this filter's condition, so that
                        // condition can't match while the query still runs.
                        if (!isValid)
                        {
                            where += " 'Error' = 'First Filter field could not be converted to a valid date' AND ";
                        }

                        // After a failed parse TryParse leaves DateTime.MinValue, and that is what
                        // gets bound.
                        filter.filterValue = userDate;

                        DateTime userDate2;
                        switch (filter.operation.ToUpper())
                        {

                            // BETWEEN becomes an inclusive range with both ends bound as
                            // parameters.
                            case "BETWEEN":

                                isValid = DateTime.TryParse(filterValue2.ToString(), out userDate2);
                                if (!isValid)
                                {
                                    where += " 'Error' = 'Second Filter field could not be converted to a valid date' AND ";
                                }
                                filter.filterValue2 = userDate2;

                                where += conn + ".[" + sqlField + "] >= " + _paramName + " AND  " + conn + ".[" + sqlField + "] <= " + _paramName2;
                                stmt.paramList.Add(new SqlParams { paramName = _paramName, paramValue = filter.filterValue });
                                stmt.paramList.Add(new SqlParams { paramName = _paramName2, paramValue = filter.filterValue2 });

                                usedFilters.Add(filter);
                                break;
                            // LIKE binds the value's text upper-cased and wrapped in % wildcards.
                            case "LIKE":
                                where += conn + ".[" + sqlField + "] " + filter.operation + " " + _paramName;
                                stmt.paramList.Add(new SqlParams { paramName = _paramName, paramValue = "%" + filter.filterValue.ToString().ToUpper() + "%" });

                                usedFilters.Add(filter);
                                break;
                            // Any other operation text is placed verbatim between column and
                            // parameter, e.g. ">=" gives alias.[UTCModifiedDate] >=
                            // :filter_calcTimeStampUTC.
                            default:
                                where += conn + ".[" + sqlField + "] " + filter.operation + " " + _paramName;
                                stmt.paramList.Add(new SqlParams { paramName = _paramName, paramValue = filter.filterValue });

                                usedFilters.Add(filter);
                                break;
                        }

                        // A connector is added after every handled filter; the one after the
                        // last condition is removed below.
                        if (!string.IsNullOrWhiteSpace(where) && where != " " + " AND ")
                        {
                            // A connector other than AND or OR, or none at all, becomes empty.
                            string connector = (filter.connector ?? "").Trim().ToUpper();
                            if (connector != "AND" && connector != "OR")
                                connector = "";
                            where += " " + connector + " ";
                        }
                    }


                }
            }

            //  Use filters were valid and data was added to the paramlist.  Remove them from the global filters.
            foreach (var f in usedFilters)
            {
                // Handled filters are removed after the loop because removing from a list while a
                // foreach runs over it throws; only unhandled filters stay in paging.
                paging.complexFilters.Remove(f);
            }

            //  Wrap conditions
            where = where.TrimEnd();
            // Strips the dangling last connector: "A AND B AND " trims to "A AND B AND", drops "
            // AND" to leave "A AND B", and is wrapped as " (A AND B) ".
            if (where.EndsWith(" AND")) where = where.Substring(0, where.Length - 4);
            else if (where.EndsWith(" OR")) where = where.Substring(0, where.Length - 3);
            if (!string.IsNullOrEmpty(where))
                where = " (" + where + ") ";

            // Where is empty when no filter was handled; paramList holds every value bound above.
            stmt.Where = where;

            return stmt;
        }
    }

}
