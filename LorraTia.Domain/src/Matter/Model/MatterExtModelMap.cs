/*
 * Moves matter extension data between SQL and MatterExtModel lists. mapMatterExtModelToDB builds a
 * SelectStmt that joins the extension rows to matter, client, billing-code and timekeeper data.
 * Its column aliases equal the values of the field-name dictionary, and optional paging adds
 * limit, offset, a text filter and a restricted sort. GetRecordCount turns such a statement into a
 * row count. mapDBToMatterExtModel reads result rows keyed by those same aliases and turns each
 * row into a model, parsing dates, flags, amounts and levels into nullable values.
 */
using LorraTia.DataAccessLayer.Commands;
using LorraTia.DataAccessLayer.Common;
using System;
using System.Collections.Generic;

namespace LorraTia.Domain.Matter.Model
{
    public static class MatterExtModelMap
    {
        /// <summary>
        /// Maps model property names to the lowercase aliases produced by the SELECT list below.
        /// Rows are read back only through this map, so a renamed alias must change in both places.
        /// </summary>
        private static Dictionary<string, string> matterExtModelMapToLorraTiaDB = new Dictionary<string, string>() {
        {"matterDesc", "matterdesc"},
        {"matterNum", "matternum"},
        {"casecode", "casecode"},
        {"attorney", "attorney"},
        {"opened", "opened"},
        {"closed", "closed"},
        {"billingFormatCode", "billingformatcode"},
        {"billingFormatCodeDesc", "billingformatcodedesc"},
        {"taskBasedBilling", "taskbasedbilling"},
        {"billingModeCode", "billingmodecode"},
        {"billingModeCodeDesc", "billingmodecodedesc"},
        {"billingFrequencyCode", "billingfrequencycode"},
        {"billingFrequencyCodeDesc", "billingfrequencycodedesc"},
        {"splitBilling", "splitbilling"},
        {"clientId", "clientid"},
        {"clientName", "clientname"},
        {"matterExtUID", "matterextuid"},
        {"matterUID", "matteruid"},
        {"originatingTimekeeperInitials", "originatingtimekeeperinitials"},
        {"originatingTimekeeperName", "originatingtimekeepername"},
        {"assignedTimekeeper", "assignedtimekeeper"},
        {"assignedTimekeeperName", "assignedtimekeepername"},
        {"nonHourlyBillingStatus", "nonhourlybillingstatus"},
        {"minRetainer", "minretainer"},
        {"minTrustRetainer", "mintrustretainer"},
        {"activityRateLevel", "activityratelevel"},
        };
        /// <summary>
        /// Returns the shared static instance rather than a copy, so a change made by any caller
        /// affects every later row mapping.
        /// </summary>
        public static Dictionary<string, string> MatterExtModelMapToLorraTiaDB
        {
            get
            {
                return matterExtModelMapToLorraTiaDB;
            }
        }
        private static TableProperties currentTable = TableMap.GetTableMap("MatterExt");

