/*
 * Converts system setup records between database rows and SystemSetupModel objects, and builds the
 * select statement that fetches those rows. One static dictionary pairs each model property name
 * with its column name. mapSystemSetupModelToDB walks that dictionary to list every column in the
 * SELECT, and mapDBToSystemSetupModel looks up the same column names in each returned row to fill
 * a model. Rows arrive as string-to-string dictionaries, so boolean, number and date properties
 * are parsed from text and become null when parsing fails. The table name, alias and joinable
 * tables come from the shared currentTable properties.
 */
using System;
using System.Collections.Generic;
using LorraTia.DataAccessLayer.Common;

namespace LorraTia.Domain.Setting.Model
{

    // Model to define SystemSetup Database fields

    public class SystemSetupModel
    {

        /// <summary>
        /// Text properties are copied from the row unchanged, so a null or empty column value stays
        /// null or empty here.
        /// </summary>
        public String companyName { get; set; }
        public String address1 { get; set; }
        public String address2 { get; set; }
        public String city { get; set; }
        public String state { get; set; }
        public String zip { get; set; }
        /// <summary>
        /// Identifier fields such as federalTaxId, phoneNumber and zip stay strings, so formatting
        /// characters and leading zeros in the column pass through unchanged.
        /// </summary>
        public String federalTaxId { get; set; }
        public String phoneNumber { get; set; }
        public String faxNumber { get; set; }
        public String dataNumber { get; set; }
        public String cashAccrual { get; set; }
        /// <summary>
        /// Nullable booleans are set by mapDBToSystemSetupModel with Boolean.TryParse, which
        /// accepts only "true" or "false" in any letter case. A column holding "1" or "Y" therefore
        /// ends up null rather than true.
        /// </summary>
        public Boolean? clientsAutoNum { get; set; }
        public Boolean? matterAutoNum { get; set; }
        public Boolean? uniqueMatters { get; set; }
        public String setupPassword { get; set; }
        public String trustCheckType { get; set; }
        public String operatingCheckType { get; set; }
        public String payrollCheckType { get; set; }
        public Boolean? imagingSupport { get; set; }
        public Boolean? requireLogins { get; set; }
        public Boolean? forceDoubleSidedEntry { get; set; }
        public Boolean? forcePostingReports { get; set; }
        public Boolean? postOnTicketDate { get; set; }
        /// <summary>
        /// Parsed with int.TryParse, so text with a decimal point such as "3.0", or a value outside
        /// the Int32 range, yields null.
        /// </summary>
        public int? taxTableCode { get; set; }
        public Boolean? autoTrustCheck { get; set; }
        public String firmVendorNumber { get; set; }
        public Boolean? allowTrustOverDraw { get; set; }
        /// <summary>
        /// Parsed like taxTableCode; an empty column gives null, not 0.
        /// </summary>
        public int? companyId { get; set; }
        /// <summary>
        /// salesTaxOnFees and salesTaxOnCosts are strings, unlike salesTaxLimit, which is parsed as
        /// a decimal.
        /// </summary>
        public String salesTaxOnFees { get; set; }
        public String salesTaxOnCosts { get; set; }
        /// <summary>
        /// interestRate and adminPercentage are kept as text, so a value such as "1.5" is neither
        /// checked nor converted by the row mapper. Callers must parse it themselves if they need a
        /// number.
        /// </summary>
        public String interestRate { get; set; }
        public String adminPercentage { get; set; }
        public Boolean? forcePasswordChange { get; set; }
        public String firmsEMailAddress { get; set; }
        public Boolean? mattersLeadingZero { get; set; }
        public Boolean? clientsLeadingZero { get; set; }
        public Boolean? forceActivityCodes { get; set; }
        /// <summary>
        /// Parsed with DateTime.TryParse under the current culture, so the same text can give
        /// different dates on differently configured servers. Empty or unparseable text gives null,
        /// and lastGLMergeDate follows the same rule.
        /// </summary>
        public DateTime? lastAPMergeDate { get; set; }
        public DateTime? lastGLMergeDate { get; set; }
        public int? auditTrailLength { get; set; }
        /// <summary>
        /// Stored as text, so any leading zeros in the column survive the mapping.
        /// </summary>
        public String lastClientNumUsed { get; set; }
        public String lastMatterNumUsed { get; set; }
        public Boolean? createVendorLedgerforAll { get; set; }
        public Boolean? saveBills { get; set; }
        public Boolean? acceptCreditCards { get; set; }
        public String accountToken { get; set; }
        public Boolean? amex { get; set; }
        public Boolean? masterCard { get; set; }
        public Boolean? visa { get; set; }
        public Boolean? discover { get; set; }
        public String currencyWord { get; set; }
        public Boolean? allowDeletions { get; set; }
        /// <summary>
        /// region, xChargeCC, xChargeCheck and ccProvider are parsed with Double.TryParse under the
        /// current culture, so how a text like "1.5" is read depends on that culture's separators.
        /// Text that does not parse gives null.
        /// </summary>
        public Double? region  { get; set; }
        public String xChargeServerID  { get; set; }
        public String xChargeServerPassword { get; set; }
        public Double? xChargeCC { get; set; }
        public Double? xChargeCheck { get; set; }
        public String operatingDepositAccount { get; set; }
        public String trustDepositAccount { get; set; }
        public String operatingCCMId { get; set; }
        public String operatingACHMId { get; set; }
        public String trustCCMId { get; set; }
        public String trustACHMId { get; set; }
        public Boolean? allowFeeDiscount { get; set; }
        public String lawPayURL { get; set; }
        public String lawPayPrivateToken { get; set; }
        public String lawPayTrustDepositAccount { get; set; }
        public Double? ccProvider { get; set; }
        /// <summary>
        /// Property aCH maps to column ach. Its key in the map must keep the same casing, because
        /// lookups use the property name as a literal, case-sensitive dictionary key.
        /// </summary>
        public Boolean? aCH { get; set; }
        public String operatingLPCCId { get; set; }
        public String operatingLPACHId { get; set; }
        public String trustLPCCId { get; set; }
        public String trustLPACHId { get; set; }
        public String chargeIOUrl { get; set; }
        /// <summary>
        /// fiscalYearEndDate, on the following lines, is kept as text and is not parsed the way the
        /// merge dates are.
        /// </summary>
        public Boolean? fiscalIsCalendar { get; set; }
        public String fiscalYearEndDate { get; set; }
        public String lawPayPublicToken { get; set; }
        public Boolean? trackClientPaymentsReceivedForVendors { get; set; }
        /// <summary>
        /// This is the only decimal property. decimal.TryParse keeps base-10 digits exactly, so
        /// "0.1" is stored as exactly 0.1 rather than as the nearest double.
        /// </summary>
        public decimal? salesTaxLimit { get; set; }

    }

