/*
 * Holds per-matter accounting and billing settings and converts them to and from the database. A
 * static map pairs each model property name with its column name. mapDBToMatterActgModel reads
 * rows keyed by column name through that map into model objects. The two select builders pass the
 * same map, together with the MatterActg table properties, to the shared SQL generators. The map,
 * the table properties and the default sort column are static and shared by every call, so
 * changing any of them changes every query and every row conversion in this class.
 */
using LorraTia.DataAccessLayer.Commands;
using LorraTia.DataAccessLayer.Common;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace LorraTia.Domain.Matter.Model
{
    /// <summary>
    /// Only four fields are stored as Double; the mapper converts those four. The other values,
    /// including interestRate and adminPercentage, keep the raw string read from the row. The four
    /// Boolean? flags are null when the stored text does not parse as true or false.
    /// </summary>
    public class MatterActgModel
    {
        // Public default contructor with public properties and no behaviors
        public string matterNumber { get; set; }
        public string clientNumber { get; set; }
        public string originatingTkpr { get; set; }
        public string assignedTkpr { get; set; }
        public string matterTypeTaxStatus { get; set; }
        public string nonHourlyBillingStatus { get; set; }
        public string billingFormatCode { get; set; }
        public string billingFrequency { get; set; }
        public string billingMode { get; set; }
        public Double minRetainer { get; set; }
        public Double minTrustRetainer { get; set; }
        public Double flatFeeAmount { get; set; }
        public string salesTaxonFees { get; set; }
        public string salesTaxonCosts { get; set; }
        public string interestRate { get; set; }
        public string adminPercentage { get; set; }
        public Double feeDiscountPercentage { get; set; }
        public string defaultTrustAccount { get; set; }
        public Boolean? splitBilling { get; set; }
        public Boolean? inActive { get; set; }
        public Boolean? okToUseCC { get; set; }
        public Boolean? alwaysChargeCC { get; set; }
    }

    public static class MatterActgModelMap
    {
        //Private attribute list mapping from Model to DB ##MAPDBTOMODEL 
        private static Dictionary<string, string> matterActgModelMapToLorraTiaDB = new Dictionary<string, string>
        {
                                    {"matterNumber","matter_number"},
                                    {"clientNumber","client_number"},
                                    {"originatingTkpr","originating_timekeeper"},
                                    {"assignedTkpr","assigned_timekeeper"},
                                    {"matterTypeTaxStatus","matter_type_tax_status"},
                                    {"nonHourlyBillingStatus","non_hourly_billing_status"},
                                    {"billingFormatCode","billing_format_code"},
                                    {"billingFrequency","billing_frequency"},
                                    {"billingMode","billing_mode"},
                                    {"minRetainer","minretainer"},
                                    {"minTrustRetainer","mintrustretainer"},
                                    {"flatFeeAmount"," flat_fee_amount"},
                                    {"salesTaxonFees","sales_tax_on_fees"},
                                    {"salesTaxonCosts","sales_tax_on_costs"},
                                    {"interestRate","interest_rate"},
                                    {"adminPercentage","admin_percentage"},
                                    {"feeDiscountPercentage","fee_discount_percentage"},
                                    {"defaultTrustAccount","default_trust_account"},
                                    {"splitBilling","split_billing"},
                                    {"inActive","inactive"},
                                    {"okToUseCC","oktousecc"},
                                    {"alwaysChargeCC", "always_charge_cc"}
        };

        /// <summary>
        /// Keys must match the property names exactly, because the row mapper and the select
        /// builders look entries up by those names; the values are the column names that rows are
        /// keyed by. The getter returns the same dictionary instance every time, so an entry added
        /// or changed by any caller is seen by every later lookup and query in the process.
        /// </summary>
        public static Dictionary<string, string> MatterActgModelMapToLorraTiaDB
        {
            get { return matterActgModelMapToLorraTiaDB; }
        }

        // Maps database rows to the model and returns a list as the datasource for the gridview
        public static List<MatterActgModel> mapDBToMatterActgModel(List<Dictionary<string, string>> dbFields)
        {
            // Each input row yields one model, in input order, and an empty row list gives an
            // empty result. Every row must hold every mapped column, otherwise the indexer throws
            // KeyNotFoundException and no partial list is returned.
            List<MatterActgModel> matterModelList = new List<MatterActgModel>();
            Dictionary<string, string> personModelMapToLorraTia = MatterActgModelMapToLorraTiaDB;

            foreach (Dictionary<string, string> dbField in dbFields)
            {
                MatterActgModel matterModel = new MatterActgModel();
                matterModel.matterNumber = dbField[personModelMapToLorraTia["matterNumber"]];
                matterModel.clientNumber = dbField[personModelMapToLorraTia["clientNumber"]];
                matterModel.originatingTkpr = dbField[personModelMapToLorraTia["originatingTkpr"]];
                matterModel.assignedTkpr = dbField[personModelMapToLorraTia["assignedTkpr"]];
                matterModel.matterTypeTaxStatus = dbField[personModelMapToLorraTia["matterTypeTaxStatus"]];
                matterModel.nonHourlyBillingStatus = dbField[personModelMapToLorraTia["nonHourlyBillingStatus"]];
                matterModel.billingFormatCode = dbField[personModelMapToLorraTia["billingFormatCode"]];
                matterModel.billingFrequency = dbField[personModelMapToLorraTia["billingFrequency"]];
                matterModel.billingMode = dbField[personModelMapToLorraTia["billingMode"]];
                matterModel.minRetainer = Convert.ToDouble(dbField[personModelMapToLorraTia["minRetainer"]]);
                matterModel.minTrustRetainer = Convert.ToDouble(dbField[personModelMapToLorraTia["minTrustRetainer"]]);
                matterModel.flatFeeAmount = Convert.ToDouble(dbField[personModelMapToLorraTia["flatFeeAmount"]]);
                matterModel.salesTaxonFees = dbField[personModelMapToLorraTia["salesTaxonFees"]];
                matterModel.salesTaxonCosts = dbField[personModelMapToLorraTia["salesTaxonCosts"]];
                matterModel.interestRate = dbField[personModelMapToLorraTia["interestRate"]];
                matterModel.adminPercentage = dbField[personModelMapToLorraTia["adminPercentage"]];
                matterModel.feeDiscountPercentage = Convert.ToDouble(dbField[personModelMapToLorraTia["feeDiscountPercentage"]]);
                matterModel.defaultTrustAccount = dbField[personModelMapToLorraTia["defaultTrustAccount"]];
                // The variable m is shared by all four flags, but it is read only when TryParse
                // succeeds, so a value left over from an earlier flag never reaches a later one.
                Boolean m;
                // Boolean.TryParse accepts only "true" or "false", ignoring case and surrounding
                // white space. A stored "1", "Y" or empty string fails and leaves the flag null
                // rather than false.
                matterModel.splitBilling = Boolean.TryParse(dbField[personModelMapToLorraTia["splitBilling"]], out m) ? m : (Boolean?)null;
                matterModel.inActive = Boolean.TryParse(dbField[personModelMapToLorraTia["inActive"]], out m) ? m : (Boolean?)null;
                matterModel.okToUseCC = Boolean.TryParse(dbField[personModelMapToLorraTia["okToUseCC"]], out m) ? m : (Boolean?)null;
                matterModel.alwaysChargeCC = Boolean.TryParse(dbField[personModelMapToLorraTia["alwaysChargeCC"]], out m) ? m : (Boolean?)null;
                matterModelList.Add(matterModel);
            }
            return matterModelList;
        }
        /// <summary>
        /// Static initializers run once, in textual order, when the class is first used.
        /// currentTable is therefore resolved once and shared. defaultSortField, on the next line,
        /// needs the dictionary declared above it to be built already.
        /// </summary>
        public static TableProperties currentTable = TableMap.GetTableMap("MatterActg");
        private static String defaultSortField = matterActgModelMapToLorraTiaDB["matterNumber"];
        //Get the model to database map generate the sql to retrieve from the data source (call SelectStmt
        public static SelectStmt mapMatterModelToDB(string where = "", LorraTia.Common.Models.Paging paging = null)
        {
            // The simple filter names three model properties, each typed AnsiString. These are
            // keys of the map passed alongside, not column names. A new filter is built on every
            // call, so nothing here is shared between requests.
            LorraTia.Common.Models.SimpleFilter simpleFilter = new LorraTia.Common.Models.SimpleFilter();
            simpleFilter.fieldNameList = new List<LorraTia.Common.Models.SimpleFilter.FilterFields>();
            simpleFilter.fieldNameList.Add(new LorraTia.Common.Models.SimpleFilter.FilterFields() { FieldName = "matterNumber", FieldType = DbType.AnsiString  });
            simpleFilter.fieldNameList.Add(new LorraTia.Common.Models.SimpleFilter.FilterFields() { FieldName = "clientNumber", FieldType = DbType.AnsiString  });
            simpleFilter.fieldNameList.Add(new LorraTia.Common.Models.SimpleFilter.FilterFields() { FieldName = "billingFormatCode", FieldType = DbType.AnsiString });

            // where defaults to an empty string and paging to null. Both are passed through
            // unchanged with defaultSortField to the paging generator.
            return DataAccessLayer.Common.SelectGenerateWithPaging.mapSelect(matterActgModelMapToLorraTiaDB,  currentTable, defaultSortField,simpleFilter, where, paging);
        }

        //Get the model to database map generate the sql to retrieve from the data source (call SelectStmt
        public static SelectStmt mapMatterActgModelToDB(List<SqlParams> sqlParams = null)
        {
            //Perform Where clause for SQLParams where the model and the database fields do not map
            string sqlWhere = "";
            // With no parameters the where clause stays empty and null is passed on as sqlParams,
            // so this method adds no conditions.
            if (sqlParams != null)
            {
                sqlWhere = WhereGenerate.mapGenerateWhereClause(sqlParams, currentTable);
            }

            // Unlike mapMatterModelToDB, this path uses the non-paging generator and passes no
            // simple filter or sort field.
            return DataAccessLayer.Common.SelectGenerate.mapSelect( matterActgModelMapToLorraTiaDB, currentTable, sqlWhere, sqlParams);
        }
    }
}
