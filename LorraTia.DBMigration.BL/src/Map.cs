/*
 * Maps a source database schema and its data onto PostgreSQL during a migration. It turns table
 * and column names into PostgreSQL names, picks a column type from the source field type with
 * per-column overrides, and rewrites certain column values as rows are copied: COM-based decoding,
 * hex encoding, and passing values through PGCrypto_BCrypt on the destination database. It also
 * supplies SQL script resources and the database creation script, and translates xSQL filter text
 * into PostgreSQL syntax. GetCustomMapping, SisterTableKeyColCheck and GetFieldValue_ADS2PG all
 * key their column rules on the same lowercase "table.column" string, so a column's type override
 * and its value conversion must use matching keys. The static dictOfHash carries values between
 * calls: the lawusers.id conversion stores its result under the row's pk, and the lawusers.hash
 * conversion of the same row reads it, so the id column has to be converted first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using LorraTia.AdvantageProvider;
using static LorraTia.AdvantageProvider.AdvantageFieldTypes;
using LorraTia.DBMigration.BL.Properties;
using LorraTia.DBMigration.BL.Services;
using LorraTia.PostgresProvider;

namespace LorraTia.DBMigration.BL
{
    /// <summary>
    /// Holds no instance state. dictOfHash is its only mutable static field, and nothing in this
    /// class removes entries from it, so its values stay for the life of the process, across tables
    /// and runs.
    /// </summary>
    public static class Map
    {
        /// <summary>
        /// Derives a PostgreSQL column name from the source column's Name only; Parent and the type
        /// fields are not read. The steps run in a fixed order: trim, lowercase, separator
        /// replacement, an "ab" prefix for a leading non-letter, an "ab" prefix for a reserved
        /// word, and finally the exception table. For " Due Day of Month (1-31) " the text before
        /// the exception lookup is "due_day_of_month__1_31_", which the table turns into
        /// "due_day_of_month".
        /// </summary>
        public static string GetFieldName_ADS2PG(SystemColumns systemColumns)
        {
            string newFieldName = systemColumns.Name;
            // Trimming comes first so that leading and trailing spaces do not become underscores
            // in the replacements below.
            newFieldName = newFieldName.Trim();
            newFieldName = newFieldName.ToLower();
            // " / " is replaced before the single space and the bare "/", so "A / B" becomes "a_b"
            // rather than "a___b".
            newFieldName = newFieldName.Replace(" / ", "_");
            newFieldName = newFieldName.Replace(" ", "_");
            newFieldName = newFieldName.Replace("/", "_");
            // Spaces are already underscores by now, so "Check #" passes through "check_#" and
            // ends as "check_num".
            newFieldName = newFieldName.Replace("#", "num");
            newFieldName = newFieldName.Replace("-", "_");
            // Parentheses become underscores rather than being removed, so "(1-31)" leaves
            // underscores at both ends; any exception key for such a name must use that
            // underscored form.
            newFieldName = newFieldName.Replace("(", "_");
            newFieldName = newFieldName.Replace(")", "_");
            // Reads the first character, so a Name that is empty or only whitespace throws
            // IndexOutOfRangeException here. A name starting with a digit or a symbol other than
            // "_" gets "ab" in front: "1099 Rent Balance" becomes "1099_rent_balance", then
            // "ab1099_rent_balance", and the exception table renames it "rent_balance_1099".
            if (!char.IsLetter(newFieldName[0]) && newFieldName[0] != '_')
            {
                newFieldName = "ab" + newFieldName;
            }
            // Checked after the digit prefix, so the reserved-word test sees the prefixed form. A
            // name the list reports as reserved gains "ab" in front, the same prefix
            // GetTableName_ADS2PG uses for tables.
            if (PostgresReservedWords.IsWordReserved(newFieldName))
            {
                newFieldName = "ab" + newFieldName;
            }

            // Runs last, so exception keys must be spelled exactly as the earlier steps leave the
            // name, including any "ab" prefix. A name not in the table passes through unchanged.
            newFieldName = HandleFieldNameExceptions(newFieldName);

            return newFieldName;
        }

        /// <summary>
        /// Overload for a bare name. Only Name is set on the temporary SystemColumns, which is
        /// enough because the other overload reads nothing else.
        /// </summary>
        public static string GetFieldName_ADS2PG(string fieldName)
        {
            return GetFieldName_ADS2PG(new SystemColumns() { Name = fieldName });
        }

        /// <summary>
        /// Compares the name against every key in turn, exactly and case-sensitively. No value in
        /// FieldNameExceptions is itself a key, so at most one rename applies, whatever the
        /// enumeration order.
        /// </summary>
        private static string HandleFieldNameExceptions(string newFieldName)
        {
            foreach (KeyValuePair<string, string> exception in FieldNameExceptions)
            {
                if (newFieldName == exception.Key)
                {
                    newFieldName = exception.Value;
                }
            }

            return newFieldName;
        }

        /// <summary>
        /// Final renames for names that the generic rules turn into awkward forms. Keys are
        /// post-transformation names and values are the names written to PostgreSQL. A key equal to
        /// an existing value would make the result depend on enumeration order, because the loop
        /// keeps comparing after a rename.
        /// </summary>
        private static readonly Dictionary<string, string> FieldNameExceptions =
            new Dictionary<string, string>()
            {
                { "due_day_of_month__1_31_", "due_day_of_month" },
                { "unique_identifer", "unique_identifier" },
                { "ab1099_rent_balance", "rent_balance_1099" },
                { "ab1099_legal_balance", "legal_balance_1099" },
            };

        /// <summary>
        /// Chooses the PostgreSQL type for one column in three stages. It takes the default entry
        /// for its Field_Type from LoadFieldType_ADS2PG, applies any per-column override from
        /// GetCustomMapping, then expands the bracketed size placeholders with the column's length
        /// and scale. Parent and Name must both be non-null, because the override key is built from
        /// them.
        /// </summary>
        public static PGFieldTypeMetaData GetFieldType_ADS2PG(SystemColumns systemColumns)
        {
            Dictionary<ADSFieldType, PGFieldTypeMetaData> fieldTypesDictionary =
                LoadFieldType_ADS2PG();

            // The indexer throws KeyNotFoundException for a Field_Type missing from the map, so an
            // unmapped source type fails here, before the more descriptive exception below is
            // reached.
            PGFieldTypeMetaData pgFieldTypeMetaData = fieldTypesDictionary[systemColumns.Field_Type];

            // The bool result is ignored. The ref argument is replaced only when the column has an
            // override; otherwise the default metadata is kept.
            GetCustomMapping(systemColumns, ref pgFieldTypeMetaData);

            string dataType = pgFieldTypeMetaData.DataType;
            // Metadata whose DataType is empty or whitespace counts as an unmapped type and stops
            // the migration, with the source type named in the message.
            if (string.IsNullOrWhiteSpace(dataType))
            {
                throw new Exception(
                    $@"Advantage Datatype Not Found. Either it is invalid or not set up in the mapping tables. {systemColumns.Field_Type}"
                    );
            }

            dataType = dataType.Replace("[ (n) ]", $"({systemColumns.Field_Length})");
            dataType = dataType.Replace("[ (p) ]", $"({systemColumns.Field_Length})");
            dataType = dataType.Replace("[ (s) ]", $"({systemColumns.Field_Decimal})");
            dataType = dataType.Replace("[ (p,\u00A0s) ]",
                $"({systemColumns.Field_Length}, {systemColumns.Field_Decimal})");
            // The optional time zone markers become real SQL text with spaces around them, rather
            // than being dropped.
            dataType = dataType.Replace("[ without time zone ]", " without time zone ");
            dataType = dataType.Replace("[ with time zone ]", " with time zone ");
            // Matches the substring anywhere, so any type text containing "serial" gains " primary
            // key" after it. Fixed overrides such as "character(40)" contain none of these markers
            // and pass through unchanged.
            dataType = dataType.Replace("serial", "serial primary key");


            // Writes the expanded text back into the metadata object that was looked up, and
            // returns that same object.
            pgFieldTypeMetaData.DataType = dataType;

            return pgFieldTypeMetaData;
        }
        
        /*
         *  This function maps fields to their correct datatypes in PG
         * it returns the Postgres Field Type
         * and a bool - 'false' if not found in the Custom list provided
         */
        private static bool GetCustomMapping(SystemColumns systemColumns,
            ref PGFieldTypeMetaData pGFieldTypeMetaData)
        {
            // The key is the trimmed, lowercased parent and column names joined by a dot, with
            // inner spaces kept: "Cash Receipts" and " Amount " give "cash receipts.amount". Every
            // case label below must be written in that form to match.
            string fieldName = systemColumns.Parent.Trim().ToLower() + "." +
                               systemColumns.Name.Trim().ToLower();


            // The pattern is unanchored: any four characters, a literal dot, then "fk_ab" and a
            // digit, anywhere in the key. "post bills.fk_ab1" matches, while "abc.fk_ab1" does
            // not, because only three characters precede the dot. SisterTableKeyColCheck uses the
            // same pattern, so the columns typed FOREIGNKEY here are the ones it fills with the
            // row's pk.
            Regex regexPk = new Regex(@"....\.fk_ab\d");
            if (regexPk.Matches(fieldName).Count > 0)
            {
                // This test runs before the switch, so a foreign-key column takes FOREIGNKEY even
                // if its key also appears in a case below.
                pGFieldTypeMetaData =
                    PostgresFieldTypes.GetFieldType()[PGFieldType.FOREIGNKEY];


                return true;
            }


            // A key with no case falls out of the switch and returns false, leaving the caller's
            // default type in place.
            switch (fieldName)
            {
                case "accounts payable unprinted checks.transactionid":
                case "cash disbursements.transactionid":
                case "cash receipts.transactionid":
                case "client ledgers.transactionid":
                case "daily posted cash receipts.transactionid":
                case "deleted client ledgers.transactionid":
                case "deleted trust ledgers.transactionid":
                case "general ledger detail.transactionid":
                case "gst hst detail.transactionid":
                case "modification log.transactionid":
                case "sbcosts.transactionid":
                case "scheduled payments.transactionid":
                case "timekeeper cash receipts.transactionid":
                case "timekeeper writeoff detail.transactionid":
                case "timekeeper writeoff detail additional.transactionid":
                case "transaction log.transactionid":
                case "trust ledgers.transactionid":
                case "trust scheduled payments.transactionid":
                case "vendor detail.transactionid":
                case "write off detail.transactionid":
                    // Transaction id columns across these tables share one target type.
                    pGFieldTypeMetaData = PostgresFieldTypes.GetFieldType()[PGFieldType.TRANSACTIONID];
                    return true;

                case "xxthisisonlyaplaceholderxx":
                    pGFieldTypeMetaData = PostgresFieldTypes.GetFieldType()[PGFieldType.BYTEA];
                    return true;

                // Every label down to the DECIMAL assignment falls through to it. The list is
                // chosen column by column, not by meaning. Besides money amounts it holds rates,
                // hours and percentages, and also id and count columns such as "client
                // ledgers.transid" and "post client adjustments.number of items".
                case "lawppack.version":
                case "accounts payable unprinted checks.client amount 1":
                case "accounts payable unprinted checks.client amount 10":
                case "accounts payable unprinted checks.client amount 2":
                case "accounts payable unprinted checks.client amount 3":
                case "accounts payable unprinted checks.client amount 4":
                case "accounts payable unprinted checks.client amount 5":
                case "accounts payable unprinted checks.client amount 6":
                case "accounts payable unprinted checks.client amount 7":
                case "accounts payable unprinted checks.client amount 8":
                case "accounts payable unprinted checks.client amount 9":
                case "accounts payable unprinted checks.expense amount 1":
                case "accounts payable unprinted checks.expense amount 10":
                case "accounts payable unprinted checks.expense amount 2":
                case "accounts payable unprinted checks.expense amount 3":
                case "accounts payable unprinted checks.expense amount 4":
                case "accounts payable unprinted checks.expense amount 5":
                case "accounts payable unprinted checks.expense amount 6":
                case "accounts payable unprinted checks.expense amount 7":
                case "accounts payable unprinted checks.expense amount 8":
                case "accounts payable unprinted checks.expense amount 9":
                case "accounts payable unprinted checks.invoice amount":
                case "activity codes.hours 1":
                case "activity codes.hours 2":
                case "activity codes.hours 3":
                case "activity codes.rate 1":
                case "activity codes.rate 2":
                case "activity codes.rate 3":
                case "asp requested bills.award amount":
                case "asp requested bills.trust on bill":
                case "asp requested bills.trust on bill costs":
                case "bank statement data.adjusted balance":
                case "bank statement data.begin balance":
                case "bank statement data.cleared checks":
                case "bank statement data.cleared deposits":
                case "bank statement data.cleared voids":
                case "bank statement data.end balance":
                case "bank statement data.ledger balance":
                case "bank statement data.other trans":
                case "bank statement data.outstanding checks":
                case "bank statement data.outstanding deposits":
                case "bank statement data.outstanding gl":
                case "bank statement data.variance":
                case "billing detail.fees billed":
                case "billing detail.hard costs billed":
                case "billing detail.late charges billed":
                case "billing detail.minimum fee":
                case "billing detail.misc credits billed":
                case "billing detail.misc debits billed":
                case "billing detail.retainer billed":
                case "billing detail.soft costs billed":
                case "billing detail.taxes billed":
                case "billing detail.trust transfers":
                case "cash disbursements.amount":
                case "cash receipts.amount":
                case "cash receipts.fees paid":
                case "cash receipts.hard costs paid":
                case "cash receipts.late charges paid":
                case "cash receipts.retainer paid":
                case "cash receipts.scheduled flat fee paid":
                case "cash receipts.soft costs paid":
                case "cash receipts.taxes paid":
                case "ccdetail.charge amount":
                case "ccinfo.record id":
                case "client ledgers.amount":
                case "client ledgers.transid":
                case "daily posted cash receipts.amount":
                case "deleted client ledgers.amount":
                case "deleted client ledgers.transid":
                case "deleted matters.fee authorization limit":
                case "deleted matters.fee discount percentage":
                case "deleted matters.fee warning limit":
                case "deleted matters.flat fee amount":
                case "deleted matters.minretainer":
                case "deleted matters.mintrustretainer":
                case "deleted matters.rate amount 1":
                case "deleted matters.rate amount 2":
                case "deleted matters.rate amount 3":
                case "deleted trust ledgers.amount":
                case "disbursement codes.per item cost":
                case "employees.ar local tax rate":
                case "employees.az withholding percent":
                case "employees.countywh":
                case "employees.ded amount 1":
                case "employees.ded amount 10":
                case "employees.ded amount 11":
                case "employees.ded amount 12":
                case "employees.ded amount 13":
                case "employees.ded amount 14":
                case "employees.ded amount 2":
                case "employees.ded amount 3":
                case "employees.ded amount 4":
                case "employees.ded amount 5":
                case "employees.ded amount 6":
                case "employees.ded amount 7":
                case "employees.ded amount 8":
                case "employees.ded amount 9":
                case "employees.fedwh":
                case "employees.in county":
                case "employees.in deductions":
                case "employees.in rate type":
                case "employees.ky license fee":
                case "employees.localwh":
                case "employees.md local tax rate":
                case "employees.mi city tax exemption":
                case "employees.mi city tax rate":
                case "employees.mo city tax rate":
                case "employees.oh local tax rate":
                case "employees.oh school tax rate":
                case "employees.overtime rate":
                case "employees.pa eit":
                case "employees.pa oit":
                case "employees.pay rate":
                case "employees.pr deductions":
                case "employees.pr dependents":
                case "employees.sick rate":
                case "employees.statewh":
                case "employees.vacation rate":
                case "financial control file.last transaction id":
                case "financial control file.ppi order id":
                case "general ledger budget.amount in 1":
                case "general ledger budget.amount in 10":
                case "general ledger budget.amount in 11":
                case "general ledger budget.amount in 12":
                case "general ledger budget.amount in 2":
                case "general ledger budget.amount in 3":
                case "general ledger budget.amount in 4":
                case "general ledger budget.amount in 5":
                case "general ledger budget.amount in 6":
                case "general ledger budget.amount in 7":
                case "general ledger budget.amount in 8":
                case "general ledger budget.amount in 9":
                case "general ledger detail.amount":
                case "general ledger detail closed.amount":
                case "general ledger detail query.amount":
                case "general ledger summary.net change 1":
                case "general ledger summary.net change 10":
                case "general ledger summary.net change 11":
                case "general ledger summary.net change 12":
                case "general ledger summary.net change 2":
                case "general ledger summary.net change 3":
                case "general ledger summary.net change 4":
                case "general ledger summary.net change 5":
                case "general ledger summary.net change 6":
                case "general ledger summary.net change 7":
                case "general ledger summary.net change 8":
                case "general ledger summary.net change 9":
                case "general ledger summary comparative.net change 1":
                case "general ledger summary comparative.net change 10":
                case "general ledger summary comparative.net change 11":
                case "general ledger summary comparative.net change 12":
                case "general ledger summary comparative.net change 2":
                case "general ledger summary comparative.net change 3":
                case "general ledger summary comparative.net change 4":
                case "general ledger summary comparative.net change 5":
                case "general ledger summary comparative.net change 6":
                case "general ledger summary comparative.net change 7":
                case "general ledger summary comparative.net change 8":
                case "general ledger summary comparative.net change 9":
                case "gst hst rates.gst hst rate":
                case "gst hst rates.pst rate":
                case "inactive time tickets.actual hours":
                case "inactive time tickets.flat rate amount":
                case "inactive time tickets.transid":
                case "inactive time tickets.uniqueid":
                case "matter fee share detail.share percentage":
                case "matters.fee authorization limit":
                case "matters.fee discount percentage":
                case "matters.fee warning limit":
                case "matters.flat fee amount":
                case "matters.minretainer":
                case "matters.mintrustretainer":
                case "matters.rate amount 1":
                case "matters.rate amount 2":
                case "matters.rate amount 3":
                case "matters.vattype":
                case "minimum fee file.previous fees":
                case "modification log.originalid":
                case "monthly billing.amount to bill":
                case "paynowtransactions.amount":
                case "paynowtransactions.postbillsid":
                case "payroll register.accum sick hours":
                case "payroll register.accum vac hours":
                case "payroll register.county withholding":
                case "payroll register.ded amount 1":
                case "payroll register.ded amount 10":
                case "payroll register.ded amount 11":
                case "payroll register.ded amount 12":
                case "payroll register.ded amount 13":
                case "payroll register.ded amount 14":
                case "payroll register.ded amount 2":
                case "payroll register.ded amount 3":
                case "payroll register.ded amount 4":
                case "payroll register.ded amount 5":
                case "payroll register.ded amount 6":
                case "payroll register.ded amount 7":
                case "payroll register.ded amount 8":
                case "payroll register.ded amount 9":
                case "payroll register.earned income credit":
                case "payroll register.fed withholding":
                case "payroll register.gross overtime":
                case "payroll register.gross regular":
                case "payroll register.local withholding":
                case "payroll register.medicare wh employer":
                case "payroll register.medicare withheld":
                case "payroll register.misc withholding":
                case "payroll register.net pay":
                case "payroll register.overtime hours":
                case "payroll register.regular hours":
                case "payroll register.sick hours":
                case "payroll register.soc sec wh employer":
                case "payroll register.soc sec withheld":
                case "payroll register.state disability insurance":
                case "payroll register.state withholding":
                case "payroll register.vacation hours":
                case "post ap.amount":
                case "post ap.client amount 1":
                case "post ap.client amount 10":
                case "post ap.client amount 2":
                case "post ap.client amount 3":
                case "post ap.client amount 4":
                case "post ap.client amount 5":
                case "post ap.client amount 6":
                case "post ap.client amount 7":
                case "post ap.client amount 8":
                case "post ap.client amount 9":
                case "post ap.expense amount 1":
                case "post ap.expense amount 10":
                case "post ap.expense amount 2":
                case "post ap.expense amount 3":
                case "post ap.expense amount 4":
                case "post ap.expense amount 5":
                case "post ap.expense amount 6":
                case "post ap.expense amount 7":
                case "post ap.expense amount 8":
                case "post ap.expense amount 9":
                case "post bills.amount awarded":
                case "post bills.fees billed":
                case "post bills.hard costs billed":
                case "post bills.late charges billed":
                case "post bills.minimum fee amount":
                case "post bills.misc credits billed":
                case "post bills.misc debits billed":
                case "post bills.payments received":
                case "post bills.prior balance":
                case "post bills.retainer billed":
                case "post bills.sbfees":
                case "post bills.sbhardcosts":
                case "post bills.sbhours":
                case "post bills.sbsoftcosts":
                case "post bills.soft costs billed":
                case "post bills.taxes billed":
                case "post bills.trust on bill":
                case "post client adjustments.amount":
                case "post client adjustments.number of items":
                case "post client refunds.fee amount 1":
                case "post client refunds.fee amount 10":
                case "post client refunds.fee amount 2":
                case "post client refunds.fee amount 3":
                case "post client refunds.fee amount 4":
                case "post client refunds.fee amount 5":
                case "post client refunds.fee amount 6":
                case "post client refunds.fee amount 7":
                case "post client refunds.fee amount 8":
                case "post client refunds.fee amount 9":
                case "post client refunds.fees":
                case "post client refunds.hard costs":
                case "post client refunds.late charges":
                case "post client refunds.retainer":
                case "post client refunds.soft costs":
                case "post client refunds.taxes":
                case "post general journal.amount":
                case "post general journal.credit amount 1":
                case "post general journal.credit amount 10":
                case "post general journal.credit amount 11":
                case "post general journal.credit amount 12":
                case "post general journal.credit amount 13":
                case "post general journal.credit amount 14":
                case "post general journal.credit amount 15":
                case "post general journal.credit amount 2":
                case "post general journal.credit amount 3":
                case "post general journal.credit amount 4":
                case "post general journal.credit amount 5":
                case "post general journal.credit amount 6":
                case "post general journal.credit amount 7":
                case "post general journal.credit amount 8":
                case "post general journal.credit amount 9":
                case "post general journal.debit amount 1":
                case "post general journal.debit amount 10":
                case "post general journal.debit amount 11":
                case "post general journal.debit amount 12":
                case "post general journal.debit amount 13":
                case "post general journal.debit amount 14":
                case "post general journal.debit amount 15":
                case "post general journal.debit amount 2":
                case "post general journal.debit amount 3":
                case "post general journal.debit amount 4":
                case "post general journal.debit amount 5":
                case "post general journal.debit amount 6":
                case "post general journal.debit amount 7":
                case "post general journal.debit amount 8":
                case "post general journal.debit amount 9":
                case "post payroll.accum sick hours":
                case "post payroll.accum vac hours":
                case "post payroll.county withholding":
                case "post payroll.ded amount 1":
                case "post payroll.ded amount 10":
                case "post payroll.ded amount 11":
                case "post payroll.ded amount 12":
                case "post payroll.ded amount 13":
                case "post payroll.ded amount 14":
                case "post payroll.ded amount 2":
                case "post payroll.ded amount 3":
                case "post payroll.ded amount 4":
                case "post payroll.ded amount 5":
                case "post payroll.ded amount 6":
                case "post payroll.ded amount 7":
                case "post payroll.ded amount 8":
                case "post payroll.ded amount 9":
                case "post payroll.earned income credit":
                case "post payroll.fed withholding":
                case "post payroll.gross overtime":
                case "post payroll.gross regular":
                case "post payroll.local withholding":
                case "post payroll.medicare wh employer":
                case "post payroll.medicare withheld":
                case "post payroll.misc withholding":
                case "post payroll.net pay":
                case "post payroll.overtime hours":
                case "post payroll.regular hours":
                case "post payroll.sick hours":
                case "post payroll.soc sec wh employer":
                case "post payroll.soc sec withheld":
                case "post payroll.state disability insurance":
                case "post payroll.state withholding":
                case "post payroll.vacation hours":
                case "post trust deposits.amount":
                case "rate exceptions.rate":
                case "recurring journal entries.amount":
                case "recurring journal entries.credit amount 1":
                case "recurring journal entries.credit amount 10":
                case "recurring journal entries.credit amount 11":
                case "recurring journal entries.credit amount 12":
                case "recurring journal entries.credit amount 13":
                case "recurring journal entries.credit amount 14":
                case "recurring journal entries.credit amount 15":
                case "recurring journal entries.credit amount 2":
                case "recurring journal entries.credit amount 3":
                case "recurring journal entries.credit amount 4":
                case "recurring journal entries.credit amount 5":
                case "recurring journal entries.credit amount 6":
                case "recurring journal entries.credit amount 7":
                case "recurring journal entries.credit amount 8":
                case "recurring journal entries.credit amount 9":
                case "recurring journal entries.debit amount 1":
                case "recurring journal entries.debit amount 10":
                case "recurring journal entries.debit amount 11":
                case "recurring journal entries.debit amount 12":
                case "recurring journal entries.debit amount 13":
                case "recurring journal entries.debit amount 14":
                case "recurring journal entries.debit amount 15":
                case "recurring journal entries.debit amount 2":
                case "recurring journal entries.debit amount 3":
                case "recurring journal entries.debit amount 4":
                case "recurring journal entries.debit amount 5":
                case "recurring journal entries.debit amount 6":
                case "recurring journal entries.debit amount 7":
                case "recurring journal entries.debit amount 8":
                case "recurring journal entries.debit amount 9":
                case "recurring payables.amount":
                case "recurring payables.debit amount 1":
                case "recurring payables.debit amount 10":
                case "recurring payables.debit amount 2":
                case "recurring payables.debit amount 3":
                case "recurring payables.debit amount 4":
                case "recurring payables.debit amount 5":
                case "recurring payables.debit amount 6":
                case "recurring payables.debit amount 7":
                case "recurring payables.debit amount 8":
                case "recurring payables.debit amount 9":
                case "sbcosts.amount":
                case "sbcosts.transid":
                case "sbcosts.unique identifier":
                case "sbfees.actual hours":
                case "sbfees.flat rate amount":
                case "sbfees.transid":
                case "sbfees.unique identifier":
                case "split billing subs.percentageofcosts":
                case "split billing subs.percentageoffees":
                case "stateut.cutoff":
                case "stateut.tax":
                case "system setup.allocation fee":
                case "system setup.salestaxlimit":
                case "system setup.xchargecc":
                case "system setup.xchargecheck":
                case "tempaudittrailbak.area":
                case "time tickets.actual hours":
                case "time tickets.flat rate amount":
                case "time tickets.transid":
                case "time tickets.uniqueid":
                case "timekeeper cash receipts.amount":
                case "timekeeper fees summary.fees billed 1":
                case "timekeeper fees summary.fees billed 10":
                case "timekeeper fees summary.fees billed 11":
                case "timekeeper fees summary.fees billed 12":
                case "timekeeper fees summary.fees billed 2":
                case "timekeeper fees summary.fees billed 3":
                case "timekeeper fees summary.fees billed 4":
                case "timekeeper fees summary.fees billed 5":
                case "timekeeper fees summary.fees billed 6":
                case "timekeeper fees summary.fees billed 7":
                case "timekeeper fees summary.fees billed 8":
                case "timekeeper fees summary.fees billed 9":
                case "timekeeper fees summary.fees paid 1":
                case "timekeeper fees summary.fees paid 10":
                case "timekeeper fees summary.fees paid 11":
                case "timekeeper fees summary.fees paid 12":
                case "timekeeper fees summary.fees paid 2":
                case "timekeeper fees summary.fees paid 3":
                case "timekeeper fees summary.fees paid 4":
                case "timekeeper fees summary.fees paid 5":
                case "timekeeper fees summary.fees paid 6":
                case "timekeeper fees summary.fees paid 7":
                case "timekeeper fees summary.fees paid 8":
                case "timekeeper fees summary.fees paid 9":
                case "timekeeper hours budget.hours in 1":
                case "timekeeper hours budget.hours in 10":
                case "timekeeper hours budget.hours in 11":
                case "timekeeper hours budget.hours in 12":
                case "timekeeper hours budget.hours in 2":
                case "timekeeper hours budget.hours in 3":
                case "timekeeper hours budget.hours in 4":
                case "timekeeper hours budget.hours in 5":
                case "timekeeper hours budget.hours in 6":
                case "timekeeper hours budget.hours in 7":
                case "timekeeper hours budget.hours in 8":
                case "timekeeper hours budget.hours in 9":
                case "timekeeper invoice summary.hours":
                case "timekeeper writeoff summary.fees billed 1":
                case "timekeeper writeoff summary.fees billed 10":
                case "timekeeper writeoff summary.fees billed 11":
                case "timekeeper writeoff summary.fees billed 12":
                case "timekeeper writeoff summary.fees billed 2":
                case "timekeeper writeoff summary.fees billed 3":
                case "timekeeper writeoff summary.fees billed 4":
                case "timekeeper writeoff summary.fees billed 5":
                case "timekeeper writeoff summary.fees billed 6":
                case "timekeeper writeoff summary.fees billed 7":
                case "timekeeper writeoff summary.fees billed 8":
                case "timekeeper writeoff summary.fees billed 9":
                case "timekeeper writeoff summary.fees paid 1":
                case "timekeeper writeoff summary.fees paid 10":
                case "timekeeper writeoff summary.fees paid 11":
                case "timekeeper writeoff summary.fees paid 12":
                case "timekeeper writeoff summary.fees paid 2":
                case "timekeeper writeoff summary.fees paid 3":
                case "timekeeper writeoff summary.fees paid 4":
                case "timekeeper writeoff summary.fees paid 5":
                case "timekeeper writeoff summary.fees paid 6":
                case "timekeeper writeoff summary.fees paid 7":
                case "timekeeper writeoff summary.fees paid 8":
                case "timekeeper writeoff summary.fees paid 9":
                case "timekeepers.default rate":
                case "timekeepers.rate level 1":
                case "timekeepers.rate level 10":
                case "timekeepers.rate level 11":
                case "timekeepers.rate level 12":
                case "timekeepers.rate level 13":
                case "timekeepers.rate level 14":
                case "timekeepers.rate level 15":
                case "timekeepers.rate level 16":
                case "timekeepers.rate level 17":
                case "timekeepers.rate level 18":
                case "timekeepers.rate level 19":
                case "timekeepers.rate level 2":
                case "timekeepers.rate level 20":
                case "timekeepers.rate level 21":
                case "timekeepers.rate level 22":
                case "timekeepers.rate level 23":
                case "timekeepers.rate level 24":
                case "timekeepers.rate level 25":
                case "timekeepers.rate level 3":
                case "timekeepers.rate level 4":
                case "timekeepers.rate level 5":
                case "timekeepers.rate level 6":
                case "timekeepers.rate level 7":
                case "timekeepers.rate level 8":
                case "timekeepers.rate level 9":
                case "timekeepers billing detail.fees billed":
                case "timekeepers billing detail.fees share percentage":
                case "timekeepers billing detail.fees shared":
                case "transaction log.originalid":
                case "trust check requests.amount":
                case "trust ledgers.amount":
                case "unpaid invoice.fees unpaid":
                case "unpaid invoice.hard costs unpaid":
                case "unpaid invoice.late charges unpaid":
                case "unpaid invoice.retainer unpaid":
                case "unpaid invoice.soft costs unpaid":
                case "unpaid invoice.taxes unpaid":
                case "unpaid invoice.unpaid amount 1":
                case "unpaid invoice.unpaid amount 10":
                case "unpaid invoice.unpaid amount 2":
                case "unpaid invoice.unpaid amount 3":
                case "unpaid invoice.unpaid amount 4":
                case "unpaid invoice.unpaid amount 5":
                case "unpaid invoice.unpaid amount 6":
                case "unpaid invoice.unpaid amount 7":
                case "unpaid invoice.unpaid amount 8":
                case "unpaid invoice.unpaid amount 9":
                case "vendor.balance forward":
                case "vendor.default amount":
                case "vendor detail.amount billed":
                case "vendor detail.amount paid":
                case "voided checks.amount":
                case "write off detail.fees written off":
                case "write off detail.hard costs written off":
                case "write off detail.late charges written off":
                case "write off detail.soft costs written off":
                case "write off detail.taxes written off":
                    // Each matched column takes the DECIMAL entry's metadata, including its
                    // DataType text, which GetFieldType_ADS2PG then expands.
                    pGFieldTypeMetaData = PostgresFieldTypes.GetFieldType()[PGFieldType.DECIMAL];

                    return true;
                // These columns are forced to the INT entry whatever their source type.
                case "vendor.ab1099 balance legal":
                case "vendor.ab1099 balance rent":
                case "audit trail.area":
                case "ccinfo.ccprocessor":
                case "Integer.vattype":
                case "deleted client ledgers.vattype":
                case "deleted matters.vattype":
                case "lnkeddc.source":
                case "post client adjustments.vattype":
                case "post client payments.vattype":
                case "post client refunds.vattype":
                case "system setup.ccprovider":
                case "system setup.region":
                case "vendor.invoice terms":
                case "sbcosts.vattype":
                    pGFieldTypeMetaData = PostgresFieldTypes.GetFieldType()[PGFieldType.INT];
                    return true;

                case "lawusers.id":

                case "lawusers.webpword":
                case "lawportalusers.id":
                case "lawsys.supervisor":
                    // GetFieldValue_ADS2PG also rewrites these four columns and stores the output
                    // of PGCrypto_BCrypt in them.
                    pGFieldTypeMetaData = PostgresFieldTypes.GetFieldType()[PGFieldType.STRING15];
                    return true;
                case "deleted_matters.remarks":
                    // These long text columns get the wide string entries instead of their default
                    // type.
                    pGFieldTypeMetaData =
                        PostgresFieldTypes.GetFieldType()[PGFieldType.STRING5000];
                    return true;
                case "deleted_matter.description":
                    pGFieldTypeMetaData =
                        PostgresFieldTypes.GetFieldType()[PGFieldType.STRING4000];
                    return true;
                // GetFieldValue_ADS2PG also hex-encodes both access columns.
                case "lawportalusers.access":
                case "lawusers.access":
                    pGFieldTypeMetaData =
                        PostgresFieldTypes.GetFieldType()[PGFieldType.STRING2000];
                    return true;
                // These cases start from the STRING15 entry for the rest of the metadata, then
                // overwrite DataType with a fixed width. GetFieldValue_ADS2PG hex-encodes each of
                // these columns, so the width must hold the encoded text; PostgreSQL rejects a
                // value longer than character(n) unless the excess is spaces.
                case "ccdetail.account_number":
                case "gl closing information.lastclosedyedate":
                case "glclosedyears.closing date":
                    pGFieldTypeMetaData =
                        PostgresFieldTypes.GetFieldType()[PGFieldType.STRING15];
                    pGFieldTypeMetaData.DataType = "character(40)";
                    return true;

                // The created-by columns use the same pattern with 100 characters.
                case "gl closing information.created by":
                case "glclosedyears.created by":
                    pGFieldTypeMetaData =
                        PostgresFieldTypes.GetFieldType()[PGFieldType.STRING15];
                    pGFieldTypeMetaData.DataType = "character(100)";
                    return true;

                // The four system setup ids share a 200-character type.
                case "system setup.operatinglpccid":
                case "system setup.operatinglpachid":
                case "system setup.trustlpccid":
                case "system setup.trustlpachid":
                    pGFieldTypeMetaData =
                        PostgresFieldTypes.GetFieldType()[PGFieldType.STRING15];
                    pGFieldTypeMetaData.DataType = "character(200)";
                    return true;

                // The two URL columns get 600 characters.
                case "system setup.lawpayurl":
                case "chart of accounts.fiurl":
                    pGFieldTypeMetaData =
                        PostgresFieldTypes.GetFieldType()[PGFieldType.STRING15];
                    pGFieldTypeMetaData.DataType = "character(600)";
                    return true;
                case "chart of accounts.bankid":
                case "chart of accounts.accountid":
                    pGFieldTypeMetaData =
                        PostgresFieldTypes.GetFieldType()[PGFieldType.STRING15];
                    pGFieldTypeMetaData.DataType = "character(256)";
                    return true;
                // The private token gets 1000 characters, the widest of the fixed character(n)
                // types set in this method.
                case "system setup.lawpayprivatetoken":
                    pGFieldTypeMetaData =
                        PostgresFieldTypes.GetFieldType()[PGFieldType.STRING15];
                    pGFieldTypeMetaData.DataType = "character(1000)";
                    return true;
                // The four chart of accounts connection fields share 64 characters.
                case "chart of accounts.fiid":
                case "chart of accounts.fiorganization":
                case "chart of accounts.ofxuser":
                case "chart of accounts.ofxpassword":
                    pGFieldTypeMetaData =
                        PostgresFieldTypes.GetFieldType()[PGFieldType.STRING15];
                    pGFieldTypeMetaData.DataType = "character(64)";
                    return true;
            }

            // No override: the caller keeps the default type chosen from the field type.
            return false;
        }
        
        /// <summary>
        /// Builds a new map on every call and calls PostgresFieldTypes.GetFieldType() once per
        /// entry, so each GetFieldType_ADS2PG call pays for the whole table. Several source types
        /// share a target: the three string kinds map to CHAR, both varchar kinds to VARCHAR, both
        /// memo kinds to TEXT, and the currency-double and money types to DECIMAL. A source type
        /// missing here cannot be migrated, because the lookup in GetFieldType_ADS2PG throws.
        /// </summary>
        private static Dictionary<ADSFieldType, PGFieldTypeMetaData>
            LoadFieldType_ADS2PG()
        {
            Dictionary<ADSFieldType, PGFieldTypeMetaData> fieldTypesDictionary = new Dictionary<
                ADSFieldType, PGFieldTypeMetaData>()
            {
                {ADSFieldType.bitType, PostgresFieldTypes.GetFieldType()[PGFieldType.BOOLEAN]},
                {ADSFieldType.numericType, PostgresFieldTypes.GetFieldType()[PGFieldType.NUMERIC]},
                {ADSFieldType.dateType, PostgresFieldTypes.GetFieldType()[PGFieldType.DATE]},
                {ADSFieldType.time, PostgresFieldTypes.GetFieldType()[PGFieldType.TIME]},
                {ADSFieldType.stringType, PostgresFieldTypes.GetFieldType()[PGFieldType.CHAR]},
                {ADSFieldType.memoType, PostgresFieldTypes.GetFieldType()[PGFieldType.TEXT]},
                {ADSFieldType.varCharType, PostgresFieldTypes.GetFieldType()[PGFieldType.VARCHAR]},
                {ADSFieldType.doubleType, PostgresFieldTypes.GetFieldType()[PGFieldType.DOUBLE]},
                {ADSFieldType.integerType, PostgresFieldTypes.GetFieldType()[PGFieldType.INT]},
                {
                    ADSFieldType.timestampType,
                    PostgresFieldTypes.GetFieldType()[PGFieldType.TIMESTAMP]
                },
                {ADSFieldType.autoIncType, PostgresFieldTypes.GetFieldType()[PGFieldType.AUTOINC]},
                {ADSFieldType.bigIntType, PostgresFieldTypes.GetFieldType()[PGFieldType.BIGINT]},
                {ADSFieldType.ciStringType, PostgresFieldTypes.GetFieldType()[PGFieldType.CHAR]},
                {
                    ADSFieldType.unicodeStringType,
                    PostgresFieldTypes.GetFieldType()[PGFieldType.CHAR]
                },
                {
                    ADSFieldType.unicodeVarCharType,
                    PostgresFieldTypes.GetFieldType()[PGFieldType.VARCHAR]
                },
                {
                    ADSFieldType.unicodeMemoType,
                    PostgresFieldTypes.GetFieldType()[PGFieldType.TEXT]
                },
                {ADSFieldType.shortType, PostgresFieldTypes.GetFieldType()[PGFieldType.SHORT]},
                {ADSFieldType.binaryType, PostgresFieldTypes.GetFieldType()[PGFieldType.BYTEA]},
                {ADSFieldType.curDoubleType, PostgresFieldTypes.GetFieldType()[PGFieldType.DECIMAL]},
                {ADSFieldType.moneyType, PostgresFieldTypes.GetFieldType()[PGFieldType.DECIMAL]}
            };
            return fieldTypesDictionary;
        }

        /// <summary>
        /// Classifies a column for key handling and returns a code with a value. Code 1 comes with
        /// the row's pk value for a column matching "fk_ab" plus a digit. Code 2 comes with null
        /// for one matching "pk_ab" plus a digit. Code 3 comes with null for any other column. The
        /// key is built as in GetCustomMapping, so both methods agree on which columns are foreign
        /// keys.
        /// </summary>
        public static (int, Object) SisterTableKeyColCheck(MapOfFields mapOfFields,
            ILog log,
            SettingsMigration settingsMigration,
            Dictionary<string, object> datalist)
        {
            string fieldName = mapOfFields.ADSColumnData.Parent.Trim().ToLower() + "." +
                               mapOfFields.ADSColumnData.Name.Trim().ToLower();
            Regex regexFk = new Regex(@"....\.fk_ab\d");
            if (regexFk.Matches(fieldName).Count > 0)
            {
                // Looks up the row's pk column by trimmed, case-insensitive key. The result is
                // null when the row has no such column. If two keys differ only in case or
                // spacing, the first in enumeration order wins.
                object fieldValue = datalist.Where(xy => xy.Key.Trim().ToLower() == "pk")
                    .Select(xy => xy.Value).FirstOrDefault();

                return (1, fieldValue);
            }

            // The foreign-key test runs first. Both patterns need four characters before the dot,
            // so a short table name gets code 3 here as well.
            Regex regexPk = new Regex(@"....\.pk_ab\d");
            if (regexPk.Matches(fieldName).Count > 0)
            {
                return (2, null);
            }

            return (3, null);
        }
        
        /// <summary>
        /// A cache shared by all rows that maps a lawusers pk to the converted value of that row's
        /// id column. The "lawusers.id" branch writes it and the "lawusers.hash" branch reads it.
        /// For the cached value to be used, the id column must be converted before the hash column
        /// of the same row.
        /// </summary>
        private static Dictionary<long, object> dictOfHash = new Dictionary<long, object>();
        
        /// <summary>
        /// Converts one source value for the destination by looking up the lowercase "table.column"
        /// key; columns without a case return the value unchanged. Branches that need other columns
        /// of the same row read them from datalist by trimmed, case-insensitive key, so datalist
        /// must be the whole current row, not just this column.
        /// </summary>
        public static object GetFieldValue_ADS2PG(object fieldValue,
         MapOfFields mapOfFields,
            ILog log,
            SettingsMigration settingsMigration,
            Dictionary<string, object> datalist)
        {
            // The hex, hash and string-encoding branches share this instance. It is constructed
            // with fixed arguments on every call, including calls that end in the default branch.
            // The binary-memo branch builds its own instance with the configured path instead.
            AbacusCOMLib abacusComLib = new AbacusCOMLib("fakePath", "fakeId", log);
            string fieldName = mapOfFields.ADSColumnData.Parent.Trim().ToLower() + "." +
                               mapOfFields.ADSColumnData.Name.Trim().ToLower();
            switch (fieldName)
            {
              
                // Binary memo columns: one encoded column in each of the six tables that
                // GetBinaryMemoTables reports, all handled through AbacusCOMLib.RunFunc.
                case "lawfieldtemplates.fieldlist":
                case "lawquery.note":
                case "lawreps.note":
                case "lawscrns.note":
                case "lawtrans.cdata":
                case "law22.switch":
                    string UCUnlockAccess = "UNLOCK_CODE_PLACEHOLDER";
                    // The configured data path wins. The built-in default is used only when the
                    // setting is null, not when it is empty.
                    string abacusComConfigPath = settingsMigration.AbacusCOMDataPath ??

                        @"\\fileserver.example\C$\abacus\V23\Data01\abacus.add";
                    // Only law22.switch values whose first character is "2" are converted; other
                    // values are returned unchanged. An empty value, or DBNull (whose ToString is
                    // empty), makes Substring throw here, before the null check below.
                    if (fieldName == "law22.switch" &&
                        fieldValue.ToString().Substring(0, 1) != "2")
                    {
                        return fieldValue;
                    }

                    // Constructed after the early return, so skipped law22.switch values never
                    // create an instance.
                    AbacusCOMLib abacusComLib1 =
                        new AbacusCOMLib(abacusComConfigPath, UCUnlockAccess, log);
                    // Nulls are not passed to the converter. lawquery.note becomes an empty
                    // string, and every other column in this group becomes the fixed text
                    // "3A0000".
                    if (fieldValue is DBNull || fieldValue == DBNull.Value)
                    {
                        if (fieldName != "lawquery.note")
                        {
                            return "3A0000";
                        }

                        return "";
                    }

                    return abacusComLib1.RunFunc(fieldValue, fieldName);

                case "lawusers.hash":

                   
                    // CheckDataList either returns true or throws, naming the first missing
                    // column, so the row must carry all eleven columns read below.
                    if (!CheckDataList(datalist, log) )
                        return fieldValue;

                    // Slot 0 holds the fixed "P". Slots 1 to 11 hold the row's pk, operator, id,
                    // username, firstname, lastname, emailaddr, active, access, adusername and
                    // adsid, in the same order as the list in CheckDataList. A column that is
                    // present but holds a database null arrives as DBNull, not null.
                    object[] args = new object[12];
                    args[0] = "P";
                    args[1] = datalist.Where(xy => xy.Key.Trim().ToLower() == "pk")
                        .Select(xy => xy.Value).FirstOrDefault();

                    args[2] = datalist
                        .Where(xy => xy.Key.Trim().ToLower() == "operator")
                        .Select(xy => xy.Value).FirstOrDefault();
                    args[3] = datalist.Where(xy => xy.Key.Trim().ToLower() == "id")
                        .Select(xy => xy.Value).FirstOrDefault();

                    args[4] = datalist
                        .Where(xy => xy.Key.Trim().ToLower() == "username")
                        .Select(xy => xy.Value).FirstOrDefault();
                    args[5] = datalist
                        .Where(xy => xy.Key.Trim().ToLower() == "firstname")
                        .Select(xy => xy.Value).FirstOrDefault();
                    args[6] = datalist
                        .Where(xy => xy.Key.Trim().ToLower() == "lastname")
                        .Select(xy => xy.Value).FirstOrDefault();
                    args[7] = datalist
                        .Where(xy => xy.Key.Trim().ToLower() == "emailaddr")
                        .Select(xy => xy.Value).FirstOrDefault();
                    args[8] = datalist
                        .Where(xy => xy.Key.Trim().ToLower() == "active")
                        .Select(xy => xy.Value).FirstOrDefault();
                    args[9] = datalist
                        .Where(xy => xy.Key.Trim().ToLower() == "access")
                        .Select(xy => xy.Value).FirstOrDefault();
                    args[10] = datalist
                        .Where(xy => xy.Key.Trim().ToLower() == "adusername")
                        .Select(xy => xy.Value).FirstOrDefault();
                    args[11] = datalist
                        .Where(xy => xy.Key.Trim().ToLower() == "adsid")
                        .Select(xy => xy.Value).FirstOrDefault();
                    
                    // Convert.ToInt64 turns a null pk into 0 and throws on DBNull or non-numeric
                    // text. The resulting number is the cache key.
                    var pk = Convert.ToInt64(args[1]);
                    // When this row's id was converted earlier, slot 3 gets the cached converted
                    // id instead of the raw one. A row with pk 7 whose id went through the
                    // "lawusers.id" branch is found here as dictOfHash[7]. Both paths then call
                    // RunLawUsersHashFunc with the same column label.
                    if (dictOfHash.ContainsKey(pk))
                    {

                        args[3] = dictOfHash[ Convert.ToInt64(args[1])];
                        return abacusComLib.RunLawUsersHashFunc(args, "table.field");
                    }
                    else
                    {
                        return abacusComLib.RunLawUsersHashFunc(args, "table.field");
                        
                    }
                 

                case "lawusers.id":
                    // Decodes and hashes the id through AbacusComDecode, then caches the result
                    // under the row's pk for the hash column of the same row. A repeated pk
                    // overwrites the older entry.
                    var lawUserPasswordVal =
                        AbacusComDecode(fieldName, fieldValue, settingsMigration, log);
                   
                    long key = Convert.ToInt64(datalist
                        .Where(xy => xy.Key.Trim().ToLower() == "pk")
                        .Select(xy => xy.Value).FirstOrDefault());
                    dictOfHash[key] = lawUserPasswordVal;
                    return lawUserPasswordVal;

                // Goes through the same decoder, which pads supervisor values to 8 characters
                // instead of 20.
                case "lawsys.supervisor":

                    return AbacusComDecode(fieldName, fieldValue, settingsMigration, log);

                case "lawusers.webpword":
                    
                case "lawportalusers.id":
                    // Blank and DBNull values come back unchanged, so a null stays null in the
                    // destination.
                    if (String.IsNullOrWhiteSpace(Convert.ToString(fieldValue)))
                    {
                        return fieldValue;
                    }

                    // The stored text is trimmed, decrypted with the migration settings and
                    // trimmed again. It is then passed to PGCrypto_BCrypt on the destination
                    // database, whose result is returned.
                    var webPassword = Convert.ToString(fieldValue).Trim();
                    var decryptedPassword = settingsMigration.Decrypt_HBDecrypt(webPassword).Trim();
                    DestinationDB destinationDB = new DestinationDB(settingsMigration);
                    return destinationDB.PGCrypto_BCrypt( decryptedPassword);

                // For a TAPIDIALER row, the data column is filled from the row's value column,
                // hex-encoded, rather than from its own value. The value-column branch below
                // empties the value for such rows, so together the two branches move the setting
                // into data.
                case "lawworkstationoptions.data":
                    var section = datalist.Where(xy => xy.Key.Trim().ToLower() == "section")
                        .Select(xy => xy.Value).FirstOrDefault();
                    var value = datalist
                        .Where(xy => xy.Key.Trim().ToLower() == "value").Select(xy => xy.Value)
                        .FirstOrDefault();
                    // A DBNull section leaves the value unchanged. The comparison below trims and
                    // upper-cases, so " tapidialer " also matches.
                    if (section is DBNull ||
                        section == DBNull.Value)
                    {
                        return fieldValue;
                    }

                    if (((string) section).Trim().ToUpper() == "TAPIDIALER")
                    {
                        return abacusComLib.RunStringToHex(value, fieldName);
                    }

                    return fieldValue;

                // Mirror of the data branch. TAPIDIALER rows get an empty value because their
                // content moves to the data column. Other rows keep their value, except the AM
                // SMTPPASSWORD setting.
                case "lawworkstationoptions.value":
                    var section1 = datalist.Where(xy => xy.Key.Trim().ToLower() == "section")
                        .Select(xy => xy.Value).FirstOrDefault();
                    if ( section1 is DBNull ||
                        section1 == DBNull.Value)
                    {
                        return fieldValue;
                    }

                    if (((string) section1).Trim().ToUpper() == "TAPIDIALER")
                    {
                        return "";
                    }

                    var application = datalist.Where(xy => xy.Key.Trim().ToLower() == "application")
                        .Select(xy => xy.Value).FirstOrDefault();
                    var name = datalist
                        .Where(xy => xy.Key.Trim().ToLower() == "name").Select(xy => xy.Value)
                        .FirstOrDefault();
                    var value1 = datalist
                        .Where(xy => xy.Key.Trim().ToLower() == "value").Select(xy => xy.Value)
                        .FirstOrDefault();

                    // A blank value column returns the field unchanged before application and name
                    // are compared.
                    if (String.IsNullOrWhiteSpace(
                            Convert.ToString(value1).Trim().ToUpper()))
                    {
                        return fieldValue;
                    }

                    // Only the AM application's SMTPPASSWORD entry is hex-encoded in place. The
                    // casts require both the application and name columns to hold strings.
                    if (((string) application).Trim().ToUpper() == "AM" &&
                        ((string) name).Trim().ToUpper() == "SMTPPASSWORD")
                    {
                        return abacusComLib.RunStringToHex(value1, fieldName);
                    }

                    return fieldValue;

                // These columns are hex-encoded whenever they hold text. GetCustomMapping also
                // gives most of them widened character types, so the encoded text fits.
                case "lawews.config":
                case "lawportalusers.access":
                case "lawusers.access":
                case "gl closing information.lastclosedyedate":
                case "gl closing information.created by":
                case "glclosedyears.closing date":
                case "glclosedyears.created by":
                case "system setup.lawpayurl":
                case "system setup.lawpayprivatetoken":
                case "system setup.operatinglpccid":
                case "system setup.operatinglpachid":
                case "system setup.trustlpccid":
                case "system setup.trustlpachid":
                case "chart of accounts.fiid":
                case "chart of accounts.fiorganization":
                case "chart of accounts.fiurl":
                case "chart of accounts.ofxuser":
                case "chart of accounts.ofxpassword":
                case "chart of accounts.bankid":
                case "chart of accounts.accountid":
                    // DBNull and whitespace-only values are kept as they are, so empty strings are
                    // never encoded.
                    if (fieldValue is DBNull || fieldValue == DBNull.Value)
                    {
                        return fieldValue;
                    }

                    if (String.IsNullOrWhiteSpace(Convert.ToString(fieldValue)))
                    {
                        return fieldValue;
                    }

                    return abacusComLib.RunStringToHex(fieldValue, fieldName);


                case "ccdetail.account_number":
                    if (fieldValue is DBNull || fieldValue == DBNull.Value)
                    {
                        return fieldValue;
                    }

                    if (String.IsNullOrWhiteSpace(Convert.ToString(fieldValue)))
                    {
                        return fieldValue;
                    }

                    // Whether to encode depends on the row's ccprocessor column. The (int) cast
                    // unboxes, so the value must be a boxed Int32; any other type, DBNull, or a
                    // missing column throws.
                    var ccprocessor = datalist.Where(xy =>
                            xy.Key.Trim().ToLower() == "ccprocessor")
                        .Select(xy => xy.Value).FirstOrDefault();
                    // Only processor 1 has its account number hex-encoded; other processors keep
                    // the raw text.
                    if ((int) ccprocessor == 1)
                    {
                        return abacusComLib.RunStringToHex(fieldValue, fieldName);
                    }

                    return fieldValue;

                case "xxthisisonlyaplaceholderxx":
                    return Encoding.ASCII.GetBytes(fieldValue.ToString());

                // All other columns pass through unchanged.
                default:
                    return fieldValue;
            }
        }

        /// <summary>
        /// Checks that each of the eleven columns needed for the lawusers hash is present in the
        /// row, comparing trimmed, lowercased keys. It throws at the first missing name and
        /// otherwise returns true, so it never returns false. A column that is present but holds
        /// DBNull passes the check.
        /// </summary>
        private static bool CheckDataList(Dictionary<string, object> datalist,
            ILog log)
        {
            var typesOfHashColumns = new List<string>()
            {
                "pk", "operator", "id", "username", "firstname", "lastname", "emailaddr",
                "active", "access",
                "adusername", "adsid"
            };

            foreach (string item in typesOfHashColumns)
            {
                var columnValues =
                    datalist.Where(x => x.Key.Trim().ToLower() == item).Select(x => x.Value);
                // Count enumerates the whole row for each required name, so each check takes time
                // proportional to the row's width.
                if (columnValues == null || columnValues.Count() == 0)
                {
                    throw new Exception("Missing field " + item + " for hash creation.");
                }
            }

            return true;
        }

        /// <summary>
        /// Shared decoder for the id-like columns. Blank values pass through; others are
        /// right-padded, decoded by RunDecodeFunc, and the trimmed result is passed to
        /// PGCrypto_BCrypt. PadRight only adds spaces, so a value longer than the width is passed
        /// at full length. For "abc" the decoder receives "abc" followed by 17 spaces, or 5 spaces
        /// for lawsys.supervisor.
        /// </summary>
        private static object AbacusComDecode(string field,
            object fieldValue,
            SettingsMigration settingsMigration,
            ILog log)
        {
            if (string.IsNullOrWhiteSpace(Convert.ToString(fieldValue)))
            {
                return fieldValue;
            }

            // The 20-character width is the default. For lawsys.supervisor the padding is
            // recomputed from the original value at width 8.
            var databaseValue = Convert.ToString(fieldValue).PadRight(20);
            if (field == "lawsys.supervisor")
            {
                databaseValue = Convert.ToString(fieldValue).PadRight(8);
            }

            // A separate instance, built with the same fixed arguments as in GetFieldValue_ADS2PG.
            AbacusCOMLib abacusComLib = new AbacusCOMLib("fakePath", "fakeId", log);
            var webPasswordDecode = abacusComLib.RunDecodeFunc(databaseValue, field);

            DestinationDB destinationDB = new DestinationDB(settingsMigration);
            return destinationDB.PGCrypto_BCrypt(webPasswordDecode.Trim());
        }

        /// <summary>
        /// Maps each PostgreSQL object name to its SQL script text from the project resources: a
        /// config table script plus functions, views, stored procedures and triggers. The
        /// collection initializer adds each pair through Add, so a repeated name would throw
        /// ArgumentException when the dictionary is built. table_lawsysini is also returned by
        /// GetConfigStructures_PG.
        /// </summary>
        public static Dictionary<string, string>
            GetFunctionsViewsAndSPs_PG()
        {
            return new Dictionary<string, string>()
            {

                { "table_lawsysini", Resources.table_lawsysini },

                { "aramtandage", Resources.aramtandage },
                { "arinsyncwithunpaidinv", Resources.arinsyncwithunpaidinv },
                { "clientarbalance", Resources.clientarbalance },
                { "clientbalance", Resources.clientbalance },
                { "gettkprcodeforloggeduser", Resources.gettkprcodeforloggeduser },
                { "matterarbalance", Resources.matterarbalance },
                { "matterarbalanceforcp", Resources.matterarbalanceforcp },
                { "matterbalance", Resources.matterbalance },
                { "ratescheduleinuse", Resources.ratescheduleinuse },
                { "time4stamps", Resources.time4stamps },
                { "timekeeperrate", Resources.timekeeperrate },
                { "trustbalance", Resources.trustbalance },
                { "trustbalancebyglacct", Resources.trustbalancebyglacct },
                { "fn_changeowner", Resources.fn_changeowner },
                { "vw_ARAging", Resources.vw_ARAging },
                { "vw_billedhours", Resources.vw_billedhours },
                { "vw_feeswrittenoff", Resources.vw_feeswrittenoff },
                { "vw_fees_costs_pymts", Resources.vw_fees_costs_pymts },
                { "vw_mattercostdetails", Resources.vw_mattercostdetails },
                { "vw_matters", Resources.vw_matters },
                { "vw_mattersbrowse", Resources.vw_mattersbrowse },
                { "vw_postap", Resources.vw_postap },
                { "vw_rpt_ccdetail", Resources.vw_rpt_ccdetail },
                { "vw_sbfees", Resources.vw_sbfees },
                { "vw_timetickets", Resources.vw_timetickets },
                { "sp_getcostspymtsforbill", Resources.sp_getcostspymtsforbill },
                { "sp_getpriorbalanceforbill", Resources.sp_getpriorbalanceforbill },
                { "sp_gettkprhours", Resources.sp_gettkprhours },
                {
                    "sp_gettrustbalanceforbill",
                    Resources.sp_gettrustbalanceforbill
                },
                { "sp_webapi_araging", Resources.sp_webapi_araging },
                {
                    "sp_webapi_assigneventrecordnumber",
                    Resources.sp_webapi_assigneventrecordnumber
                },
                { "sp_webapi_assignticketnumber", Resources.sp_webapi_assignticketnumber },
                { "sp_webapi_billedtimetickets", Resources.sp_webapi_billedtimetickets },
                { "sp_webapi_lastclientpayment", Resources.sp_webapi_lastclientpayment },
                { "sp_webapi_mba", Resources.sp_webapi_mba },
                { "sp_webapi_unbilledtimetickets", Resources.sp_webapi_unbilledtimetickets },
                { "trg_ew_update", Resources.trg_ew_update },
                { "trg_ew_insert", Resources.trg_ew_insert },
                { "trg_ew_law3_update", Resources.trg_ew_law3_update }
            };
        }

        /// <summary>
        /// Returns only the table_lawsysini script, the same resource included in
        /// GetFunctionsViewsAndSPs_PG.
        /// </summary>
        public static Dictionary<string, string>
            GetConfigStructures_PG()
        {
            return new Dictionary<string, string>()
            {
                { "table_lawsysini", Resources.table_lawsysini }
            };
        }

        /// <summary>
        /// Returns the single audit-trail script, keyed by pg_audit_json.
        /// </summary>
        public static Dictionary<string, string>
            GetFunctionsForAuditTrail_PG()
        {
            return new Dictionary<string, string>()
            {
                { "pg_audit_json", Resources.pg_audit_json }
            };
        }


        /// <summary>
        /// Reports whether a table is one of the six whose encoded memo column GetFieldValue_ADS2PG
        /// converts, after trimming and lowercasing the name. The out parameter is "PK" on both
        /// paths, because C# requires it to be assigned before any return.
        /// </summary>
        public static bool GetBinaryMemoTables(string tablename, out string pkFieldName)
        {
            string lowerCaseTableName = tablename.Trim().ToLower();

            switch (lowerCaseTableName)
            {
                case "lawfieldtemplates":
                case "lawquery":
                case "lawreps":
                case "lawscrns":
                case "lawtrans":
                case "law22":
                    pkFieldName = "PK";
                    return true;
            }

            pkFieldName = "PK";
            return false;
        }

        /// <summary>
        /// Produces the database creation script in two parts. It reads a template, substitutes the
        /// tablespace, customer id, schema names and database user, saves the result beside the
        /// source data, and splits it at the connect line. The text before "\connect
        /// zalsalix_{CustomerId}" goes under "DB" and the text after it under "TBL".
        /// </summary>
        internal static Dictionary<string, string> GetDbCreationScripts_PG(SettingsMigration
            _settingsMigration)
        {
            Dictionary<string, string> d = new Dictionary<string, string>();
            string miCustomerId = _settingsMigration.CustomerId;
            string text1;
            if (_settingsMigration.IsSilentInstallation)
            {
                // A silent installation reads the encrypted template from the Masters folder
                // beside the source database file. Directory.GetParent of that file path gives the
                // containing folder.
                text1 =
                    File.ReadAllText(Path.Combine(Directory.GetParent(_settingsMigration.SourceDBFilePath).ToString(), "Masters",
                        "NewDatabaseScript"));

                text1 = _settingsMigration.Decrypt_NewDatabaseScript(text1);
            }
            else
            {
                // Otherwise the template is read under a fixed file name from the process's
                // current working directory, which is not always the executable's folder.
                string executablePath = Directory.GetCurrentDirectory();
                string templateFilePath = "PGBkupTemplate_20220224";
                text1 = File.ReadAllText(Path.Combine(executablePath, templateFilePath));
            }

            string getText = text1;
            // Only the AWS environment gets a tablespace clause; every other environment simply
            // drops the {tablespace} token.
            if (_settingsMigration.Environment == Environment.AWS)
            {
                getText = getText.Replace("{tablespace}",
                    "TABLESPACE = " + _settingsMigration.TableSpaceName);
            }
            else
            {
                getText = getText.Replace("{tablespace}", "");
            }

            string alSchemaName = _settingsMigration.ALSchemaName;
            // "{CID}" is the customer id. The same id also forms the "\connect zalsalix_{id}"
            // marker used for the split below, so both must agree.
            getText = getText.Replace("{CID}", miCustomerId);
            // The audit schema name is protected from the broader "data01" replacement.
            // "data01_audit" first becomes a marker, "data01" then becomes the AL schema, and the
            // marker finally becomes the audit schema. With AL schema "s1" and audit schema "a1",
            // "data01_audit.t" ends as "a1.t" rather than "s1_audit.t".
            getText = getText.Replace("data01_audit", "{{xxx!xxx}}");
            getText = getText.Replace("data01", alSchemaName);
            getText = getText.Replace("{{xxx!xxx}}", _settingsMigration.AuditSchemaName);

            // Every "postgres" substring, including one inside a longer identifier, is replaced
            // with the lowercased user name from the settings.
            getText = getText.Replace("postgres", _settingsMigration.GetPGDBuser().ToLower());

            // Writes the final script to Masters\DatabaseScript.txt. File.WriteAllText does not
            // create folders, so Masters must exist even when the template came from the working
            // directory.
            File.WriteAllText(Path.Combine(Directory.GetParent(_settingsMigration.SourceDBFilePath).ToString(), "Masters",
                    "DatabaseScript.txt"),
                getText);
            // Split is exact and case-sensitive. If the connect line is missing, dbMain has one
            // element and dbMain[1] throws IndexOutOfRangeException. If the line occurs more than
            // once, text after the second occurrence is not returned.
            var dbMain = getText.Split(new string[] { $"\\connect zalsalix_{miCustomerId}" },
                StringSplitOptions.None);
            d.Add("DB", dbMain[0]);
            d.Add("TBL", dbMain[1]);
            return d;
        }
        
        /// <summary>
        /// Normalizes a table name more lightly than GetFieldName_ADS2PG: trim, lowercase, spaces
        /// and hyphens to underscores, and an "ab" prefix for reserved words. Slashes, "#",
        /// parentheses and leading digits are left as they are, and there is no exception table.
        /// "Post AP" becomes "post_ap".
        /// </summary>
        public static string GetTableName_ADS2PG(string tablename)
        {
            string newTableName = tablename;
            newTableName = newTableName.Trim();
            newTableName = newTableName.ToLower();
            newTableName = newTableName.Replace(" ", "_");
            newTableName = newTableName.Replace("-", "_");
            if (PostgresReservedWords.IsWordReserved(newTableName))
            {
                newTableName = "ab" + newTableName;
            }

            return newTableName;
        }
        
        
        /// <summary>
        /// Compares exactly and case-sensitively against four table names, so callers must pass the
        /// lowercase form. "LawTrans", or a name with surrounding spaces, returns false.
        /// </summary>
        public static bool CheckTableIsToBeSkipped(string tablename)
        {
            if (tablename == "lawtrans" ||
                tablename == "matterscc"
                || tablename == "stateut" || tablename == "lawemail")
            {
                return true;
            }

            return false;
        }
        /// <summary>
        /// Translates an xSQL filter expression into PostgreSQL syntax through a fixed chain of
        /// text rewrites over one string, with no parser. Each pass searches the text the earlier
        /// passes left, so the order is part of the logic: spaces are removed, AND and OR get
        /// spaces back, the text is upper-cased, and functions are renamed before the passes that
        /// look for the renamed forms. Any exception is returned as text starting ":INVALID:", and
        /// user-defined functions as text starting "INVALID:", so callers must check the returned
        /// string rather than catch.
        /// </summary>
        public static string ConvertXsqlToSql(string strxSQl)  {

            string strSQL = strxSQl;

            try
            {

                // Every pass shares these scratch positions and buffers. Each pass reloads them
                // from a fresh IndexOf, because each rewrite rebuilds strSQL and shifts the
                // positions after it.
                int intSubPos = 0;

                int intPos = 0;

                int intEndPos =0;

                int intBegin = 0;

                int intPos2 = 0;

                char chrNextChar = ' ';

                string left="";
                string strRight ="";

                string strJSQL ="";

                string strStrValue= "";

                string strYear ="";

                string strMonth ="";

                string strDay= "";

                string Day = "";

                int intHour =0;

                int intMinute =0;

                int intTimeVal = 0;

                int intMonth = 0;
                string strMonthOrYear ="";

                bool Current = false;
                bool _not = false;

                // Removing every space makes patterns independent of spacing, so "A = 'X'" and
                // "A='X'" look alike. It also removes spaces inside quoted literals. Later
                // patterns that contain a space can only match where a pass has put spaces back,
                // such as the " AND " and " OR " inserted below.
                strSQL = strSQL.Replace(" ", "");

                // Checked on an upper-cased copy, so any casing of these function names is refused
                // with a message instead of SQL.
                if (strSQL.ToUpper().IndexOf("FIXMAPPEDPATH(",0) > 0 || strSQL.ToUpper().IndexOf("FILE(", 0) > 0 || strSQL.ToUpper().IndexOf("LISDIR(", 0) > 0)
                {
                    strSQL = "INVALID: Queries with user defined functions cannot be translated";
                    return strSQL;
                }



                //standardize AND and OR


                strSQL = strSQL.Replace("->", ".");


                // ToLower is applied to the whole text before each of these two replacements, so
                // ".AND." in any case matches: "A.AND.B" becomes "a AND b".
                strSQL = strSQL.ToLower().Replace(".and.", " AND ");

                strSQL = strSQL.ToLower().Replace(".or.", " OR ");
                // The logical constants become the TRUE/FALSE that the logical-field rules below write.
                strSQL = strSQL.Replace(".t.", "TRUE");
                strSQL = strSQL.Replace(".f.", "FALSE");
                // Inequality becomes "<>" here, before the negation pass near the end turns each
                // remaining "!" into "= FALSE".
                strSQL = strSQL.Replace("!=", "<>");
                // Escaped double quotes are replaced first, then plain ones, so every string
                // literal is single-quoted, both for PostgreSQL and for the passes that search for
                // "'".
                strSQL = strSQL.Replace("\\\"", "'");
                strSQL = strSQL.Replace("\"", "'");

                // The whole text is upper-cased here, so every pattern from this point on is
                // written in capitals. "WHEN" gains a lowercase "ab" prefix wherever it occurs,
                // including inside longer words.
                strSQL = strSQL.ToUpper().Replace("WHEN", "abWHEN");

                strSQL = strSQL.Replace("[WHEN]", "abWHEN");

                strSQL = strSQL.Replace("LEFT( DTOS(", "LEFT(DTOS(");

                // Order matters: "DTOS(DATE()" is replaced before the plain "DATE()", so the DTOS
                // call disappears along with it. "DTOS(DATE())" becomes "CURRENT_DATE)", and the
                // final parenthesis pass removes the leftover ")".
                strSQL = strSQL.Replace("DTOS(DATE()", "CURRENT_DATE");

                strSQL = strSQL.Replace("DATE()", "CURRENT_DATE");

                strSQL = strSQL.Replace("ALLTRIM(", "TRIM(");

                strSQL = strSQL.Replace("LEN(", "LENGTH(");

                // Likewise, "DTOS(TODAY)" is replaced before the plain TODAY.
                strSQL = strSQL.Replace("DTOS(TODAY)", "CURRENT_DATE");

                strSQL = strSQL.Replace("TODAY", "CURRENT_DATE");

                // Drops the UPPER call around this one column, leaving the column itself.
                strSQL = strSQL.Replace("UPPER(NAMES.CHILDNUM)", "NAMES.CHILDNUM");

                strSQL = strSQL.Replace("NAMES.CHILDNUM > '0'", "NAMES.CHILDNUM > 0");

                strSQL = strSQL.Replace("VAL(EVENTS.TIME) = 0", "EVENTS.TIME = '0'");

                strSQL = strSQL.Replace("VAL(EVENTS.TIME) > 0", "EVENTS.TIME > '0'");

                // The SUBS( shorthand becomes SUBSTRING(.
                strSQL = strSQL.Replace("SUBS(", "SUBSTRING(");

                strSQL = strSQL.Replace("SUBS (", "SUBSTRING(");





				//Convert fields=' to fields LIKE'

				intSubPos = strSQL.IndexOf(" = '", 0);

				// Turns each " = '" comparison into a prefix match: "A = 'SMITH'" becomes "A LIKE
				// 'SMITH%'". The literal is copied up to its closing quote, "%" is appended, and
				// the closing quote comes from the remainder. An unclosed literal makes intEndPos
				// -1, so the Substring call throws and the catch reports it.
				while (intSubPos != -1) {

					strJSQL = "";

					intEndPos = strSQL.IndexOf("'", intSubPos + 4);

					for (int intLeft = intSubPos + 4; intLeft<intEndPos; intLeft++)
                    {

						chrNextChar = Convert.ToChar(strSQL.Substring( intLeft , 1));

						strJSQL += chrNextChar.ToString();

					}



					left = strSQL.Substring(0, intSubPos) ;

					strJSQL += "%";

					strRight = strSQL.Substring( intEndPos, strSQL.Length - intEndPos);



					strSQL = left + " LIKE '" + strJSQL + strRight;



					// The next search starts at the old closing-quote position. The rewrite is
					// four characters longer and " LIKE '" lies before that point, so the same
					// comparison cannot be found again.
					intSubPos = strSQL.IndexOf(" = '", intEndPos);

				}





                // A doubled "==" becomes the single "=" that PostgreSQL uses.
                strSQL = strSQL.Replace("==", "=");



                //Remove RECNO() conditions

                intSubPos = strSQL.IndexOf("RECNO()", 0);

				// Removes each RECNO() condition together with its operator and number. "A=1 AND
				// RECNO()>100" becomes "A=1 AND", because only the call, the non-digits after it
				// and the digits are cut. If the text then ends with WHERE, that keyword is
				// dropped too.
				while (intSubPos != -1)
                {

					left = strSQL.Substring( 0, intSubPos);

                    intEndPos = intSubPos + 7;

                    chrNextChar = Convert.ToChar(strSQL.Substring( intEndPos, 1));

                    // Skips the comparison operator up to the first digit; the loop expects a
                    // digit to follow RECNO().
                    while (chrNextChar < '0' || chrNextChar > '9')
                    {

						intEndPos++;

						if (intEndPos<strSQL.Length)
						{

							chrNextChar = Convert.ToChar(strSQL.Substring( intEndPos, 1));

						}

					}



					// Consumes the number. At the end of the text 'X' is assigned, which is not a
					// digit, so the loop stops.
					while (chrNextChar >= '0' && chrNextChar <= '9')
                    {

						intEndPos++;

						if (intEndPos<strSQL.Length)
						{

							chrNextChar = Convert.ToChar(strSQL.Substring( intEndPos, 1));

						}
						else
						{

							chrNextChar = 'X';

						}

                    }



                    strRight = "";

                    if (intEndPos < strSQL.Length)
                    {

						strRight = strSQL.Substring( intEndPos, strSQL.Length - intEndPos);

					}



					strSQL = left + strRight;

					strSQL = strSQL.Trim();

					// Only a trailing WHERE is stripped, checked after trimming, so removing a
					// condition that directly followed WHERE leaves no empty clause.
					if (strSQL.Length > 5)
					{

						if (strSQL.Substring( strSQL.Length - 5, 5)=="WHERE")
						{

							strSQL = strSQL.Substring( 0, strSQL.Length - 5);

						}

					}


					intSubPos = strSQL.IndexOf("RECNO()", 0);

				}



                //Convert AGE() to DATEDIFF()

                intSubPos = strSQL.IndexOf("AGE(", 0);

				// AGE(field) becomes DATEDIFF('year',field,CURRENT_DATE), so "AGE(P.DOB)" yields
				// "DATEDIFF('year',P.DOB,CURRENT_DATE)". The argument ends at the first ")", so it
				// must not contain a nested call. The output contains no "AGE(", so the repeated
				// search from the start terminates.
				while (intSubPos != -1)
                {

					left = strSQL.Substring( 0, intSubPos );

                    intSubPos += 4;

                    intEndPos = intSubPos;

                    chrNextChar = Convert.ToChar(strSQL.Substring( intEndPos, 1));

                    while (chrNextChar != ')')
                    {

						intEndPos++;

						if (intEndPos<strSQL.Length)
						{

							chrNextChar = Convert.ToChar(strSQL.Substring( intEndPos, 1));

						}

					}



					string DateField =  strSQL.Substring( intSubPos, intEndPos - intSubPos);

					strStrValue = "DATEDIFF('year'," + DateField + ",CURRENT_DATE)";

					left += strStrValue;



					strRight = "";

					intEndPos++;

					if (intEndPos<strSQL.Length)
					{

						strRight = strSQL.Substring( intEndPos, strSQL.Length - intEndPos);

					}



					strSQL = left + strRight;

					intSubPos = strSQL.IndexOf("AGE(", 0);

				}


                //Replace YEAR(, MONTH( and DAY( with the PostgreSQL DATE_PART function
                strSQL = strSQL.Replace("YEAR(", "DATE_PART('year',");
                // Runs after the DATE() and TODAY rewrites, so MONTH(DATE()) becomes
                // DATE_PART('month',CURRENT_DATE). The MAKEDATE, LEFT(DTOS( and IF passes below
                // search for exactly these forms.
                strSQL = strSQL.Replace("MONTH(", "DATE_PART('month',");
                strSQL = strSQL.Replace("DAY(", "DATE_PART('day',");





                //Convert CTOD('1994-05-22') to '1994-05-22'

                intSubPos = strSQL.IndexOf("CTOD('", 0);

				// CTOD('1994-05-22') is reduced to the quoted literal '1994-05-22'. The date text
				// is not reformatted, so it must already be in a form PostgreSQL accepts.
				while (intSubPos != -1)
                {

					left =  strSQL.Substring( 0, intSubPos);

                    intSubPos += 6;

                    // The literal ends at the first "')" after it. With no such pair, intEndPos is
                    // -1 and the Substring below throws.
                    intEndPos = strSQL.IndexOf("')", intSubPos);

                    strStrValue = strSQL.Substring( intSubPos, intEndPos - intSubPos);

                    if (strSQL.Length > intEndPos)
                    {

                        strSQL = left + "'" + strStrValue + "'" + strSQL.Substring( intEndPos + 2, strSQL.Length - intEndPos - 2 );

                    }
                    else
                    {

                        strSQL = left + "'" + strStrValue + "'";

                    }


					intSubPos = strSQL.IndexOf("CTOD('", 0);

				}




                //Convert MAKEDATE(...) to a date literal or a CURRENT_DATE expression

                intSubPos = strSQL.IndexOf("MAKEDATE(", 0);

				// Rebuilds MAKEDATE(month,day,year) as a quoted 'yyyy-mm-dd' literal, a
				// CURRENT_DATE expression, or CURRENT_DATE plus or minus a month interval. The
				// month and day arguments are accepted either as literals of one or two characters
				// or as the DATE_PART forms produced earlier, optionally followed by an offset.
				while (intSubPos > -1)
                {

					strMonthOrYear = "";

					strStrValue = "";

					strDay = "";

					intMonth = 0;

					strMonth = "";

					strYear = "";

					left = strSQL.Substring( 0, intSubPos );

					intSubPos += 9; //Left Past "MAKEDATE("

					intEndPos = strSQL.IndexOf(",", intSubPos );

					// A literal month of up to two characters is taken as written.
					if (intEndPos - intSubPos <= 2)
					{

						strMonth = strSQL.Substring(intSubPos, ( intEndPos - intSubPos) ).Trim();

					}



					// The current-month form is 31 characters long and contains a comma of its
					// own, so the end of the argument moves to the next comma, and Current records
					// that the month is today's. The comparison needs 31 characters after
					// "MAKEDATE("; otherwise Substring throws and the catch reports it.
					if (strSQL.Substring( intSubPos, 31) == "DATE_PART('month',CURRENT_DATE)" )
					{

						intEndPos =strSQL.IndexOf(",", intEndPos + 1 );

						strMonth = Convert.ToString(DateTime.Today.Month );

						Current = true;

					}



					// One-digit months are zero-padded: "5" becomes "05".
					if (strMonth.Length == 1)
					{

						strMonth = ("0" + strMonth );

					}



					// Text between the 31-character form and the comma is a month offset.
					// "DATE_PART('month',CURRENT_DATE)-1" gives intMonth -1, and any non-zero
					// offset clears Current, so an interval is emitted instead.
					if (intEndPos - intSubPos > 31)
					{

						intMonth = Convert.ToInt16((strSQL.Substring( intSubPos + 31, (intEndPos - intSubPos ) - 31 )));

						if (intMonth != 0)
						{

							Current = false;

						}

					}

					intSubPos = intEndPos + 1;

					intEndPos = strSQL.IndexOf(",", intSubPos );

					// A literal day of up to two characters clears Current, so a fixed day never
					// produces the plain CURRENT_DATE output.
					if ( intEndPos - intSubPos <= 2)
					{

						Day = strSQL.Substring( intSubPos, (intEndPos - intSubPos) ).Trim();

						Current = false;

					}

					else if (strSQL.Substring( intSubPos, 29 ) == "DATE_PART('day',CURRENT_DATE)")
					{

						if (Current) //For Scheduled Payments, to restrict billing on current month and days after current
						{

						  Current = true;

						}

						// The current-day form is 29 characters. Today's day is used, and the end
						// moves past the comma inside the form.
						Day = System.Convert.ToString(System.DateTime.Today.Day );

						intEndPos =strSQL.IndexOf(",", intEndPos + 1 );

					}



					if (Day.Length == 1)
					{

						Day = "0" + Day;

					}



					// Anything after the 29-character day form, such as "+5", is kept in strDay
					// and appended after the produced date.
					if (intEndPos - intSubPos > 29)
					{

						strDay = strSQL.Substring( intSubPos + 29, intEndPos - intSubPos - 29);

					}



					intSubPos = intEndPos + 1;

					// The year argument runs to the next space. A literal year is taken only when
					// exactly four characters come before that space.
					intEndPos = strSQL.IndexOf(" ", intSubPos);

					if ( intEndPos - intSubPos == 4)
					{

						strYear = strSQL.Substring( intSubPos, intEndPos - intSubPos ).Trim();

					}



					// The current-year form is 30 characters. An offset after it, up to the
					// closing ")", counts as twelve months per year, so "-1" subtracts 12 from
					// intMonth. No offset means today's year.
					if (strSQL.Substring( intSubPos,30) == "DATE_PART('year',CURRENT_DATE)")
					{

						intSubPos += 30 ;

						intEndPos = strSQL.IndexOf(")", intSubPos );

						if ((intEndPos - intSubPos > 1))
						{

							intTimeVal = Convert.ToInt16(strSQL.Substring( intSubPos, intEndPos - intSubPos ));

							intMonth = intMonth + (intTimeVal * 12);

						}

						else
						{

							strYear = Convert.ToString(System.DateTime.Today.Year);

						}



					}



					// Current survives only when the current-month form has no offset and is
					// paired with the current-day form. The call is then replaced by CURRENT_DATE
					// plus any day suffix.
					if (Current)
					{

						if (strSQL.Substring( intEndPos, 1 ) == ")")
						{

							intEndPos += 1;

						}

						if (strSQL.Length > intEndPos)
						{

							strSQL = left + "CURRENT_DATE" + strDay + strSQL.Substring( intEndPos , strSQL.Length - intEndPos);

						}
						else
						{

							strSQL = left + "CURRENT_DATE" + strDay;

						}



					}

					else
					{

						// With no month offset, the literal is assembled from year, month and day.
						// With an offset, the day is dropped:
						// MAKEDATE(DATE_PART('month',CURRENT_DATE)-1,1,DATE_PART('year',CURRENT_DATE))
						// gives intMonth -1 and becomes CURRENT_DATE - INTERVAL '1 month'.
						if ( intMonth == 0 )
						{

							strStrValue = "'" + strYear + "-" + strMonth + "-" + Day +"'";


						}

						else
						{
							if (intMonth > 0)
							{
								strMonthOrYear = "CURRENT_DATE + INTERVAL '" + intMonth.ToString()  + " month'";
							}
							else if (intMonth < 0)
							{
								strMonthOrYear = "CURRENT_DATE - INTERVAL '" + Math.Abs(intMonth).ToString()  + " month'";
							}

							strStrValue = strMonthOrYear;
						}


						// Skips spaces and closing parentheses after the last argument, so the
						// MAKEDATE call's own ")" is consumed with it.
						while (strSQL.Substring(intEndPos, 1) == " " && intEndPos < strSQL.Length) {
							intEndPos += 1;
						}

						while (intEndPos < strSQL.Length && strSQL.Substring(intEndPos, 1) == ")")
						{
							intEndPos += 1;
						}

						if (strSQL.Length > intEndPos)
						{

							strSQL = left + strStrValue + strDay + strSQL.Substring( intEndPos, strSQL.Length - intEndPos);

						}

						else
						{

							strSQL = left + strStrValue + strDay ;

						}


					}


                    intSubPos = strSQL.IndexOf("MAKEDATE(", 0);

				}



                //Replace AP2ETIME('TO-DO') with TO-DO

                intSubPos = strSQL.ToLower().IndexOf("ap2evetime('", 0);

				// The AP2EVETIME(' call is found on a lowercased copy and cut out of the original
				// text at the same position.
				while (intSubPos > -1)
                {
					left = strSQL.Substring( 0, intSubPos ) ;

                    intSubPos += 12;

                    intEndPos = strSQL.IndexOf("')" , intSubPos);

                    strStrValue = strSQL.Substring(intSubPos, intEndPos - intSubPos);

                    // To-do markers become a quoted string literal instead of a number of minutes.
                    if (strStrValue == "TO-DO" || strStrValue == "TODO" || strStrValue == "TO DO")
                    {

						intEndPos += 2 ;

						if (strSQL.Length > intEndPos)
						{

							strSQL = left + "'" + strStrValue + "'" + strSQL.Substring( intEndPos, strSQL.Length - intEndPos);

						}
						else
						{

							strSQL = left + "'" + strStrValue + "'";

						}



					}

					else
					{

						// Clock times become minutes after midnight. "10:30PM" gives hour 10 and
						// minute 30; "PM", read at positions 5 and 6, raises the hour to 22, so
						// the result is 22*60+30 = 1350. "12:15AM" gives 15. The marker is read at
						// those fixed positions, which is where it sits after a two-digit hour.
						if (strStrValue.IndexOf(":",0) != -1)  // sample 6:00PM, 7:15AM, 16:25PM
						{

							intPos = strStrValue.IndexOf(":",0) ;

							intHour = Convert.ToUInt16(strStrValue.Substring( 0, intPos));

							intMinute = Convert.ToUInt16(strStrValue.Substring( intPos + 1, 2 ));

							if (strStrValue.Substring( 5, 2 ) == "PM" && intHour  < 12)
							{

                                intHour += 12 ;

							}

							else if (strStrValue.Substring( 5, 2 ) == "AM" && intHour  == 12)
							{

								intHour -= 12 ;

							}

						}

						else
						{

							intMinute = 0 ;

							// Without a colon the text is a whole hour: "9" gives 540 minutes, and
							// "T" gives 0.
							if (strStrValue=="T")
							{

								intHour = 0 ;


							}


							else
							{

								intHour = Convert.ToUInt16(strStrValue);
							}

						}



						intMinute += (intHour * 60);

						intEndPos += 2 ;

						// When more text follows, the preceding comparison is rewritten to compare
						// a number. The field token ending in "TIME" before the call, starting
						// after the last space, is wrapped in pgval(...), so
						// "EVENTS.TIME>=AP2EVETIME('10:30PM') AND X" becomes
						// "pgval(EVENTS.TIME)>=1350 AND X". At the end of the text the minutes are
						// instead emitted as a quoted string, without pgval.
						if (strSQL.Length > intEndPos)
						{

							int intEndPos2 = 0 ;

                            intBegin = 0;
                            string replace = "";

                            intBegin = left.ToUpper().LastIndexOf("TIME",intSubPos - 12);

                            intEndPos2 = left.LastIndexOf(" ",intBegin);
							intBegin += 4 ;
							intEndPos2 += 1 ;

							replace = left.Substring( intEndPos2, intBegin - intEndPos2);

							left = left.Substring( 0 , intEndPos2) + "pgval(" + replace + ")" + left.Substring( intBegin, left.Length - intBegin);

							strSQL = left + Convert.ToString( intMinute ) + strSQL.Substring( intEndPos, strSQL.Length - intEndPos);

						}

						else
						{

							strSQL = left + "'" + Convert.ToString( intMinute ) + "'";

						}



					}


                    intSubPos = strSQL.ToLower().IndexOf("ap2evetime('", 0);

				}




                //padr(tatt.name,12)=tkpr.code

                intSubPos = strSQL.ToLower().IndexOf("padr(", 0);

				// PADR(field,n) is reduced to the field alone, so "PADR(TATT.NAME,12)=TKPR.CODE"
				// becomes "TATT.NAME=TKPR.CODE". The call ends at the first ")" after it, so the
				// first argument must not contain parentheses.
				while (intSubPos > -1 ) {

					left = strSQL.Substring( 0, intSubPos ) ;

					intSubPos += 5;

                    intEndPos = strSQL.IndexOf("," , intSubPos);

                    strStrValue = strSQL.Substring(intSubPos, intEndPos - intSubPos);

                    intEndPos = strSQL.IndexOf(")" , intSubPos);

                    intEndPos += 1 ;

                    if (strSQL.Length > intEndPos)
                    {

                        strSQL = left + strStrValue + strSQL.Substring(intEndPos, strSQL.Length - intEndPos);

                    }

                    else
                    {

                        strSQL = left + strStrValue;

                    }


					intSubPos = strSQL.ToLower().IndexOf("padr(",0);

				}


                //Convert LEFT(DTOS(field),6) month comparisons to DATE_PART comparisons

                intSubPos = strSQL.IndexOf("LEFT(DTOS(");

				// Three month comparisons written with LEFT(DTOS(field),6) become paired DATE_PART
				// month and year comparisons. Their suffixes are matched in the form the DATE(),
				// MONTH( and YEAR( rewrites leave them. The skipped lengths 25, 31 and 170 are the
				// exact lengths of the three suffix patterns.
				while (intSubPos > -1 ) {

					left = strSQL.Substring( 0, intSubPos );

					intSubPos += 10;

                    // "LEFT(DTOS(T.D),6)=LEFT(CURRENT_DATE,6)" becomes " DATE_PART('month',T.D) =
                    // DATE_PART('month',CURRENT_DATE) AND DATE_PART('year',T.D) =
                    // DATE_PART('year',CURRENT_DATE)".
                    intEndPos = strSQL.IndexOf("),6)=LEFT(CURRENT_DATE,6)" , intSubPos);

                    if (intEndPos > -1)
                    {

                        strStrValue = strSQL.Substring(intSubPos, intEndPos - intSubPos);

                        strStrValue = " DATE_PART('month'," + strStrValue + ") = DATE_PART('month',CURRENT_DATE) AND DATE_PART('year'," + strStrValue + ") = DATE_PART('year',CURRENT_DATE)";

                        intEndPos += 25;

                        strRight = "";

						if (intEndPos<strSQL.Length)
						{

							strRight = strSQL.Substring( intEndPos, strSQL.Length - intEndPos);

						}



						strSQL = left + strStrValue + strRight;

					}

					else
					{

						intEndPos = strSQL.IndexOf("),6)=LEFT(DTOS(CURRENT_DATE),6)" , intSubPos);

						if (intEndPos > -1 )
						{

							strStrValue = strSQL.Substring( intSubPos, intEndPos - intSubPos);

							strStrValue = " DATE_PART('month'," + strStrValue + ") = DATE_PART('month',CURRENT_DATE) AND DATE_PART('year'," + strStrValue + ") =  DATE_PART('year',CURRENT_DATE)";

							intEndPos += 31;

							strRight = "";

							if (intEndPos<strSQL.Length)
							{

								strRight = strSQL.Substring( intEndPos, strSQL.Length - intEndPos);

							}


							strSQL = left + strStrValue + strRight;

						}
						else
						{

							// The third shape is the previous calendar month, compared through a
							// one-month negative interval, so in January the comparison is against
							// December of the year before.
							intEndPos = strSQL.IndexOf("),6)=IF(DATE_PART('month',CURRENT_DATE)=1,STR(DATE_PART('year',CURRENT_DATE)-1,4)+'12',STR(DATE_PART('year',CURRENT_DATE),4)+STRZERO(DATE_PART('month',CURRENT_DATE)-1,2))" , intSubPos);

							if (intEndPos > -1 )
							{

								strStrValue = strSQL.Substring( intSubPos, intEndPos - intSubPos);

								strRight = "DATE_PART('month'," + strStrValue + ") = DATE_PART('month', CURRENT_DATE + '-1 month'::interval) AND DATE_PART('year'," + strStrValue + ") = DATE_PART('year', CURRENT_DATE + '-1 month'::interval)";

								strStrValue = strRight;

								intEndPos += 170;

								strRight = "";

								if (intEndPos<strSQL.Length)
								{

									strRight = strSQL.Substring( intEndPos, strSQL.Length - intEndPos);

								}



								strSQL = left + strStrValue + strRight;

							}

						}

					}


					// The search continues from just past "LEFT(DTOS(", so a shape without a
					// matching suffix is left as it is and the loop still ends.
					intSubPos = strSQL.IndexOf("LEFT(DTOS(", intSubPos);

				}





                // Rebuild "DTOS(DTOS(FECC.ENDDATE)[1]) >= '20120801' AND DTOS(FECC.ENDDATE) <= '20120831' OR  DTOS(DTOS(FECC.ENDDATE)[1]) >= '20120801' AND DTOS(FECC.ENDDATE) <= '20120831')"

                //to DATE_PART('year',FECC.ENDDATE) >= '2012' AND DATE_PART('month',FECC.ENDDATE) >= '08' AND DATE_PART('year',FECC.ENDDATE) <= '2012' AND DATE_PART('month',FECC.ENDDATE) <= '08'

                intSubPos = strSQL.IndexOf("DTOS(", 0);

				// Strips each DTOS( wrapper, keeping its argument, and reformats the first
				// 8-character quoted literal after it from yyyymmdd to yyyy-mm-dd:
				// "DTOS(X.D)>='20120801'" becomes "X.D>='2012-08-01'". Which ")" is removed
				// depends on what follows. It is the first ")" when a later DTOS( or none comes
				// before a ") AND" or ") OR"; otherwise the ")" before such a join. With no join
				// at all, it is the parenthesis found by counting nesting.
				while (intSubPos > -1 ) {

					left = strSQL.Substring( 0, intSubPos );

					intSubPos += 5;



                    intEndPos = strSQL.IndexOf("DTOS(", intSubPos);

					intBegin = strSQL.IndexOf("'", intSubPos);

					intBegin += 1 ;

					intPos2 = strSQL.IndexOf("'", intBegin);

					if (intPos2 > intBegin )
					{

						strStrValue = strSQL.Substring( intBegin, intPos2 - intBegin);

						// Only 8-character literals are reformatted; other literals stay as
						// written.
						if (strStrValue.Length == 8)
						{

							strStrValue = strStrValue.Substring( 0, 4) + "-" + strStrValue.Substring( 4, 2) + "-" + strStrValue.Substring( 6, 2);

							strSQL = strSQL.Substring( 0, intBegin) + strStrValue + strSQL.Substring( intPos2, strSQL.Length - intPos2);

						}

					}



					intBegin = strSQL.IndexOf(") AND", intSubPos);

					intPos2 = strSQL.IndexOf(") OR", intSubPos);

					if (intEndPos < intBegin || intEndPos < intPos2)
					{

						intEndPos = strSQL.IndexOf(")", intSubPos);

						strStrValue = strSQL.Substring( intSubPos, intEndPos - intSubPos);

						strRight = strSQL.Substring( intEndPos + 1, strSQL.Length - intEndPos - 1);

						strSQL = left + strStrValue + strRight;

						left = "";

						strStrValue = "";

						intSubPos = 0;

					}

					else if (strSQL.IndexOf(") AND", intSubPos) > -1 || strSQL.IndexOf(") OR", intSubPos) > -1)
					{

						intEndPos = strSQL.IndexOf(") AND", intSubPos);

						if (intEndPos != -1)
						{

							strStrValue = strSQL.Substring( intSubPos, ( intEndPos - intSubPos));

							intEndPos += 1;

							if (strSQL.Length > intEndPos)
							{

								strSQL = left + strStrValue + strSQL.Substring( intEndPos, strSQL.Length - intEndPos);

							}
							else
							{

								strSQL = left + strStrValue;

							}



						}

						intEndPos = strSQL.IndexOf(") OR", intSubPos);

						if (intEndPos != -1)
						{

							strStrValue = strSQL.Substring( intSubPos, ( intEndPos - intSubPos));

							intEndPos += 1;

							if (strSQL.Length > intEndPos)
							{

								strSQL = left + strStrValue + strSQL.Substring( intEndPos, strSQL.Length - intEndPos);

							}
							else
							{

								strSQL = left + strStrValue;

							}



						}

					}



					else
					{

						int intabspos = intSubPos;

						intPos = 1;

						chrNextChar = ' ';



						// Counts nesting from inside DTOS( to find its own closing parenthesis. If
						// the text ends first, the missing ")" characters are appended instead.
						while (intPos > 0 && intSubPos < strSQL.Length)
						{

							chrNextChar = Convert.ToChar(strSQL.Substring( intSubPos, 1));

							if (chrNextChar == '(')
							{

								intPos ++;

							}

							if (chrNextChar == ')')
							{

								intPos --;
							}

							intSubPos ++;
						}



						if (intPos == 0)
						{

                            intEndPos = intSubPos - 1;

                            strStrValue = strSQL.Substring( intabspos, intEndPos - intabspos);

                            intEndPos += 1;

							if (strSQL.Length > intEndPos)
							{

								strSQL = left + strStrValue + strSQL.Substring( intEndPos, strSQL.Length - intEndPos);

							}
							else
							{

								strSQL = left + strStrValue;

							}



						}



						while (intPos > 0 )

						{

							strSQL += ")";

							intPos --;

						}



					}



					// The next search is for "DTOS" without "(", from the start of the text.
					intSubPos = strSQL.IndexOf("DTOS", 0);

				}



                //Replace the previous-month IF(...) with DATE_PART('month', CURRENT_DATE + '-1 month'::interval)

                intSubPos = strSQL.IndexOf("IF(DATE_PART('month',CURRENT_DATE)=1,12,DATE_PART('month',CURRENT_DATE)-1)", 0);

				// Replaces the 74-character previous-month IF expression with a DATE_PART over
				// CURRENT_DATE minus one month, which gives 12 in January and month minus one
				// otherwise, as the IF did.
				while (intSubPos > -1)
                {

					left = strSQL.Substring( 0, intSubPos) ;

					intSubPos += 74;

					strRight = strSQL.Substring( intSubPos, strSQL.Length - intSubPos);

					strStrValue = "DATE_PART('month', CURRENT_DATE + '-1 month'::interval) ";

					strSQL = left + strStrValue + strRight;

					intSubPos = strSQL.IndexOf("IF(DATE_PART('month',CURRENT_DATE)=1,12,DATE_PART('month',CURRENT_DATE)-1)", 0);

				}



                //Replace the previous-month year IF(...) with DATE_PART('year', CURRENT_DATE + '-1 month'::interval)

                intSubPos = strSQL.IndexOf("IF(DATE_PART('month',CURRENT_DATE)=1,DATE_PART('year',CURRENT_DATE)-1,DATE_PART('year',CURRENT_DATE))", 0);

                // Does the same for the year of the previous month, a 101-character IF: it yields
                // the prior year in January and the current year otherwise.
                while (intSubPos > -1)
                {

					left = strSQL.Substring( 0, intSubPos) ;

					intSubPos += 101;

					strRight = strSQL.Substring( intSubPos, strSQL.Length - intSubPos);

					strStrValue = "DATE_PART('year', CURRENT_DATE + '-1 month'::interval) ";

					strSQL = left + strStrValue + strRight;

					intSubPos = strSQL.IndexOf("IF(DATE_PART('month',CURRENT_DATE)=1,DATE_PART('year',CURRENT_DATE)-1,DATE_PART('year',CURRENT_DATE))", 0);

				}



                //Replace !EMPTY(accts.billto) with accts.billto is not null

                intSubPos = strSQL.ToLower().IndexOf("!empty(", 0);

				// Runs before the plain EMPTY pass, because "empty(" also occurs inside "!empty(".
				// "!EMPTY(A.B)" becomes "A.B IS NOT NULL".
				while (intSubPos != -1)
                {

					left = strSQL.Substring( 0, intSubPos);

					intSubPos += 7;

					intEndPos = strSQL.IndexOf(")", intSubPos);

					intBegin = strSQL.IndexOf("(", intSubPos);

					// When another "(" opens before the first ")", the argument is a call. The
					// scan passes the whole run of ")" and steps back one, so only the last is
					// dropped: "!EMPTY(TRIM(A))" becomes "TRIM(A) IS NOT NULL".
					if (intBegin != -1 && intBegin < intEndPos)
					{

						// IF COMPOUND

						// !EMPTY(TRIM(MATTERS.ADMINISTRATOR)) => MATTERS.ADMINISTRATOR IS NOT NULL

						chrNextChar = Convert.ToChar(strSQL.Substring( intEndPos , 1));

						while (chrNextChar == ')')
						{

							intEndPos += 1;

							if (intEndPos<strSQL.Length)
							{

								chrNextChar = Convert.ToChar(strSQL.Substring( intEndPos, 1));

							}
							else
							{

								chrNextChar = 'X';

							}

						}

						intEndPos -= 1;

					}

					strStrValue = strSQL.Substring( intSubPos, intEndPos - intSubPos );

					intEndPos += 1;

					if (strSQL.Length > intEndPos)
					{

						strSQL = left + strStrValue + " IS NOT NULL" + strSQL.Substring( intEndPos, strSQL.Length - intEndPos);

					}




					else
					{

						strSQL = left + strStrValue + " IS NOT NULL";

					}



					intSubPos = strSQL.ToLower().IndexOf("!empty(", 0);

				}






                //Replace EMPTY(accts.billto) with accts.billto IS NULL

                intSubPos = strSQL.ToLower().IndexOf("empty(", 0);

				// The same rewrite without negation: "EMPTY(A.B)" becomes "A.B IS NULL", and a
				// wrapped argument keeps its inner call.
				while (intSubPos != -1)
                {

					left = strSQL.Substring( 0, intSubPos) ;

					intSubPos += 6;

					intBegin = strSQL.IndexOf("(", intSubPos);

					intEndPos = strSQL.IndexOf(")", intSubPos);

					if (intBegin != -1 && intBegin < intEndPos)
					{

						// IF COMPOUND

						// EMPTY(TRIM(MATTERS.ADMINISTRATOR)) => MATTERS.ADMINISTRATOR is null

						chrNextChar = Convert.ToChar(strSQL.Substring( intEndPos , 1));

						while (chrNextChar == ')')
						{

							intEndPos += 1;

							if (intEndPos<strSQL.Length)
							{

								chrNextChar = Convert.ToChar(strSQL.Substring( intEndPos, 1));

							}
							else
							{

								chrNextChar = 'X';

							}

						}

						intEndPos -= 1;

					}

					strStrValue = strSQL.Substring( intSubPos, intEndPos - intSubPos);

					intEndPos += 1;

					if (strSQL.Length > intEndPos)
					{

						strSQL = left + strStrValue + " IS NULL" + strSQL.Substring( intEndPos, strSQL.Length - intEndPos);

					}
					else
					{

						strSQL = left + strStrValue + " IS NULL";

					}




					intSubPos = strSQL.ToLower().IndexOf("empty(", 0);

				}



                //Replace WSWITH(STR(tkprseq.recurcode,2,0),'00') with tkprseq.recurcode LIKE '00%'

                intSubPos = strSQL.IndexOf("WSWITH(", 0);

				// WSWITH with a quoted prefix as its first argument becomes a LIKE prefix match. A
				// "!" just before it makes NOT LIKE and is consumed here, so the later "!" pass
				// never sees it. "!WSWITH('00',T.CODE) AND X" gives "T.CODE) NOT LIKE '00%' AND
				// X", and the final parenthesis pass removes the unmatched ")".
				while (intSubPos != -1)
                {

					left = "";

					_not = false;

					if (intSubPos > 0)
					{

						chrNextChar = Convert.ToChar(strSQL.Substring( intSubPos - 1, 1));

						if (chrNextChar == '!')
						{

							_not = true;

							left = strSQL.Substring( 0, intSubPos - 1);

						}
						else
						{

							left = strSQL.Substring( 0, intSubPos);

						}

					}



					strRight = "";

					intEndPos = intSubPos + 7;

					chrNextChar = Convert.ToChar(strSQL.Substring( intEndPos, 1));

					if (Convert.ToString(chrNextChar) == "'")
					{

						intEndPos += 1 ;

					}



					chrNextChar = Convert.ToChar(strSQL.Substring( intEndPos, 1));

					while (Convert.ToString(chrNextChar) != "'")
					{

						strRight += Convert.ToString(chrNextChar);

						intEndPos += 1;

						chrNextChar = Convert.ToChar(strSQL.Substring( intEndPos, 1));

					}



					while (chrNextChar != ',')
					{

						intEndPos += 1;

						chrNextChar = Convert.ToChar(strSQL.Substring( intEndPos, 1));

					}



					strStrValue = "";

					intEndPos += 1;

					chrNextChar = Convert.ToChar(strSQL.Substring( intEndPos ,1));

					// The second argument runs to the next space or the end of the text; one ")"
					// is trimmed from it when it ends in "))".
					while (chrNextChar != ' ')
					{

						strStrValue += Convert.ToString(chrNextChar);

						intEndPos += 1;

						if (intEndPos<strSQL.Length)
						{

							chrNextChar = Convert.ToChar(strSQL.Substring( intEndPos, 1));

						}

						else
						{

							chrNextChar = ' ';

						}

					}



					if (strStrValue.Substring( strStrValue.Length - 2, 2 ) == "))")
					{

						strStrValue =strStrValue.Substring( 0, strStrValue.Length - 1);

					}



					if (_not)
					{

						strStrValue +=  " NOT LIKE '" + strRight + "%'";

					}
					else
					{

						strStrValue += " LIKE '" + strRight + "%'";

					}



					strRight = "";

					if (intEndPos < strSQL.Length)
					{

						strRight = strSQL.Substring( intEndPos, strSQL.Length - intEndPos);

					}



					strSQL = left + strStrValue + strRight;

					intSubPos = strSQL.IndexOf("WSWITH(", 0);

				}




                //'1222' $ arlocs.wskey => arlocs.weskey LIKE '%1222%'

                intSubPos = strSQL.IndexOf("$", 0);

				// When the text just left of the first "$" ends in ")" rather than a quoted
				// literal, the test is made always false. Text from the first AND or OR before it
				// onward is replaced by " AND 1=2", or the whole filter becomes "1=2" when there
				// is none. Meeting a quote first leaves the text for the loop below.
				if (intSubPos != -1)
				{

					intEndPos = intSubPos - 1;

					chrNextChar = Convert.ToChar(strSQL.Substring( intEndPos, 1));

					while (Convert.ToString(chrNextChar) != ")" || Convert.ToString(chrNextChar) != "'")
					{

						if (Convert.ToString(chrNextChar) != ")" && Convert.ToString(chrNextChar) != "'")
						{

							chrNextChar = Convert.ToChar(strSQL.Substring( intEndPos, 1));

						}
						else if (Convert.ToString(chrNextChar) == ")")
						{

							intPos = strSQL.IndexOf("AND", 0, intEndPos );

							if (intPos != -1)
							{

								strSQL = strSQL.Substring( 0, intPos - 1) + " AND 1=2";

								break ;

							}

							intPos = strSQL.IndexOf("OR" , 0, intEndPos );

							if (intPos != -1)
							{

								strSQL = strSQL.Substring( 0, intPos - 1) + " AND 1=2";

								break ;

							}

							strSQL = "1=2"  ;

							break ;

						}
						else
						{

							break ;

						}



						intEndPos --;

					}

				}



				intSubPos = strSQL.IndexOf("$", 0);

				// Each "'lit'$field" containment test becomes "field LIKE '%lit%'", or NOT LIKE
				// when a "!" comes before the literal. "'1222'$A.K AND B=1" becomes "A.K LIKE
				// '%1222%' AND B=1". The literal is read backwards from the "$", the field runs
				// from the "$" to the next " AND " or " OR " (or through the next ")"), and the
				// rest of the text is appended.
				while (intSubPos != -1)
				{

					_not = false;

					intEndPos = intSubPos - 1;

					chrNextChar = Convert.ToChar(strSQL.Substring( intEndPos, 1));

					while (Convert.ToString(chrNextChar) != "'")
					{

						intEndPos --;

						if (intEndPos == -1)
						{

							break ;

						}

						chrNextChar = Convert.ToChar(strSQL.Substring( intEndPos, 1));

					}



					if (intEndPos > 0)
					{

						intEndPos --;

						chrNextChar = Convert.ToChar(strSQL.Substring( intEndPos, 1));

						strJSQL = "%'";

						while (chrNextChar != '\'')
						{

							strJSQL = Convert.ToString(chrNextChar) + strJSQL;

							intEndPos --;

							if (intEndPos == -1)
							{

								break ;

							}

							chrNextChar = Convert.ToChar(strSQL.Substring( intEndPos, 1));

						}



						left = strSQL.Substring( 0, intEndPos) ;

					}

					else
					{

						// '661' $ arlocs.wskey

						left = strSQL.Substring( 0, intSubPos - 1) ;

						intEndPos = strSQL.IndexOf("'", 0);

						intEndPos += 1 ;

						chrNextChar = Convert.ToChar(strSQL.Substring( intEndPos, 1));

						strJSQL = "";

						while (chrNextChar != '\'')
						{

							strJSQL += Convert.ToString(chrNextChar);

							intEndPos ++;

							chrNextChar = Convert.ToChar(strSQL.Substring( intEndPos, 1));

						}



						intSubPos = intEndPos;

						strJSQL += "%'";

					}



					strJSQL = "'%" + strJSQL;

					// Walks left from the literal to the nearest letter. A "!" met first negates
					// the test and is removed from the left part.
					while ((chrNextChar < 'A' || chrNextChar > 'Z') && (chrNextChar < 'a' || chrNextChar > 'z'))
					{

						if (chrNextChar == '!')
						{

							_not = true;

							left = left.Replace("!", "");

							break ;

						}

						intEndPos --;

						if (intEndPos == -1)
						{

							break ;

						}

						chrNextChar = Convert.ToChar(strSQL.Substring( intEndPos , 1));

					}



					intBegin = strSQL.IndexOf(" AND ", intSubPos);

					intPos = strSQL.IndexOf(" OR ", intSubPos);

					if (intBegin != -1 || intPos != -1)
					{

						if (intPos != -1)
						{

							// Whichever of " AND " and " OR " comes first ends the field.
							if (intPos < intBegin || intBegin == -1)
							{

								intBegin = intPos;

							}

							if (intBegin != -1 && intBegin > intSubPos)
							{

								strRight = strSQL.Substring( intSubPos + 1, intBegin - intSubPos - 1 );

							}

						}

						else
						{

							strRight = strSQL.Substring( intSubPos + 1, intBegin - intSubPos - 1 );

						}



						if (_not)
						{

							left = left + strRight + " NOT LIKE " + strJSQL;

						}
						else
						{

							left = left + strRight + " LIKE " + strJSQL;

						}

					}

					else
					{

						intBegin = strSQL.IndexOf(")", intSubPos );

						intBegin ++ ;

						strRight = strSQL.Substring( intSubPos + 1, intBegin - intSubPos - 1 );

						if (_not)
						{

							left = left + strRight + " NOT LIKE " + strJSQL;

						}
						else
						{

							left = left + strRight + " LIKE " + strJSQL;

						}

					}



					if (intBegin != -1 && intBegin < strSQL.Length)
					{

						strRight = strSQL.Substring( intBegin, strSQL.Length - intBegin);

					}
					else if (intPos != -1 && intPos < strSQL.Length)
					{

						strRight = strSQL.Substring( intPos, strSQL.Length - intPos);

					}
					else
					{

						strRight = "";

					}



					strSQL = left + strRight;

					intSubPos = strSQL.IndexOf("$", 0);

				}



                //matters.bill_rec and -> matters.bill_rec = true
                intSubPos = strSQL.IndexOf("MATTERS.BILL_REC AND", 0);

				// A bare logical column before AND, OR or ")" gets an explicit "= TRUE". Only the
				// 16 characters of "MATTERS.BILL_REC" are replaced and the rest is kept, so
				// "MATTERS.BILL_REC AND X" becomes "MATTERS.BILL_REC = TRUE AND X". That text no
				// longer matches the pattern, which ends the loop.
				while (intSubPos != -1)
				{

					left = strSQL.Substring( 0, intSubPos ) ;

					intEndPos = intSubPos + 16 ;

					strRight = strRight = strSQL.Substring( intEndPos, strSQL.Length - intEndPos);

					strSQL = left + "MATTERS.BILL_REC = TRUE" + strRight;

					intSubPos = strSQL.IndexOf("MATTERS.BILL_REC AND", 0);

				}

                intSubPos = strSQL.IndexOf("MATTERS.BILL_REC OR", 0);

				while (intSubPos != -1)
                {
					left = strSQL.Substring( 0, intSubPos ) ;

					intEndPos = intSubPos + 16 ;

					strRight = strRight = strSQL.Substring( intEndPos, strSQL.Length - intEndPos);

					strSQL = left + "MATTERS.BILL_REC = TRUE" + strRight;

					intSubPos = strSQL.IndexOf("MATTERS.BILL_REC OR", 0);

				}


                // The ")" form keeps its parenthesis, because only the 16-character name is
                // replaced.
                intSubPos = strSQL.IndexOf("MATTERS.BILL_REC)", 0);

				while (intSubPos != -1)
                {
					left = strSQL.Substring( 0, intSubPos ) ;

					intEndPos = intSubPos + 16 ;

					strRight = strRight = strSQL.Substring( intEndPos, strSQL.Length - intEndPos);

					strSQL = left + "MATTERS.BILL_REC = TRUE" + strRight;

					intSubPos = strSQL.IndexOf("MATTERS.BILL_REC)", 0);

				}






                //Replace !wfferry.ppi with wfferry.ppi = false

                intSubPos = strSQL.IndexOf("!", 0);

				// The earlier passes consumed "!=", negated WSWITH calls and negated "$" tests, so
				// each "!" still present is treated as a logical negation. "!WF.PPI AND X" becomes
				// "WF.PPI  = FALSE  AND X". The operand ends at the next " AND ", at the next " OR
				// " when no AND follows, or at the end of the text.
				while (intSubPos != -1)
				{

					intBegin = strSQL.IndexOf(" AND ", intSubPos);

					if (intBegin == -1)
					{

						intBegin = strSQL.IndexOf(" OR ", intSubPos);

					}

					if (intBegin == -1)
					{

						// Where passed false or !query.pk

						left = strSQL.Substring( 0, intSubPos);

						strRight = strSQL.Substring( intSubPos + 1, strSQL.Length - intSubPos - 1) + " = FALSE ";

						strSQL = left + strRight ;

					}
					else
					{

						if (intSubPos > 0)
						{

							left = strSQL.Substring( 0, intSubPos);

						}
						else
						{

							left = "";

						}



						strStrValue = strSQL.Substring( intSubPos + 1, intBegin - intSubPos) + " = FALSE ";

						strRight = strSQL.Substring( intBegin, strSQL.Length - intBegin);

						strSQL = left + strStrValue + strRight;

					}

					intSubPos = strSQL.IndexOf("!", 0);

				}





                //Replace extra parenthesis

				intPos = 0;

				// Final balancing: a ")" that closes nothing is deleted as soon as the count goes
				// negative, and one ")" is appended for each "(" still open at the end. "A)B"
				// becomes "AB" and "(A" becomes "(A)". This tidies parentheses left over by the
				// passes above.
				for (intSubPos = 0; intSubPos < strSQL.Length; intSubPos++)
                {

					chrNextChar = Convert.ToChar(strSQL.Substring( intSubPos, 1));

					if (chrNextChar == '(')
					{

						intPos ++;

					}
					else if (chrNextChar == ')')
					{

						intPos --;

					}



					if (intPos < 0)
					{

						left = strSQL.Substring( 0, intSubPos);

						strRight = strSQL.Substring( intSubPos + 1, strSQL.Length - intSubPos - 1);

						strSQL = left + strRight;

						intPos = 0;

					}

				}



				while (intPos > 0)
				{

					strSQL += ")";

					intPos --;

				}


                return strSQL;
			}
            catch (Exception ex)
            {
                // Any exception from the passes, such as an out-of-range Substring on input of an
                // unexpected shape, becomes a returned message, and the partly converted text is
                // discarded.
                strSQL = ":INVALID: xSQLConv. " + ex.Message;
                return strSQL;

            }
		}


    }
}