        /// <summary>
        /// Returns one model per row in input order, and an empty list for an empty input. Every
        /// row must contain every alias in the map, or the dictionary indexer throws
        /// KeyNotFoundException.
        /// </summary>
        public static List<MatterExtModel> mapDBToMatterExtModel(List<Dictionary<string, string>> dbFields)
        {
            List<MatterExtModel> matterExts = new List<MatterExtModel>();
            var matterExtMap = MatterExtModelMapToLorraTiaDB;

            foreach (var dbField in dbFields)
            {
                // Text fields are taken as they are, including null. Typed fields go through
                // TryParse, so null, empty or malformed text becomes null instead of an exception:
                // an empty minretainer gives null, while "250.00" gives 250.00m under the current
                // culture. bool.TryParse accepts only "true" or "false" in any letter case, so "1"
                // gives null.
                var matterExt = new MatterExtModel
                {
                    matterDesc = dbField[matterExtMap["matterDesc"]],
                    matterNum = dbField[matterExtMap["matterNum"]],
                    casecode = dbField[matterExtMap["casecode"]],
                    attorney = dbField[matterExtMap["attorney"]],
                    opened = DateTime.TryParse(dbField[matterExtMap["opened"]], out var open) ? open : (DateTime?)null,
                    closed = DateTime.TryParse(dbField[matterExtMap["closed"]], out var close) ? close : (DateTime?)null,
                    billingFormatCode = dbField[matterExtMap["billingFormatCode"]],
                    billingFormatCodeDesc = dbField[matterExtMap["billingFormatCodeDesc"]],
                    taskBasedBilling = bool.TryParse(dbField[matterExtMap["taskBasedBilling"]], out var taskBased) ? taskBased : (bool?)null,
                    billingModeCode = dbField[matterExtMap["billingModeCode"]],
                    billingModeCodeDesc = dbField[matterExtMap["billingModeCodeDesc"]],
                    billingFrequencyCode = dbField[matterExtMap["billingFrequencyCode"]],
                    billingFrequencyCodeDesc = dbField[matterExtMap["billingFrequencyCodeDesc"]],
                    splitBilling = bool.TryParse(dbField[matterExtMap["splitBilling"]], out var split) ? split : (bool?)null,
                    clientId = dbField[matterExtMap["clientId"]],
                    clientName = dbField[matterExtMap["clientName"]],
                    matterExtUID = dbField[matterExtMap["matterExtUID"]],
                    matterUID = dbField[matterExtMap["matterUID"]],
                    originatingTimekeeperInitials = dbField[matterExtMap["originatingTimekeeperInitials"]],
                    originatingTimekeeperName = dbField[matterExtMap["originatingTimekeeperName"]],
                    assignedTimekeeper = dbField[matterExtMap["assignedTimekeeper"]],
                    assignedTimekeeperName = dbField[matterExtMap["assignedTimekeeperName"]],
                    nonHourlyBillingStatus = dbField[matterExtMap["nonHourlyBillingStatus"]],
                    minRetainer = decimal.TryParse(dbField[matterExtMap["minRetainer"]], out var retainer) ? retainer : (decimal?)null,
                    minTrustRetainer = decimal.TryParse(dbField[matterExtMap["minTrustRetainer"]], out var trust) ? trust : (decimal?)null,
                    activityRateLevel = int.TryParse(dbField[matterExtMap["activityRateLevel"]], out var level) ? level : (int?)null,
                };
                matterExts.Add(matterExt);
            }

            return matterExts;
        }