    // Static class mapping lorraTia API fields to LorraTia DB Fields

    public static class SystemSetupModelMap 
    {
    
        /// <summary>
        /// Keys must match SystemSetupModel property names exactly, and values are the column
        /// names; both mapping methods read this dictionary. A renamed key makes
        /// mapDBToSystemSetupModel throw KeyNotFoundException at its lookup. Adding an entry adds a
        /// column to every generated SELECT automatically, but the row mapper fills a property only
        /// if it also has its own line in the initializer. Column names mix styles, e.g.
        /// companyName to company_name but forceDoubleSidedEntry to forcedoublesidedentry, so each
        /// must be copied from the table rather than derived.
        /// </summary>
        static Dictionary<String, String> systemSetupModelMapToLorraTiaDB = 
            new Dictionary<String, String>()
        {
            {"companyName", "company_name" },

            {"address1", "address_1" },

            { "address2", "address_2" },

            { "city", "city" },

            { "state", "state" },

            { "zip", "zip" },

            { "federalTaxId", "federal_tax_id" },

            { "phoneNumber", "phone_number" },

            { "faxNumber", "fax_number" },

            { "dataNumber", "data_number" },

            { "cashAccrual", "cash_accrual" },

            { "clientsAutoNum", "clients_auto_num" },

            {  "matterAutoNum", "matter_auto_num" },

            { "uniqueMatters", "unique_matters" },

            { "setupPassword", "setup_password" },

            { "trustCheckType", "trust_check_type" },

            { "operatingCheckType", "operating_check_type" },

            { "payrollCheckType",  "payroll_check_type" },

            { "imagingSupport", "imaging_support" },

            { "requireLogins", "require_logins" },

            { "forceDoubleSidedEntry",  "forcedoublesidedentry" },

            { "forcePostingReports", "forcepostingreports" },

            { "postOnTicketDate", "post_on_ticket_date" },

            { "taxTableCode", "tax_table_code" },

            { "autoTrustCheck", "auto_trust_check" },

            { "firmVendorNumber", "firm_vendor_number" },

            { "allowTrustOverDraw", "allow_trust_overdraw" },

            { "companyId", "company_id" },

            { "salesTaxOnFees", "sales_tax_on_fees" },

            { "salesTaxOnCosts", "sales_tax_on_costs" },

            { "interestRate", "interest_rate" },

            { "adminPercentage", "admin_percentage" },

            { "forcePasswordChange",  "forcepasswordchange" },

            { "firmsEMailAddress", "firms_e_mail_address" },

            { "mattersLeadingZero", "matters_leading_zero" },

            { "clientsLeadingZero", "clients_leading_zero" },

            { "forceActivityCodes", "forceactivitycodes" },

            { "lastAPMergeDate", "last_ap_merge_date" },

            { "lastGLMergeDate", "last_gl_merge_date" },

            { "auditTrailLength", "audit_trail_length" },

            { "lastClientNumUsed", "last_client_num_used" },

            { "lastMatterNumUsed", "last_matter_num_used" },

            { "createVendorLedgerforAll", "createvendorledgerforall" },

            { "saveBills", "savebills" },

            { "acceptCreditCards", "acceptcreditcards" },

            { "accountToken", "accounttoken" },

            { "amex", "amex" },

            { "masterCard", "mastercard" },

            { "visa", "visa" },

            { "discover", "discover" },

            { "currencyWord", "currency_word" },

            { "allowDeletions", "allow_deletions" },

            { "region", "region" },

            { "xChargeServerID", "xchargeserverid" },

            { "xChargeServerPassword", "xchargeserverpassword" },

            { "xChargeCC", "xchargecc" },

            { "xChargeCheck", "xchargecheck" },

            { "operatingDepositAccount", "operatingdepositaccount" },

            { "trustDepositAccount", "trustdepositaccount" },

            { "operatingCCMId", "operatingccmid" },

            { "operatingACHMId", "operatingachmid" },

            { "trustCCMId", "trustccmid" },

            { "trustACHMId", "trustachmid" },

            { "allowFeeDiscount", "allowfeediscount" },

            { "lawPayURL", "lawpayurl" },

            { "lawPayPrivateToken", "lawpayprivatetoken" },

            { "lawPayTrustDepositAccount", "lawpaytrustdepositaccount" },

            { "ccProvider", "ccprovider" },

            { "aCH", "ach" },

            { "operatingLPCCId", "operatinglpccid" },

            { "operatingLPACHId", "operatinglpachid" },

            { "trustLPCCId", "trustlpccid" },

            { "trustLPACHId", "trustlpachid" },

            { "chargeIOUrl", "chargeiourl" },

            { "fiscalIsCalendar", "fiscaliscalendar" },

            { "fiscalYearEndDate", "fiscalyearenddate" },

            { "lawPayPublicToken", "lawpaypublictoken" },

            {"trackClientPaymentsReceivedForVendors", "track_client_payments_received_for_vendors" },

            { "salesTaxLimit", "salestaxlimit"}
        };


