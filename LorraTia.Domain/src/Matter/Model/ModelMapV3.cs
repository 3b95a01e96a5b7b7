/*
 * Defines a flat model for extended matter data and static helpers that fill it from result rows
 * and describe its filters. mapDBToMatterExtModel turns each row, a dictionary from column name to
 * text, into one MatterExtModel. Columns listed in the property-to-column dictionary are read
 * through it, while matter, billing-code, contact and timekeeper columns are read by fixed
 * prefixed keys. GetSimpleFilterFieldList and GetRecordCount provide a filter field list and a
 * counting form of a select statement.
 */
using System;
using System.Collections.Generic;
using System.Data;
using LorraTia.Common.Models;
using LorraTia.DataAccessLayer.Common;
using LorraTia.DataAccessLayer.Models;

namespace LorraTia.Domain.Matter.Model
{
    /// <summary>
    /// Flat result for one row; each nullable value property stays null when the row's text does
    /// not parse.
    /// </summary>
    public class MatterExtModel
    {
        public string matterDesc { get; set; }
        public string matterNum { get; set; }
        public string casecode { get; set; }
        public string attorney { get; set; }
        public DateTime? opened { get; set; }
        public DateTime? closed { get; set; }
        public string billingFormatCode { get; set; }
        public string billingFormatCodeDesc { get; set; }
        public bool? taskBasedBilling { get; set; }
        public string billingModeCode { get; set; }
        public string billingModeCodeDesc { get; set; }
        public string billingFrequencyCode { get; set; }
        public string billingFrequencyCodeDesc { get; set; }
        public bool? splitBilling { get; set; }
        public string clientId { get; set; }
        public string clientName { get; set; }
        public string matterExtUID { get; set; }
        public string matterUID { get; set; }
        public string originatingTimekeeperInitials { get; set; }
        public string originatingTimekeeperName { get; set; }
        public string assignedTimekeeper { get; set; }
        public string assignedTimekeeperName { get; set; }
        public string nonHourlyBillingStatus { get; set; }
        public decimal? minRetainer { get; set; }
        public decimal? minTrustRetainer { get; set; }
        public int? activityRateLevel { get; set; }
    }

    public static class MatterExtModelMapV3
    {
        /// <summary>
        /// Holds exactly the 13 properties that mapDBToMatterExtModel reads through matterExtMap. A
        /// property missing here makes that lookup throw KeyNotFoundException.
        /// </summary>
        private static Dictionary<string, string> matterExtModelMapToLorraTiaDB =
            new Dictionary<string, string>()
            {
                { nameof(MatterExtModel.matterNum), "matter_number" },
                { nameof(MatterExtModel.clientId), "client_number" },
                { nameof(MatterExtModel.billingFormatCode), "billing_format_code" },
                { nameof(MatterExtModel.billingModeCode), "billing_mode" },
                { nameof(MatterExtModel.billingFrequencyCode), "billing_frequency" },
                { nameof(MatterExtModel.splitBilling), "split_billing" },
                { nameof(MatterExtModel.matterExtUID), "abacusid" },
                { nameof(MatterExtModel.originatingTimekeeperInitials), "originating_timekeeper" },
                { nameof(MatterExtModel.assignedTimekeeper), "assigned_timekeeper" },
                { nameof(MatterExtModel.nonHourlyBillingStatus), "non_hourly_billing_status" },
                { nameof(MatterExtModel.minRetainer), "minretainer" },
                { nameof(MatterExtModel.minTrustRetainer), "mintrustretainer" },
                { nameof(MatterExtModel.activityRateLevel), "activity_rate_level" },
            };

        /// <summary>
        /// Returns the shared dictionary instance itself, so a change made through it affects every
        /// later mapping call.
        /// </summary>
        public static Dictionary<string, string> MatterExtModelMapToLorraTiaDB
        {
            get { return matterExtModelMapToLorraTiaDB; }
        }