        /// <summary>
        /// The where text is placed into the statement exactly as given; only the simple filter is
        /// passed as a parameter.
        /// </summary>
        public static SelectStmt mapMatterExtModelToDB(string where = "",  global::LorraTia.Common.Models.Paging paging = null)
        {
            SelectStmt select = new SelectStmt();

            // Paging applies only when both the page size and the page number are non-zero, and
            // page numbers start at 1. For example, 20 per page on page 3 gives an offset of 20 *
            // (3 - 1) = 40.
            if (paging != null && paging.recordsPerPage != 0 && paging.pageNum != 0)
            {
                long offset = paging.recordsPerPage * (paging.pageNum - 1);
                select.Limit = $" {paging.recordsPerPage} ";
                select.Offset = $" {offset} ";
            }

            // Each alias here must match a value in the dictionary above, because the row mapper
            // looks values up by alias.
            select.Select += @"  
                matters.matter matterdesc, matterext.[matter_number] matternum, matters.[casecode] casecode, matters.attorney, matters.[opened], matters.[closed],
                matterext.[billing_format_code] billingformatcode, bfc.[code_description] billingformatcodedesc, bfc.[time_categorized] taskbasedbilling,
                matterext.[billing_mode] billingmodecode, bmc.[code_description] billingmodecodedesc,
                matterext.[billing_frequency] billingfrequencycode, bfreqc.[code_description] billingfrequencycodedesc,
                matterext.[split_billing] splitbilling,
                names.id clientid, CONCAT(trim(names.first),' ',trim(names.last)) clientname,
                matterext.abacusid matterextuid,
                matters.u_id matteruid,
                matterext.[originating_timekeeper] originatingtimekeeperinitials, CONCAT(trim(timekeeper_orig.[first_name]) , ' ' , trim(timekeeper_orig.[last_name])) originatingtimekeepername,
                matterext.[assigned_timekeeper] assignedtimekeeper, CONCAT(trim(timekeeper_assg.[first_name]) , ' ' , trim(timekeeper_assg.[last_name])) assignedtimekeepername,
                matterext.[non_hourly_billing_status] nonhourlybillingstatus,
                matterext.minretainer,
                matterext.mintrustretainer,
                matterext.[activity_rate_level] activityratelevel
                ";

            // The inner joins to law3 and law1 drop extension rows that have no matching matter or
            // client; those matches ignore letter case through upper(). The left joins keep the
            // row when a code or timekeeper has no match, leaving its description or name columns
            // without a joined value.
            select.From = @"
                matters matterext
                join law3 matters on upper(matterext.[matter_number]) = upper(matters.[casenum])
                join law1 names on upper(matterext.[client_number]) = upper(names.id )
                left join [billing_format_codes] bfc on matterext.[billing_format_code] = bfc.code
                left join [billing_mode_codes] bmc on matterext.[billing_mode] = bmc.code
                left join [billing_frequency_codes] bfreqc on matterext.[billing_frequency] = bfreqc.code
                left join timekeepers timekeeper_orig on matterext.[originating_timekeeper] = timekeeper_orig.[timekeepers_initials]
                left join timekeepers timekeeper_assg on matterext.[assigned_timekeeper] = timekeeper_assg.[timekeepers_initials]
                ";

            // Replaces any earlier condition with the caller's text, which may be empty.
            select.Where = where;

            // Adds a case-insensitive substring match on matter description, matter number, case
            // code or attorney. For example, "smi" matches attorney "Smith". AND is inserted only
            // when the caller gave a non-blank condition. An empty filter still adds the clause,
            // and concat gives '%%', which matches any non-null value.
            if(paging != null && paging.filterSimple != null)
            {
                if (!String.IsNullOrWhiteSpace(where))
                    select.Where += " AND ";

                select.Where += @"
                (Upper(MATTERS.matter) like Upper(concat('%',:filter,'%')) OR Upper(MATTEREXT.[matter_number]) like Upper(concat('%',:filter,'%')) OR Upper(MATTERS.[casecode]) like Upper(concat('%',:filter,'%')) OR Upper(MATTERS.Attorney) like Upper(concat('%',:filter,'%')))
                ";
                select.paramList.Add(new SqlParams() { paramName = ":filter", paramValue = paging.filterSimple });
            }

            // Any non-null complexFilters stops the build with NotSupportedException, even when a
            // simple filter was already added.
            if(paging != null && paging.complexFilters != null)
            {
                throw new NotSupportedException("Complex Filters are not supported on this endpoint.");
            }

            string orderBy, sortFieldAsc;
            if (paging == null)
            {
                orderBy = " MATTERS.matter ";
                sortFieldAsc = "ASC ";
            }
            else
            {
                // Writes the defaults back into the caller's paging object, so the caller sees
                // MATTERDESC and ASC afterwards.
                paging.sortField = paging.sortField == null ? "MATTERDESC" : paging.sortField;
                paging.sortFieldAsc = paging.sortFieldAsc == null ? "ASC" : paging.sortFieldAsc;

                // Only three sort names map to columns, and anything else sorts by matter
                // description. For example, "clientName" sorts by matter and "desc" sorts DESC.
                // Because of this, caller text never reaches ORDER BY.
                switch(paging.sortField?.ToUpper())
                {
                    case "MATTERDESC":
                        orderBy = " MATTERS.matter ";
                        break;
                    case "ATTORNEY":
                        orderBy = " MATTERS.attorney ";
                        break;
                    case "MATTERNUM":
                        orderBy = " MATTEREXT.[matter_number] ";
                        break;
                    default:
                        orderBy = " MATTERS.matter ";
                        break;
                }
                switch (paging.sortFieldAsc?.ToUpper())
                {
                    case "ASC":
                        sortFieldAsc = "ASC ";
                        break;
                    case "DESC":
                        sortFieldAsc = "DESC ";
                        break;
                    default:
                        sortFieldAsc = "ASC ";
                        break;
                }
            }

            // Column and direction strings carry their own spaces, so simple concatenation yields
            // valid SQL such as " MATTERS.matter ASC ".
            select.OrderBy = orderBy + sortFieldAsc;

            return select;
        }

        /// <summary>
        /// Changes the given statement in place and returns the same instance, so a statement
        /// reused for rows afterwards would also return only the count. From, Where and parameters
        /// are kept, so the count follows the same filter. Clearing limit and offset counts every
        /// page, and clearing the order avoids sorting a count.
        /// </summary>
        public static SelectStmt GetRecordCount(SelectStmt SQL)
        {
            SQL.Select = " Count(*) ";
            SQL.OrderBy = "";
            SQL.Limit = "";
            SQL.Offset = "";

            return SQL;
        }
    }
}