        /// <summary>
        /// Exposes the shared static dictionary itself, not a copy. Any entry a caller adds or
        /// removes therefore changes later SELECT lists and row mappings for the whole process.
        /// </summary>
        public static Dictionary<String, String> SystemSetupModelMapToLorraTiaDB 
        {      get
               {
                      return systemSetupModelMapToLorraTiaDB;
               }
        }


        // Maps database fields to Model

        public static List<SystemSetupModel> mapDBToSystemSetupModel(List<Dictionary<String, String>> dbFields)
        {
            // Builds one SystemSetupModel per row, in input order. An empty list gives an empty
            // result, and a null list throws when the foreach starts. Every row must contain every
            // mapped column as a key; otherwise the dbField indexer throws KeyNotFoundException
            // and no list is returned. Example: a row with clients_auto_num "True", tax_table_code
            // "3" and region "abc" gives clientsAutoNum true, taxTableCode 3 and region null.
            List<SystemSetupModel> mapedLorraTiaAPI = new List<SystemSetupModel>();

            // Assign Local Model map dictionary 

            Dictionary<String, String> mapToDBDict = SystemSetupModelMapToLorraTiaDB;

            foreach (Dictionary<String, String> dbField in dbFields)  // Loop through db fields 
                                                                      // Can be one or many rows
            {


                // temp fields used for Booleans and Integer values

                bool outBool;
                // outBool, outInt, outDouble and outDecimal are reused by every TryParse of their
                // type. Each call writes its out value before the conditional reads it, so no
                // value carries over from one property to the next. outDateTime is declared inline
                // at lastAPMergeDate and reused for lastGLMergeDate.
                int outInt;
                double outDouble;
                decimal outDecimal; 



                // Assign each db field to model field

                SystemSetupModel lorraTiaFields = new SystemSetupModel()
                {
                    companyName = dbField[mapToDBDict["companyName"]],
                    address1 = dbField[mapToDBDict["address1"]],
                    address2 = dbField[mapToDBDict["address2"]],
                    city = dbField[mapToDBDict["city"]],
                    state = dbField[mapToDBDict["state"]],
                    zip = dbField[mapToDBDict["zip"]],
                    federalTaxId = dbField[mapToDBDict["federalTaxId"]],
                    phoneNumber = dbField[mapToDBDict["phoneNumber"]],
                    faxNumber = dbField[mapToDBDict["faxNumber"]],
                    dataNumber = dbField[mapToDBDict["dataNumber"]],
                    cashAccrual = dbField[mapToDBDict["cashAccrual"]],
                    clientsAutoNum = Boolean.TryParse(dbField[mapToDBDict["clientsAutoNum"]],
                            out outBool) ? (bool?)outBool : null,
                    matterAutoNum = Boolean.TryParse(dbField[mapToDBDict["matterAutoNum"]],
                            out outBool) ? (bool?)outBool : null,
                    uniqueMatters = Boolean.TryParse(dbField[mapToDBDict["uniqueMatters"]],
                            out outBool) ? (bool?)outBool : null,
                    setupPassword = dbField[mapToDBDict["setupPassword"]],
                    trustCheckType = dbField[mapToDBDict["trustCheckType"]],
                    operatingCheckType = dbField[mapToDBDict["operatingCheckType"]],
                    payrollCheckType = dbField[mapToDBDict["payrollCheckType"]],
                    imagingSupport = Boolean.TryParse(dbField[mapToDBDict["imagingSupport"]],
                            out outBool) ? (bool?)outBool : null,
                    requireLogins = Boolean.TryParse(dbField[mapToDBDict["requireLogins"]],
                            out outBool) ? (bool?)outBool : null,
                    forceDoubleSidedEntry = Boolean.TryParse(dbField[mapToDBDict["forceDoubleSidedEntry"]],
                            out outBool) ? (bool?)outBool : null,
                    forcePostingReports = Boolean.TryParse(dbField[mapToDBDict["forcePostingReports"]],
                            out outBool) ? (bool?)outBool : null,
                    postOnTicketDate = Boolean.TryParse(dbField[mapToDBDict["postOnTicketDate"]],
                            out outBool) ? (bool?)outBool : null,
                    taxTableCode = int.TryParse(dbField[mapToDBDict["taxTableCode"]],
                            out outInt) ? (int?)outInt : null,
                    autoTrustCheck = Boolean.TryParse(dbField[mapToDBDict["autoTrustCheck"]],
                            out outBool) ? (bool?)outBool : null,
                    firmVendorNumber = dbField[mapToDBDict["firmVendorNumber"]],
                    allowTrustOverDraw = Boolean.TryParse(dbField[mapToDBDict["allowTrustOverDraw"]],
                            out outBool) ? (bool?)outBool : null,
                    companyId = int.TryParse(dbField[mapToDBDict["companyId"]],
                            out outInt) ? (int?)outInt : null,
                    salesTaxOnFees = dbField[mapToDBDict["salesTaxOnFees"]],
                    salesTaxOnCosts = dbField[mapToDBDict["salesTaxOnCosts"]],
                    interestRate = dbField[mapToDBDict["interestRate"]],
                    adminPercentage = dbField[mapToDBDict["adminPercentage"]],
                    forcePasswordChange = Boolean.TryParse(dbField[mapToDBDict["forcePasswordChange"]],
                            out outBool) ? (bool?)outBool : null,
                    firmsEMailAddress = dbField[mapToDBDict["firmsEMailAddress"]],
                    mattersLeadingZero = Boolean.TryParse(dbField[mapToDBDict["mattersLeadingZero"]],
                            out outBool) ? (bool?)outBool : null,
                    clientsLeadingZero = Boolean.TryParse(dbField[mapToDBDict["clientsLeadingZero"]],
                            out outBool) ? (bool?)outBool : null,
                    forceActivityCodes = Boolean.TryParse(dbField[mapToDBDict["forceActivityCodes"]],
                            out outBool) ? (bool?)outBool : null,
                    lastAPMergeDate = DateTime.TryParse(dbField[mapToDBDict["lastAPMergeDate"]],
                            out DateTime outDateTime) ? (DateTime?)outDateTime : null,
                    lastGLMergeDate = DateTime.TryParse(dbField[mapToDBDict["lastGLMergeDate"]],
                            out outDateTime) ? (DateTime?)outDateTime : null,
                    auditTrailLength = int.TryParse(dbField[mapToDBDict["auditTrailLength"]],
                            out outInt) ? (int?)outInt : null,
                    lastClientNumUsed = dbField[mapToDBDict["lastClientNumUsed"]],
                    lastMatterNumUsed = dbField[mapToDBDict["lastMatterNumUsed"]],
                    createVendorLedgerforAll = Boolean.TryParse(dbField[mapToDBDict["createVendorLedgerforAll"]],
                            out outBool) ? (bool?)outBool : null,
                    saveBills = Boolean.TryParse(dbField[mapToDBDict["saveBills"]],
                            out outBool) ? (bool?)outBool : null,
                    acceptCreditCards = Boolean.TryParse(dbField[mapToDBDict["acceptCreditCards"]],
                            out outBool) ? (bool?)outBool : null,
                    accountToken = dbField[mapToDBDict["accountToken"]],
                    amex = Boolean.TryParse(dbField[mapToDBDict["amex"]],
                            out outBool) ? (bool?)outBool : null,
                    masterCard = Boolean.TryParse(dbField[mapToDBDict["masterCard"]],
                            out outBool) ? (bool?)outBool : null,
                    visa = Boolean.TryParse(dbField[mapToDBDict["visa"]],
                            out outBool) ? (bool?)outBool : null,
                    discover = Boolean.TryParse(dbField[mapToDBDict["discover"]],
                            out outBool) ? (bool?)outBool : null,
                    currencyWord = dbField[mapToDBDict["currencyWord"]],
                    allowDeletions = Boolean.TryParse(dbField[mapToDBDict["allowDeletions"]],
                            out outBool) ? (bool?)outBool : null,
                    region = Double.TryParse(dbField[mapToDBDict["region"]],
                            out outDouble) ? (Double?)outDouble : null,
                    xChargeServerID = dbField[mapToDBDict["xChargeServerID"]],
                    xChargeServerPassword = dbField[mapToDBDict["xChargeServerPassword"]],
                    xChargeCC = Double.TryParse(dbField[mapToDBDict["xChargeCC"]],
                            out outDouble) ? (Double?)outDouble : null,
                    xChargeCheck = Double.TryParse(dbField[mapToDBDict["xChargeCheck"]],
                            out outDouble) ? (Double?)outDouble : null,
                    operatingDepositAccount = dbField[mapToDBDict["operatingDepositAccount"]],
                    trustDepositAccount = dbField[mapToDBDict["trustDepositAccount"]],
                    operatingCCMId = dbField[mapToDBDict["operatingCCMId"]],
                    operatingACHMId = dbField[mapToDBDict["operatingACHMId"]],
                    trustCCMId = dbField[mapToDBDict["trustCCMId"]],
                    trustACHMId = dbField[mapToDBDict["trustACHMId"]],
                    allowFeeDiscount = Boolean.TryParse(dbField[mapToDBDict["allowFeeDiscount"]],
                            out outBool) ? (bool?)outBool : null,
                    lawPayURL = dbField[mapToDBDict["lawPayURL"]],
                    lawPayPrivateToken = dbField[mapToDBDict["lawPayPrivateToken"]],
                    lawPayTrustDepositAccount = dbField[mapToDBDict["lawPayTrustDepositAccount"]],
                    ccProvider = Double.TryParse(dbField[mapToDBDict["ccProvider"]],
                            out outDouble) ? (Double?)outDouble : null,
                    aCH = Boolean.TryParse(dbField[mapToDBDict["aCH"]],
                            out outBool) ? (bool?)outBool : null,
                    operatingLPCCId = dbField[mapToDBDict["operatingLPCCId"]],
                    operatingLPACHId = dbField[mapToDBDict["operatingLPACHId"]],
                    trustLPCCId = dbField[mapToDBDict["trustLPCCId"]],
                    trustLPACHId = dbField[mapToDBDict["trustLPACHId"]],
                    chargeIOUrl = dbField[mapToDBDict["chargeIOUrl"]],
                    fiscalIsCalendar = Boolean.TryParse(dbField[mapToDBDict["fiscalIsCalendar"]],
                            out outBool) ? (bool?)outBool : null,
                    fiscalYearEndDate = dbField[mapToDBDict["fiscalYearEndDate"]],
                    lawPayPublicToken = dbField[mapToDBDict["lawPayPublicToken"]],
                    trackClientPaymentsReceivedForVendors = Boolean.TryParse(
                        dbField[mapToDBDict["trackClientPaymentsReceivedForVendors"]],
                            out outBool) ? (bool?)outBool : null,
                    salesTaxLimit = decimal.TryParse(dbField[mapToDBDict["salesTaxLimit"]],
                            out outDecimal) ? (decimal?)outDecimal : null
            };

                // Add (lorraTiaapiFields) to the List
                mapedLorraTiaAPI.Add(lorraTiaFields);
            }
            // The results are new objects separate from the input dictionaries, so changing a
            // model does not change the row data.
            return mapedLorraTiaAPI;
        }