        /// <summary>
        /// Produces one model per row in input order; an empty list gives an empty result. Every
        /// key read must be present in each row, because the Dictionary indexer throws
        /// KeyNotFoundException for a missing column.
        /// </summary>
        public static List<MatterExtModel> mapDBToMatterExtModel(List<Dictionary<string, string>> dbFields)
        {
            var matterExtModels = new List<MatterExtModel>();
            var matterExtMap = MatterExtModelMapToLorraTiaDB;

            foreach (var dbField in dbFields)
            {
                var model = new MatterExtModel();
                // TryParse turns empty or malformed text into null instead of throwing; for
                // example "3" gives 3 and "" gives null.
                model.activityRateLevel = int.TryParse(dbField[matterExtMap[nameof(MatterExtModel.activityRateLevel)]], out int activityRateLevel) ? activityRateLevel : (int?)null;
                // decimal.TryParse uses the current culture, so "1,234.50" reads as 1234.50 under
                // en-US settings.
                model.minRetainer = decimal.TryParse(dbField[matterExtMap[nameof(MatterExtModel.minRetainer)]], out decimal minRetainer) ? minRetainer : (decimal?)null;
                model.minTrustRetainer = decimal.TryParse(dbField[matterExtMap[nameof(MatterExtModel.minTrustRetainer)]], out decimal minTrustRetainer) ? minTrustRetainer : (decimal?)null;
                model.nonHourlyBillingStatus = dbField[matterExtMap[nameof(MatterExtModel.nonHourlyBillingStatus)]];
                model.assignedTimekeeper = dbField[matterExtMap[nameof(MatterExtModel.assignedTimekeeper)]];
                model.originatingTimekeeperInitials = dbField[matterExtMap[nameof(MatterExtModel.originatingTimekeeperInitials)]];
                model.matterExtUID = dbField[matterExtMap[nameof(MatterExtModel.matterExtUID)]];
                // bool.TryParse accepts only "True" or "False", in any letter case and with
                // surrounding whitespace; text such as "1" or "Y" yields null.
                model.splitBilling = bool.TryParse(dbField[matterExtMap[nameof(MatterExtModel.splitBilling)]], out bool splitBilling) ? splitBilling : (bool?)null;
                model.billingFrequencyCode = dbField[matterExtMap[nameof(MatterExtModel.billingFrequencyCode)]];
                model.billingModeCode = dbField[matterExtMap[nameof(MatterExtModel.billingModeCode)]];
                model.billingFormatCode = dbField[matterExtMap[nameof(MatterExtModel.billingFormatCode)]];
                model.clientId = dbField[matterExtMap[nameof(MatterExtModel.clientId)]];
                model.matterNum = dbField[matterExtMap[nameof(MatterExtModel.matterNum)]];
                // These keys are fixed strings, not dictionary lookups, so
                // MatterExtModelMapToLorraTiaDB has no effect on them.
                model.matterDesc = dbField["matter_matter"];
                model.casecode = dbField["matter_casecode"];
                model.attorney = dbField["matter_attorney"];
                // DateTime.TryParse follows the current culture; an empty or unparsable value
                // leaves the date null.
                model.opened = DateTime.TryParse(dbField["matter_opened"], out DateTime openedDate) ? openedDate : (DateTime?)null;
                model.closed = DateTime.TryParse(dbField["matter_closed"], out DateTime closedDate) ? closedDate : (DateTime?)null;
                model.billingFormatCodeDesc = dbField["bfc_codedescription"];
                model.taskBasedBilling = bool.TryParse(dbField["bfc_taskbasedbilling"], out bool taskBasedBilling) ? taskBasedBilling : (bool?)null;
                model.billingModeCodeDesc = dbField["bmc_codedescription"];
                model.billingFrequencyCodeDesc = dbField["bfreqc_codedescription"];
                model.matterUID = dbField["matter_uid"];
                // Trim throws NullReferenceException if either part is null. The parts are trimmed
                // separately and joined by one space, so an empty first name gives a leading
                // space: "" and "Doe" become " Doe".
                model.clientName = dbField["contact_firstname"].Trim() + " " + dbField["contact_lastname"].Trim();
                model.originatingTimekeeperName = dbField["otk_firstname"].Trim() + " " + dbField["otk_lastname"].Trim();
                model.assignedTimekeeperName = dbField["atk_firstname"].Trim() + " " + dbField["atk_lastname"].Trim();
                matterExtModels.Add(model);



            }
            return matterExtModels;
        }

        /// <summary>
        /// Returns a new list of four AnsiString filter fields on each call. "matter" is written as
        /// a literal, while the other three names come from MatterExtModel properties.
        /// </summary>
        public static SimpleFilter GetSimpleFilterFieldList()
        {
            var list = new SimpleFilter();
            list.fieldNameList = new List<SimpleFilter.FilterFields>();
            list.fieldNameList.Add(new SimpleFilter.FilterFields()
            { FieldName = "matter", FieldType = DbType.AnsiString });
            list.fieldNameList.Add(new SimpleFilter.FilterFields()
            { FieldName = nameof(MatterExtModel.matterNum), FieldType = DbType.AnsiString });
            list.fieldNameList.Add(new SimpleFilter.FilterFields()
            { FieldName = nameof(MatterExtModel.casecode), FieldType = DbType.AnsiString });
            list.fieldNameList.Add(new SimpleFilter.FilterFields()
            { FieldName = nameof(MatterExtModel.attorney), FieldType = DbType.AnsiString });

            return list;
        }

        /// <summary>
        /// Rewrites the given statement into a row count: Select becomes Count(*) and OrderBy,
        /// Limit and Offset are emptied. Clearing Offset matters because an offset such as 20 would
        /// skip the single count row. The same object is returned.
        /// </summary>
        public static SelectStmt GetRecordCount(SelectStmt SQL)
        {
            SQL.Select = " Count(*) ";
            SQL.OrderBy = "";
            SQL.Limit = "";
            SQL.Offset = "";

            return SQL;
        }

        #region Constant

        /// <summary>
        /// Assigned during the class's static field initialization, so GetTableMap("MatterExt")
        /// runs before the first use of any of the class's static fields.
        /// </summary>
        private static TableProperties currentTable = TableMap.GetTableMap("MatterExt");

        #endregion
    }
}