        /// <summary>
        /// Produces a SelectStmt with three parts. Select lists every mapped column, From names the
        /// table with its alias plus any joins the filter needs, and Where is the caller's text
        /// used verbatim. The where text is not parsed, so it must already be valid SQL for this
        /// table alias. It must not be null, because where.Contains is called on it for each join
        /// the table defines.
        /// </summary>
        public static SelectStmt mapSystemSetupModelToDB(String where = "")
        {
            // Generate a select statement from model

            // Empty 

            String fields = "";


            // Returned Class 

            SelectStmt selectStmt = new SelectStmt();


            // Local Map

            Dictionary<String, String> mapToDBDict = SystemSetupModelMapToLorraTiaDB;


            // For each new db field select (select statement will map db fields to model fields, mapSystemSetupToDB)

            foreach (KeyValuePair<string, string> kvp in mapToDBDict)
            {
                // Each column is written as alias.[column] followed by ", ". Example: if the alias
                // were s, the first two entries give "s.[company_name], s.[address_1], ". Columns
                // appear in the dictionary's enumeration order. currentTable is a static field
                // declared at the end of the class and initialised once from TableMap for
                // "SystemSetup" before these methods read it.
                fields += currentTable.DBTableAlias + ".[" + kvp.Value + "], ";


            }

            // Trim off last ", "

            fields = fields.TrimEnd();

            // Two trims are needed: TrimEnd() first strips the trailing space, then TrimEnd(',')
            // strips the comma. For "s.[city], s.[zip], " the steps give "s.[city], s.[zip]," and
            // then "s.[city], s.[zip]". In the other order the comma would stay, because the
            // string would still end in a space.
            fields = fields.TrimEnd(',');

            // Assign fields to Select part of Statement

            selectStmt.Select = fields;

            // generate from 

            selectStmt.From = currentTable.DBTableName + " as " + currentTable.DBTableAlias;

            // Generate Joins if they exist in where statement

            foreach (KeyValuePair<string, string> kvp in currentTable.joins)
            {
                // A join is added only when its key appears in the where text as a case-sensitive
                // substring, so a filter that refers to a joined table pulls in that join. Each
                // matching key adds its own join. Example: with a join keyed "x." and where "x.id
                // = 1", the stored join text is appended to From with no separator, so it must
                // carry its own leading space.
                if (where.Contains(kvp.Key))
                { selectStmt.From += currentTable.joins[kvp.Key]; }
            }




            // Assign Where Statement

            selectStmt.Where = where;




            // return the compleled select statement

            return selectStmt;
        }








        // TableProperies are Table spesific elements needed to generate proper sql

        private static TableProperties currentTable = TableMap.GetTableMap("SystemSetup");

    }
}
