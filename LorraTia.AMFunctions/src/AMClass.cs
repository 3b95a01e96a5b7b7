/*
 * Reads and writes the accounting tables behind a client payment portal: trust-check void rules,
 * payment distribution order, control numbers, matter balances and unpaid invoices, stored cards,
 * and the gateway settings and tokens kept in system_setup. Every query method builds its own
 * DataAccessLayer from the connStr and connSchema fields, so SetConnString and SetConnSchemaString
 * must run before any of them. GetInvoiceByMatter gathers client, contact, gateway, matter and
 * card data into one object for display. ProcessCCPayment and ProcessCCPaymentAPXN each fetch the
 * card and gateway settings, create a token, call the gateway up to three times, then record a
 * CCTransaction and email the billing address when that record cannot be inserted. Tokens obtained
 * from the gateway are written back to system_setup by UpdateTokenInSystem, which is where the
 * next settings read picks them up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LorraTia.Common.Interfaces;
using LorraTia.DataAccessLayer;
using LorraTia.Common;
using LorraTia.Common.Models;
using LantaDor.APXN;
using LantaDor.APXN.Models.Payments;
using LantaDor.Common;
using LantaDor.Constants;
using TelbeFen.Common;
using AMFunctions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Authentication = LantaDor.APXN.Authentication;

namespace LorraTia.AMFunctions
{
    /// <summary>
    /// Holds only connection, mail and logging state, with no client or matter fields, so one
    /// instance can serve calls for different clients and matters as long as the connection fields
    /// stay set.
    /// </summary>
    public class AMClass
    {
        /// <summary>
        /// Gates the DEBUG log calls in GetInvoiceByMatter, ProcessCCPaymentAPXN and GetSurcharge.
        /// ProcessCCPayment ignores it and uses a local switch instead, and the catch blocks of all
        /// three payment methods log whatever this holds.
        /// </summary>
        public bool Write2Log = true;
        /// <summary>
        /// Mail settings given at construction; passed to each CCTransaction the payment methods
        /// build and to SendEmail when a transaction record fails to insert.
        /// </summary>
        private SendGridInfo sendGridInfo { get; set; }
        /// <summary>
        /// Settings source read only for the salt01 key that decrypts the encrypted system_setup
        /// columns in GetAPXInfo and GetAPXNInfo.
        /// </summary>
        private AppSettingsStore store = AppSettingsStore.Instance;
        private Logger log = Logger.Instance;
        /// <summary>
        /// Operands kept between SetNumberOne, SetNumberTwo and Add; both start at zero, so Add
        /// works without either setter being called.
        /// </summary>
        private int numberOne = 0;
        private int numberTwo = 0;
        /// <summary>
        /// Connection string handed to every DataAccessLayer and CCTransaction the class creates;
        /// GetBOLinkFile also parses a file path out of it. It stays empty until SetConnString is
        /// called.
        /// </summary>
        public string connStr = "";
        /// <summary>
        /// Schema name passed with connStr everywhere; GetAbacusClientInfo also binds it as the
        /// table_schema filter when checking that system_setup exists in that schema.
        /// </summary>
        public string connSchema = "";

        public AMClass(SendGridInfo sg)
        {
            sendGridInfo = sg;
        }

        /// <summary>
        /// Replaces the string for later calls only; a DataAccessLayer already built inside a
        /// running method keeps the string it was given.
        /// </summary>
        public void SetConnString(string connstr)
        {
            connStr = connstr;
        }

        public void SetConnSchemaString(string connschema)
        {
            connSchema = connschema;
        }

        public void SetNumberOne(int number)
        {
            numberOne = number;
        }

        public void SetNumberTwo(int number)
        {
            numberTwo = number;
        }

        /// <summary>
        /// Returns both stored operands plus the short argument plus a fixed 5, and sets ErrMsg to
        /// "No Error" on every call. For example numberOne 2, numberTwo 3 and num 4 give 2 + 3 + 4
        /// + 5 = 14; with no setters called, num 4 gives 9.
        /// </summary>
        public int Add(short num, out string ErrMsg)
        {
            ErrMsg = "No Error";
            return numberOne + numberTwo+num+5;
        }

	    /// <summary>
	    /// Decides whether the trust check with this control number may be voided and what the user
	    /// is asked. A check that IsAutoTrustCheck does not recognise passes straight through with
	    /// true and that method's message. A recognised check is then tested for spanning several
	    /// matters, and only a multi-matter check whose posted payment total is non-zero and
	    /// differs from CheckAmount is refused. Any exception turns into false with the message
	    /// prefixed by "Error:".
	    /// </summary>
	    public bool CanVoidTrustCheck(int ControlNumber, decimal CheckAmount, out string msg)
	    {
	        decimal TotalPaidAmt = 0;

	        try
	        {
	            //Check for Auto Trust Check - where invoice number='TRUST'
	            if (!IsAutoTrustCheck(ControlNumber, out msg)) return true;

                //Check for Multi Matter Trust Check
                if (IsMultiMattersTrustCheck(ControlNumber, out TotalPaidAmt, out msg))
                {
                    // A zero total arises when the trust_ledgers count in IsMultiMattersTrustCheck
                    // decided the answer, since that path never sets the total, or when the posted
                    // amounts sum to zero; the void is allowed with an empty message.
                    if (TotalPaidAmt != 0)
                    {
                        // Equality decides between confirm and refuse. For example a CheckAmount
                        // of 500.00 with 500.00 posted across matters returns true and asks to
                        // continue, while 300.00 posted against the same 500.00 returns false.
                        if (TotalPaidAmt == CheckAmount)
                        {
                            msg = "This Trust Check is for multiple matters. Voiding the check will remove the client payments for all the associated matters with this Trust Check. Do you want to continue?";
                            return true;
                        }
                        else
                        {
                            msg = "Cannot void the Trust Check, because it was for multiple matters, some of which have been posted.";
                            return false;
                        }
                    }
                    else
                    {
                        msg = "";
                        return true;
                    }
                }
                else
                {
                    // Reached when the check is an auto trust check but not a multi-matter one, so
                    // a single matter's client payment goes with the void; the caller still gets
                    // true and a confirmation question.
                    msg = "Voiding this Trust Check will remove the client payment for the matter too. Do you want to continue?";
                    return true;
                }
            }
	        catch (Exception e)
	        {
	            msg = "Error:" + e.Message;
                return false;
	        }
	    }

	    /// <summary>
	    /// Recognises a check as money applied from trust by its ledger rows: vendor_detail is
	    /// searched first for invoice number TRUST with a fixed description prefix, and only when
	    /// that finds nothing is client_ledgers searched with its own prefix. Returns true as soon
	    /// as either query yields a row, false when both are empty or on any exception, with msg
	    /// holding the last query's message or the error text.
	    /// </summary>
	    public bool IsAutoTrustCheck(int ControlNumber, out string msg)
	    {
	        msg = "Success";
	        try
	        {
                DataAccessLayer dataAccessLayer = new DataAccessLayer(connStr, connSchema);
	            // The length given to LEFT equals the literal's length, 30 characters here and 28
	            // in the second query, and UPPER makes the comparison independent of the stored
	            // description's case; changing a literal needs its length changed with it.
	            string qryStr =
	                $"SELECT * FROM vendor_detail WHERE invoice_number = 'TRUST' AND LEFT(UPPER(description),30) = 'TRUST MONEY APLIED TO INVOICE:' AND control_number = :ControlNumber";
                Dictionary<string, object> parameters = new Dictionary<string, object>();
                // The same dictionary serves the client_ledgers query below, since both queries
                // bind only :ControlNumber.
                parameters.Add("ControlNumber", ControlNumber);
                List<DataAccessLayer.Row> dataRows = dataAccessLayer.GetRecords(qryStr, parameters, out msg);
                if (dataRows.Count == 0)
                {
                    qryStr =
                        $"SELECT * FROM client_ledgers WHERE LEFT(UPPER(description),28) = 'MONIES APPLIED FROM TRUST TO' AND control_number = :ControlNumber";
                    dataRows = dataAccessLayer.GetRecords(qryStr, parameters, out msg);
                    if (dataRows.Count == 0) return false;
                }
	            return true;
	        }
	        catch (Exception e)
	        {
	            msg = "Error:" + e.Message;
	            return false;
	        }
	    }

	    /// <summary>
	    /// Reports whether the control number's trust money went to more than one record. It first
	    /// counts post_client_payments rows tied to the trust control number and sums their eight
	    /// paid columns into TotalPaidAmt; when that query returns rows, the answer is true only
	    /// for more than one payment row. When it returns no rows, distinct matter numbers in
	    /// trust_ledgers are counted instead and TotalPaidAmt stays zero. Exceptions give false
	    /// with the error in msg.
	    /// </summary>
	    public bool IsMultiMattersTrustCheck(int ControlNumber, out decimal TotalPaidAmt, out string msg)
	    {
	        msg = "Success";
	        TotalPaidAmt = 0;
	        int RecCount = 0;
	        try
	        {
                DataAccessLayer dataAccessLayer = new DataAccessLayer(connStr, connSchema);
                // COALESCE turns the SUM over no matching rows, which SQL returns as null, into 0
                // so Convert.ToDecimal always gets a number. COUNT(*) without GROUP BY yields one
                // row even when nothing matches, so that row carries Recs 0 and TotalAmt 0 and the
                // method returns false.
                string qryStr = $"SELECT COUNT(*) AS Recs, COALESCE(SUM(fees_paid + hard_costs_paid + soft_costs_paid + taxes_paid + late_charges_paid + retainer_paid + scheduled_flat_fee_paid + prior_balance_paid), 0) AS TotalAmt FROM post_client_payments WHERE trust_control_number = :ControlNumber";
                Dictionary<string, object> parameters = new Dictionary<string, object>();
                parameters.Add("ControlNumber", ControlNumber);
                List<DataAccessLayer.Row> dataRows = dataAccessLayer.GetRecords(qryStr, parameters, out msg);
                if (dataRows.Count > 0)
                {
                    foreach (DataAccessLayer.Row r in dataRows)
                    {
                        // Field keys are read in upper case (RECS, TOTALAMT) although the SQL
                        // aliases are mixed case, so the lookups rely on the row keys coming back
                        // upper-cased.
                        RecCount += Convert.ToInt32(r.fields["RECS"].Val);
                        TotalPaidAmt += Convert.ToDecimal(r.fields["TOTALAMT"].Val);
                    }
                    // More than one payment row counts as multiple matters. For example rows
                    // paying 200 and 300 give RecCount 2, TotalPaidAmt 500 and true; a single row
                    // gives false, though its amount is still returned in TotalPaidAmt.
                    if (RecCount > 1)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    qryStr =
                        $"SELECT COUNT(DISTINCT matter_number ) AS Recs FROM trust_ledgers  WHERE  control_number  = :ControlNumber";
                    dataRows = dataAccessLayer.GetRecords(qryStr, parameters, out msg);
                    if (dataRows.Count > 0)
                    {
                        foreach (DataAccessLayer.Row r in dataRows)
                        {
                            RecCount += Convert.ToInt32(r.fields["RECS"].Val);
                        }
                        if (RecCount > 1)
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }

            }
	        catch (Exception e)
	        {
	            msg = "Error:" + e.Message;
	            return false;
	        }
	    }

	    /// <summary>
	    /// Seeds payment_distribution_order with five default categories when the table is empty
	    /// and does nothing once any row exists. There is no try/catch here, so exceptions from the
	    /// data layer reach the caller; the message from each insert overwrites the previous one in
	    /// msg.
	    /// </summary>
	    public void CheckPymtOrder()
	    {
	        string msg = "Success";
            DataAccessLayer dataAccessLayer = new DataAccessLayer(connStr, connSchema);
            string qryStr = $"SELECT * FROM  payment_distribution_order ";

	        Dictionary<string, object> parameters = new Dictionary<string, object>();
	        List<DataAccessLayer.Row> dataRows = dataAccessLayer.GetRecords(qryStr, parameters, out msg);
	        if (dataRows.Count == 0)
	        {
	            // One dictionary is built with the keys PymtFor and abOrder; each insert below
	            // sets PymtFor.Val and abOrder.Val and then passes the same saveFields to
	            // InsertRecordAsObjects.
	            Dictionary<string, DataAccessLayer.SaveField> saveFields =
	                new Dictionary<string, DataAccessLayer.SaveField>();
	            qryStr =$"INSERT INTO  payment_distribution_order ";
	            DataAccessLayer.SaveField PymtFor = new DataAccessLayer.SaveField();
	            // Type is taken from a sample value, so it is string for PymtFor and int for
	            // abOrder.
	            PymtFor.Type = "Hard Costs".GetType();
	            PymtFor.Val = "Hard Costs";
                saveFields.Add("PymtFor", PymtFor);
                DataAccessLayer.SaveField abOrder = new DataAccessLayer.SaveField();
                abOrder.Type = 1.GetType();
                abOrder.Val = 1;
                saveFields.Add("abOrder", abOrder);

                // The values set before the five calls pair the categories with order numbers 1 to
                // 5: Hard Costs, Soft Costs, Taxes, Fees and Late Charges, the order GetPymtOrder
                // reads back.
                dataAccessLayer.InsertRecordAsObjects(qryStr, saveFields, out msg);

                PymtFor.Val = "Soft Costs";
                abOrder.Val = 2;
                dataAccessLayer.InsertRecordAsObjects(qryStr, saveFields, out msg);

                PymtFor.Val = "Taxes";
                abOrder.Val = 3;
                dataAccessLayer.InsertRecordAsObjects(qryStr, saveFields, out msg);

                PymtFor.Val = "Fees";
                abOrder.Val = 4;
                dataAccessLayer.InsertRecordAsObjects(qryStr, saveFields, out msg);

                PymtFor.Val = "Late Charges";
                abOrder.Val = 5;
                dataAccessLayer.InsertRecordAsObjects(qryStr, saveFields, out msg);
            }
	    }

	    /// <summary>
	    /// Returns the stored categories keyed 1, 2, 3 and so on in aborder sequence, renumbering
	    /// from 1 so the stored order values themselves are not kept. For example stored orders 1,
	    /// 3 and 7 become keys 1, 2 and 3. An empty table gives an empty dictionary; on error msg
	    /// is set and the exception rethrown, so callers see the exception rather than the message.
	    /// </summary>
	    public Dictionary<int, string> GetPymtOrder(out string msg)
	    {
	        msg = "Success";
            DataAccessLayer dataAccessLayer = new DataAccessLayer(connStr, connSchema);
            int seq = 1;
            Dictionary<int, string> pymtOrder = new Dictionary<int, string>();
            try
            {
                string qryStr = $"SELECT * FROM  payment_distribution_order  ORDER BY  aborder ";
                Dictionary<string, object> parameters = new Dictionary<string, object>();
                List<DataAccessLayer.Row> dataRows = dataAccessLayer.GetRecords(qryStr, parameters, out msg);
                if (dataRows.Count > 0)
                {
                    foreach (DataAccessLayer.Row dr in dataRows)
                    {

                        pymtOrder.Add(seq, dr.fields["PYMTFOR"].Val);

                        seq++;
                    }
                }

                // Clearing the row list after the loop leaves the returned dictionary intact,
                // since its entries were copied out already.
                dataRows.Clear();
            }
            catch (Exception e)
            {
                msg = "Error:" + e.Message;
                throw e;
            }

            return pymtOrder;
        }

	    /// <summary>
	    /// Returns the last client payment control number stored in financial_control_file plus
	    /// one, e.g. 1041 stored gives 1042; the incremented value is only returned, not written
	    /// back. Only TranType CP, matched after trimming and upper-casing, selects a column; for
	    /// any other value the SELECT has no column and the method ends in its catch, returning 0
	    /// with the error in msg.
	    /// </summary>
	    public int GetNextControlNumber(string TranType, out string msg)
	    {
            string tranTypeFldName = "";
            DataAccessLayer dataAccessLayer = new DataAccessLayer(connStr, connSchema);
            int ControlNumber = 0;
            msg = "Success";

            try
            {
                switch (TranType.Trim().ToUpper())
                {
                    case "CP":
                        // The column name carries its own leading space because the format string
                        // below joins it directly after SELECT.
                        tranTypeFldName = " last_client_payment_control_number_used";
                        break;
                }

                string qryStr = $"SELECT{tranTypeFldName} AS ControlNumber FROM  financial_control_file ";

                Dictionary<string, object> parameters = new Dictionary<string, object>();
                List<DataAccessLayer.Row> dataRows = dataAccessLayer.GetRecords(qryStr, parameters, out msg);
                if (dataRows.Count > 0)
                {
                    foreach (DataAccessLayer.Row dr in dataRows)
                    {
                        // With several rows in the table the last row read sets ControlNumber; the
                        // value is parsed from its string form.
                        ControlNumber = int.Parse(dr.fields["CONTROLNUMBER"].Val.ToString());
                    }

                    // Incremented only when a row came back, so an empty table yields 0 rather
                    // than 1.
                    ControlNumber++;
                }
            }
            catch (Exception e)
            {
                msg = "Error:" + e.Message;
            }

            return ControlNumber;
        }

	    /// <summary>
	    /// Reads default_operating from automatic_account_setup; with several rows the last one
	    /// read wins, with none the result is an empty string. Errors set msg and are rethrown.
	    /// </summary>
	    public string GetDefaultOperatingAccount(out string msg)
	    {
            DataAccessLayer dataAccessLayer = new DataAccessLayer(connStr, connSchema);
            string DefOperAcctNum = "";
            msg = "Success";

	        try
	        {
	            string qryStr = $"SELECT  default_operating  FROM  automatic_account_setup ";
	            Dictionary<string, object> parameters = new Dictionary<string, object>();
                List<DataAccessLayer.Row> dataRows = dataAccessLayer.GetRecords(qryStr, parameters, out msg);
	            if (dataRows.Count > 0)
	            {
	                foreach (DataAccessLayer.Row dr in dataRows)
	                {
	                    DefOperAcctNum = dr.fields["DEFAULT_OPERATING"].Val;
	                }
	            }
	        }
	        catch (Exception e)
	        {
	            msg = "Error:" + e.Message;
                throw e;
	        }
            return DefOperAcctNum;
        }

	    /// <summary>
	    /// Looks up the attorney for the matter in law3 by caseNum and trims it; an unknown matter
	    /// gives an empty string, and errors set msg and are rethrown.
	    /// </summary>
	    public string GetResponsibleAttorney(string MatterNumber, out string msg)
	    {
            DataAccessLayer dataAccessLayer = new DataAccessLayer(connStr, connSchema);
	        string ResponsibleAttorney = "";
            msg = "Success";

            try
            {
                string qryStr = $"SELECT  attorney  FROM  law3  WHERE  caseNum  = :MatterNumber";
                Dictionary<string, object> parameters = new Dictionary<string, object>();
                parameters.Add("MatterNumber", MatterNumber);
                List<DataAccessLayer.Row> dataRows = dataAccessLayer.GetRecords(qryStr, parameters, out msg);
                if (dataRows.Count > 0)
                {
                    foreach (DataAccessLayer.Row dr in dataRows)
                    {
                        ResponsibleAttorney = dr.fields["ATTORNEY"].Val.Trim();
                    }
                }
            }
            catch (Exception e)
            {
                msg = "Error:" + e.Message;
                throw e;
            }

            return ResponsibleAttorney;
        }

	    /// <summary>
	    /// Sums the matter's client_ledgers amounts per type_of_code of the joined disbursement
	    /// code, adding D entries and subtracting all others. Only billed entries, codes ending in
	    /// PD and the five codes in the IN list are counted. For example a D entry of 100 and a C
	    /// entry of 30 under one type give 70. Errors set msg and are rethrown.
	    /// </summary>
	    public Dictionary<string, decimal> GetMatterBalanceDue(string MatterNumber, out string msg)
	    {
            string FeeCode = "";
            decimal FeeAmt = 0;
            DataAccessLayer dataAccessLayer = new DataAccessLayer(connStr, connSchema);
            Dictionary<string, decimal> TypeOfCode = new Dictionary<string, decimal>();
            msg = "Success";

	        string qryStr =
	            $"SELECT dc.type_of_code, SUM(CASE WHEN  debit_credit ='D' THEN amount ELSE -amount END) amount " +
	            $"FROM  client_ledgers  cl LEFT JOIN  disbursement_codes  dc ON cl.disbursement_code  = dc.disbursement_code  " +
	            $"WHERE  matter_number  = :MatterNumber " +
                $" AND ( billing_status  = 'B' OR cl.disbursement_code  LIKE '%PD' OR cl.disbursement_code IN ('WOF','WHC','WSC','WOT','WOL')) GROUP BY dc.type_of_code";

	        Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("MatterNumber", MatterNumber);

	        try
	        {
	            List<DataAccessLayer.Row> dataRows = dataAccessLayer.GetRecords(qryStr, parameters, out msg);
	            if (dataRows.Count > 0)
	            {
	                foreach (DataAccessLayer.Row r in dataRows)
	                {
	                    FeeCode = r.fields["TYPE_OF_CODE"].Val;
	                    FeeAmt = decimal.Parse(r.fields["AMOUNT"].Val.ToString());
	                    // Dictionary.Add throws on a repeated key, which this query cannot produce
	                    // because GROUP BY returns each type_of_code once.
	                    TypeOfCode.Add(FeeCode, FeeAmt);
	                }
	            }
	        }
	        catch (Exception e)
	        {
	            msg = "Error:" + e.Message;
	            throw e;
	        }
            return TypeOfCode;

        }

	    /// <summary>
	    /// Builds one MatterWithBalance for each matter billed to the client whose BILLTO link in
	    /// law9 has cpshare set, with an AR balance and an in-sync flag computed by two database
	    /// functions as of today. Unpaid invoices are loaded only for matters the database reports
	    /// as in sync; the others carry an empty list. Errors set msg and are rethrown with their
	    /// original stack.
	    /// </summary>
	    public List<MatterWithBalance> GetMattersWithBalance(string ClientNumber, out string msg)
	    {
            msg = "Success";

            List<MatterWithBalance> mattersWithBalance = new List<MatterWithBalance>();
	        try
	        {
                DataAccessLayer dataAccessLayer = new DataAccessLayer(connStr, connSchema);
                // Today's date is formatted as yyyy-MM-dd and written into the SQL text, so both
                // database functions receive the same date literal.
                string billDate = DateTime.Today.ToString("yyyy-MM-dd");
                string qryStr =
                    $"SELECT m.matter_number, m.transfer_cc_surcharge, l3.matter,l3.opened, MatterARBalanceForCP(m.matter_number, " +
                    $"'{billDate}') AS MatterARBalance,ARinSyncWithUnpaidInv(m.matter_number,'{billDate}') AS ARinSync " +
                    "FROM matters m INNER JOIN law3 l3 ON m.abacusid = l3.u_id " +
                    "INNER JOIN law9 l9 ON l3.u_id = l9.u_id3 and m.client_number = l9.id " +
                    "AND l9.type = 'BILLTO'  WHERE l9.cpshare = True AND client_number = :ClientNumber";
                Dictionary<string, object> parameters = new Dictionary<string, object>();
	            string MatterNumber = "";
                string MatterDesc = "";
                DateTime OpenDate = DateTime.MinValue;
                double ARBal = 0;
                bool ARInSync = false;
                bool TransferCCSurcharge = false;
                parameters.Add("ClientNumber", ClientNumber);

                List<DataAccessLayer.Row> dataRows = dataAccessLayer.GetRecords(qryStr, parameters, out msg);
                if (dataRows.Count > 0)
                {
                    foreach (DataAccessLayer.Row r in dataRows)
                    {
                        // A new list for each matter, so a matter that is not in sync gets an
                        // empty list rather than the invoices loaded for the matter before it.
                        List<Invoice> unpaidInvoices = new List<Invoice>();
                        MatterNumber = r.fields["MATTER_NUMBER"].Val;
                        TransferCCSurcharge = Convert.ToBoolean(r.fields["TRANSFER_CC_SURCHARGE"].Val);
                        MatterDesc = r.fields["MATTER"].Val;
                        OpenDate = Convert.ToDateTime(r.fields["OPENED"].Val);
                        ARBal = double.Parse(r.fields["MATTERARBALANCE"].Val.ToString());
                        // The flag is compared as upper-cased text, so a boolean rendered as True
                        // or true both match.
                        if (r.fields["ARINSYNC"].Val.ToString().ToUpper() == "TRUE")
                        {
                            ARInSync = true;
                            unpaidInvoices = GetUnpaidInvoices(MatterNumber);
                        }
                        MatterWithBalance matter = new MatterWithBalance(MatterNumber, TransferCCSurcharge ,MatterDesc, OpenDate, ARBal, ARInSync, unpaidInvoices);
                        mattersWithBalance.Add(matter);
                    }
                }

                dataRows.Clear();
            }
            catch (Exception e)
            {
                msg = "Error:" + e.Message;
                throw;
            }

            return mattersWithBalance;
        }

	    /// <summary>
	    /// For each billing_detail invoice of the matter, computes the billed amount, cash receipts
	    /// and remaining balance from unpaid_invoice, keeping invoices billed within the last
	    /// twelve calendar months or not fully receipted. Amounts already paid through the portal,
	    /// recorded in post_client_payments with a fixed description, are then added to receipts
	    /// and subtracted from the balance. Results come ordered by invoice number; errors are
	    /// rethrown.
	    /// </summary>
	    public List<Invoice> GetUnpaidInvoices(string MatterNumber)
	    {
	        string msg = "Success";
            List<Invoice> invoices = new List<Invoice>();
            try
            {
                int invoiceNumber = 0;
                DateTime billDate = DateTime.MinValue;
                decimal InvoiceAmount = 0;
                decimal Receipts = 0;
                decimal invoiceBalance = 0;
                DataAccessLayer dataAccessLayer = new DataAccessLayer(connStr, connSchema);

	            // The month difference is the years apart times 12 minus the bill month plus the
	            // current month, ignoring days. For example a bill from March of last year seen in
	            // February gives 12 - 3 + 2 = 11 and passes; January of last year gives 13 and
	            // passes only when receipts are missing or smaller than the invoice amount.
	            // COALESCE gives 0 receipts and 0 balance when the joined rows are absent.
	            string qryStr =
	                "SELECT bd.invoice_number, bd.date_of_bill, bd.invoiceamount,COALESCE(cr.receipts, 0) Receipts, COALESCE(u.invoicebalance,0) InvoiceBalance "+
	                   "FROM (SELECT matter_number, invoice_number, date_of_bill, (fees_billed + misc_debits_billed - misc_credits_billed + hard_costs_billed + soft_costs_billed  +  taxes_billed + late_charges_billed + retainer_billed  ) AS InvoiceAmount FROM  billing_detail ) bd "+
	                   "LEFT JOIN  (SELECT  matter_number ,  invoice_number , SUM(amount) Receipts FROM  cash_receipts  GROUP BY  matter_number ,  invoice_number ) cr "+
	                      "ON bd.matter_number = cr.matter_number AND bd.invoice_number = cr.invoice_number "+
	                   "LEFT JOIN  (SELECT  matter_number ,  invoice_number ,"+
	                                    "( fees_unpaid  +  hard_costs_unpaid  +  soft_costs_unpaid  +  taxes_unpaid + late_charges_unpaid + retainer_unpaid  +  scheduled_flat_fee_unpaid::numeric ) AS InvoiceBalance "+
	                               "FROM  unpaid_invoice "+
	                             ") u ON bd.matter_number = u.matter_number  AND bd.invoice_number = u.invoice_number "+
	                  "WHERE ( ((extract('years' from CURRENT_DATE::timestamp)::int -extract('years' from date_of_bill::timestamp)::int) *12)  - extract('month' from date_of_bill::timestamp)::int + extract('month' from CURRENT_DATE::timestamp)::int <= 12  "+
                        "OR cr.receipts IS NULL OR bd.invoiceamount - cr.receipts > 0 ) "+
	                  "AND bd.matter_number = :MatterNumber "+
	                  "ORDER BY bd.invoice_number";
                Dictionary<string, object> paramaters = new Dictionary<string, object>();
                paramaters.Add("MatterNumber", MatterNumber);
                List<DataAccessLayer.Row> dataRows = dataAccessLayer.GetRecords(qryStr, paramaters, out msg);
                if (dataRows.Count > 0)
                {
                    foreach (DataAccessLayer.Row r in dataRows)
                    {
                        invoiceNumber = int.Parse(r.fields["INVOICE_NUMBER"].Val.ToString());
                        billDate = System.Convert.ToDateTime(r.fields["DATE_OF_BILL"].Val);
                        InvoiceAmount = decimal.Parse(r.fields["INVOICEAMOUNT"].Val.ToString());
                        Receipts = decimal.Parse(r.fields["RECEIPTS"].Val.ToString());
                        invoiceBalance = decimal.Parse(r.fields["INVOICEBALANCE"].Val.ToString());
                        // A second query runs for every invoice; reusing qryStr does not disturb
                        // the loop because dataRows already holds the outer results. The aggregate
                        // with COALESCE returns one row even when nothing matches, giving a
                        // payment amount of 0 rounded to two places.
                        qryStr = $"SELECT ROUND(COALESCE(SUM( fees_paid  +  hard_costs_paid  +  soft_costs_paid  +  taxes_paid  +  late_charges_paid  +  retainer_paid )::numeric,0),2) PymtAmt FROM  post_client_payments  WHERE  description  = 'Pymt via Client Portal' AND  matter_number  = :MatterNumber AND  invoice_number  = :InvoiceNum";
                        Dictionary<string, object> paramaters2 = new Dictionary<string, object>();
                        paramaters2.Add("MatterNumber", MatterNumber);
                        paramaters2.Add("InvoiceNum", invoiceNumber);
                        DataAccessLayer.Row r2 = dataAccessLayer.GetRecords(qryStr, paramaters2, out msg).FirstOrDefault();
                        if (r2 != null)
                        {
                            // Portal payments move money from balance to receipts. For example
                            // receipts 400 and balance 600 with 100 paid through the portal become
                            // receipts 500 and balance 500.
                            Receipts = Receipts + decimal.Parse(r2.fields["PYMTAMT"].Val.ToString().Trim());
                            invoiceBalance = invoiceBalance - decimal.Parse(r2.fields["PYMTAMT"].Val.ToString().Trim());
                        }
                        Invoice invoice = new Invoice(invoiceNumber, billDate, InvoiceAmount, Receipts, invoiceBalance, 0);
                        invoices.Add(invoice);
                    }
                }

                dataRows.Clear();
            }
            catch (Exception e)
	        {
	            msg = "Error:" + e.Message;
	            throw;
	        }

	        return invoices;
	    }

	    /// <summary>
	    /// Derives the bolink.ini path from the folder of the database named after "Data Source="
	    /// in connStr, appending \Accounting\bolink.ini to that folder. The key is found in an
	    /// upper-cased copy, so its case in the connection string does not matter. Returns null
	    /// with a message when the key is absent; other errors set msg and are rethrown.
	    /// </summary>
	    public string GetBOLinkFile(out string msg)
	    {
	        int start = 0;
	        int end = 0;
	        msg = "Success";
            string boLinkFileName = "";

	        try
	        {
	            start = connStr.ToUpper().IndexOf("DATA SOURCE=");
	            if (start < 0)
	            {
	                msg = "Could not find the path of the Abacus database.";
	                return null;
	            }

	            // 12 is the length of "DATA SOURCE=", so start moves to the first character of the
	            // path.
	            start += 12;

	            end = connStr.LastIndexOf('\\');
	            // Substring takes a length here. The length is the index of the last backslash
	            // minus the start of the path, wherever "Data Source=" stands in the string. For
	            // example, "Data Source=C:\db\x.fdb" has its last backslash at index 17, giving a
	            // length of 5 and the folder "C:\db".
	            end -= start;

	            boLinkFileName = connStr.Substring(start, end) + "\\Accounting\\bolink.ini";
	        }
	        catch (Exception e)
	        {
	            msg = "Error:" + e.Message;
	            throw e;
	        }

	        return boLinkFileName;
	    }

	    /// <summary>
	    /// First checks through information_schema that system_setup exists in connSchema and
	    /// returns null with "No Accounting setup." when it does not. Otherwise reads the first
	    /// system_setup row into an AbacusClient: CCPROVIDER 5 maps to APX, 6 to APXN, and either
	    /// marks the client as set up for APX; for APXN the merchant id comes from APXN_MERCHANT_ID
	    /// instead of APX_MERCHANT_ID. Errors are rethrown as a new Exception holding only the
	    /// message.
	    /// </summary>
	    public AbacusClient GetAbacusClientInfo(out string msg)
	    {
	        msg = "Success";
            DataAccessLayer dataAccessLayer = new DataAccessLayer(connStr, connSchema);
            string CompanyId = "";
	        string FirmName = "";
	        string MachineId = "";
	        string Addr1 = "";
	        string Addr2 = "";
	        string City = "";
	        string State = "";
	        string Zip = "";
	        string Phone = "";
	        string LizOpsApplicationId = "";
	        bool Exists = false;
	        string BillingEmailAddress = "";
	        bool TransferCCSurchargeFlag = false;
            bool IsSetupForAPX = false;
            string testStr = "";
            string ccprovider = "UNKNOWN";
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            AbacusClient client = null;

            try
	        {
	            //Check if system_setup exists
	            testStr = "SELECT EXISTS (\r\n                               SELECT FROM information_schema.tables \r\n                               WHERE  table_schema = :connSchema\r\n                               AND    table_name   = 'system_setup'\r\n                               ) AS RESULT";
	            parameters.Add("connSchema", connSchema);
                DataAccessLayer.Row r = dataAccessLayer.GetRecords(testStr, parameters, out msg).FirstOrDefault();
	            if (r != null)
	            {
	                // The EXISTS result is compared as the text "True", so the check depends on
	                // the data layer rendering booleans in that form.
	                Exists = r.fields["RESULT"].Val == "True";
	            }

	            if (!Exists)
	            {
	                msg = "No Accounting setup.";
	                return null;
	            }

	            string qryStr = $"SELECT * FROM  system_setup";
                // The parameters dictionary still holds connSchema from the existence check; this
                // query has no placeholder for it.
                DataAccessLayer.Row r2 = dataAccessLayer.GetRecords(qryStr, parameters, out msg).FirstOrDefault();
	            if (r2 != null)
	            {
	                // For example CCPROVIDER 6 gives IsSetupForAPX true and provider APXN, 5 gives
	                // true and APX, and 3 gives false and UNKNOWN.
	                IsSetupForAPX = (Convert.ToInt16(r2.fields["CCPROVIDER"].Val) != 5 && Convert.ToInt16(r2.fields["CCPROVIDER"].Val) != 6) ? false : true;
	                ccprovider = Convert.ToInt16(r2.fields["CCPROVIDER"].Val) == 5 ? "APX" : Convert.ToInt16(r2.fields["CCPROVIDER"].Val) == 6 ? "APXN" :"UNKNOWN";
	                CompanyId = r2.fields["CPID1"].Val.ToString().Trim();
	                FirmName = r2.fields["COMPANY_NAME"].Val.ToString().Trim();
                    MachineId = r2.fields["CPID2"].Val.ToString().Trim();
                    LizOpsApplicationId = r2.fields["APX_MERCHANT_ID"].Val.ToString().Trim();
	                Addr1 = r2.fields["ADDRESS_1"].Val.ToString().Trim();
	                Addr2 = r2.fields["ADDRESS_2"].Val.ToString().Trim();
	                City = r2.fields["CITY"].Val.ToString().Trim();
	                State = r2.fields["STATE"].Val.ToString().Trim();
	                Zip = r2.fields["ZIP"].Val.ToString().Trim();
	                Phone = r2.fields["PHONE_NUMBER"].Val.ToString().Trim();
	                BillingEmailAddress = r2.fields["BILLING_EMAIL_ADDRESS"].Val.ToString().Trim();
	                TransferCCSurchargeFlag = Convert.ToBoolean(r2.fields["TRANSFER_CC_SURCHARGE"].Val.ToString());
	                if(ccprovider == "APXN") LizOpsApplicationId = r2.fields["APXN_MERCHANT_ID"].Val.ToString().Trim();
	            }
	        }
	        catch (Exception e)
	        {
	            msg = "Error:" + e.Message;
                throw new Exception(e.Message);
	        }

	        // When system_setup exists but has no rows, the client is still built, with empty
	        // strings, false flags and provider UNKNOWN.
	        client = new AbacusClient(CompanyId, FirmName, MachineId, Exists, IsSetupForAPX, LizOpsApplicationId,
	            TransferCCSurchargeFlag);
	        client.Addr1 = Addr1;
	        client.Addr2 = Addr2;
	        client.City = City;
	        client.State = State;
	        client.Zip = Zip;
	        client.Phone = Phone;
	        client.BillingEmailAddress = BillingEmailAddress;
	        client.APXProvider = ccprovider;
	        return client;
	    }

	    /// <summary>
	    /// Reads the APX settings from the first system_setup row: status, URL with a fixed
	    /// fallback when blank, region, token and its date, merchant id, the decrypted application
	    /// secret and the operating account number. With no row the result holds zeros and empty
	    /// strings with country USA. Errors set msg and are rethrown.
	    /// </summary>
	    public APXInfo GetAPXInfo(out string msg)
	    {
	        msg = "Success";
	        int APX_STATUS = 0;
	        int OperatingAccNum = 0;
	        string pString = "";
	        string APXURL = "";
	        string apxToken = "";
            string APXApplicationId = "";
	        DateTime lastAPXTokenDate = DateTime.MinValue;
            DataAccessLayer dataAccessLayer = new DataAccessLayer(connStr, connSchema);
            Dictionary<string, object> parameters = new Dictionary<string, object>();
	        string qryStr = "";
            APXInfo apxInfo = null;

            CountryCode regionCode = CountryCode.USA; //default

            try
	        {
	            qryStr = $"SELECT * FROM  system_setup ";
                DataAccessLayer.Row r = dataAccessLayer.GetRecords(qryStr, parameters, out msg).FirstOrDefault(); ;
                if (r != null)
	            {
	                APX_STATUS = Convert.ToInt32(r.fields["APX_STATUS"].Val);
	                if (r.fields["APXURL"].Val.ToString().Trim().Length > 0)
	                {
	                    APXURL = r.fields["APXURL"].Val.ToString().Trim();
	                }
	                else
	                {
	                    APXURL = "https://gateway.example";
	                }

	                // Region is parsed as an integer and cast to CountryCode; a blank or
	                // non-numeric region keeps USA.
	                if (r.fields["REGION"].Val.Trim().Length > 0)
	                {
	                    int rc = 0;
	                    if (int.TryParse(r.fields["REGION"].Val.Trim(), out rc))
	                    {
	                        // The cast accepts any integer; when the number is not a defined
	                        // CountryCode member, Enum.GetName at the end returns null for
	                        // countryCode.
	                        regionCode = (CountryCode) rc;
	                    }
	                    else
	                    {
	                        regionCode = CountryCode.USA; //default
	                    }
	                }
	                else
	                {
	                    regionCode = CountryCode.USA; //default
	                }
	                ;

	                // A failed TryParse leaves lastAPXTokenDate at DateTime.MinValue, which makes
	                // the 30-day check in RefreshAPXToken treat the token as stale.
	                DateTime.TryParse(r.fields["LASTAPXTOKENCPDATE"].Val.ToString(), out lastAPXTokenDate);
	                apxToken = r.fields["APX_TOKEN_CP"].Val.ToString().Trim();
	                APXApplicationId = r.fields["APX_MERCHANT_ID"].Val.ToString().Trim();
                    // APX_APPLICATION_ID is stored encrypted; when not blank it is decrypted with
                    // the salt01 setting and passed to APXInfo after the token date.
                    pString = r.fields["APX_APPLICATION_ID"].Val.ToString().Trim();
                    if (!string.IsNullOrWhiteSpace(pString))
                    {
                        string appKey2 = store.GetSetting("salt01");
                        pString = CryptAES.Decrypt(pString, appKey2);
                    }
                    OperatingAccNum = Convert.ToInt32(r.fields["APX_OPERATING_ACCOUNT_NUMBER"].Val);
                }
	        }
	        catch (Exception e)
	        {
	            msg = "Error:" + e.Message;
	            throw;
	        }

            apxInfo = new APXInfo(APX_STATUS, APXApplicationId, APXURL, apxToken, lastAPXTokenDate, pString, OperatingAccNum);
	        apxInfo.countryCode = Enum.GetName(typeof(CountryCode), regionCode);
	        return apxInfo;
	    }

	    /// <summary>
	    /// Requests a new token from the APXN Authentication class using the merchant id held in
	    /// APXApplicationId, and saves it to system_setup only when GetToken reports success. The
	    /// token is returned through the ref argument, so the empty string comes back when GetToken
	    /// leaves it unset.
	    /// </summary>
	    private string CreateAPXNToken(AbacusClient AbClient, string APXURL, APXInfo aPXInfo)
	    {
	        string RenewedToken = "";
	        string Msg = "";
            Authentication apxnCP = new Authentication();
            try
	        {
                if (apxnCP.GetToken(APXURL, aPXInfo.APXApplicationId, ref RenewedToken))
                {
                    UpdateTokenInSystem(RenewedToken, out Msg);
                }
            }
	        catch (Exception e)
	        {
	            throw e;
	        }
	        return RenewedToken;
	    }

	    /// <summary>
	    /// Reads transfer_cc_surcharge for one matter; an unknown matter gives false, and errors
	    /// are rethrown.
	    /// </summary>
	    public bool GetTransferSurchargeForMatter(string matterNumber)
	    {
	        bool result = false;

	        DataAccessLayer dataAccessLayer = new DataAccessLayer(connStr, connSchema);
	        string msg = "";
            Dictionary<string, object> parameters = new Dictionary<string, object>();
	        

	        try
	        {
	            string qryStr = $"SELECT transfer_cc_surcharge FROM matters WHERE matter_number = :matter_number";
	            parameters.Add("matter_number", matterNumber);
	            DataAccessLayer.Row r = dataAccessLayer.GetRecords(qryStr, parameters, out msg).FirstOrDefault();
	            if (r != null)
	            {
                    result = Convert.ToBoolean(r.fields["TRANSFER_CC_SURCHARGE"].Val);
	            }
            }
	        catch (Exception e)
	        {
	            msg = "Error:" + e.Message;
	            throw;
	        }

	        return result;
	    }

	    /// <summary>
	    /// Builds the APXN counterpart of GetAPXInfo from the same system_setup row, taking status,
	    /// URL and merchant id from the APXN columns. The URL is decrypted like the secret and
	    /// falls back to a fixed test address when blank. The token, its date, region and secret
	    /// are read exactly as in GetAPXInfo.
	    /// </summary>
	    public APXInfo GetAPXNInfo(out string msg)
	    {
	        msg = "Success";
	        int APX_STATUS = 0;
	        string APXURL = "";
	        string apxToken = "";
	        string APXApplicationId = "";
	        string apxMerchantSecret = "";
	        DateTime lastAPXTokenDate = DateTime.MinValue;
	        DataAccessLayer dataAccessLayer = new DataAccessLayer(connStr, connSchema);
	        Dictionary<string, object> parameters = new Dictionary<string, object>();
	        string qryStr = "";
	        APXInfo apxInfo = null;

	        CountryCode regionCode = CountryCode.USA; //default

	        try
	        {
	            qryStr = $"SELECT * FROM system_setup";
	            DataAccessLayer.Row r = dataAccessLayer.GetRecords(qryStr, parameters, out msg).FirstOrDefault(); ;
	            if (r != null)
	            {
	                APX_STATUS = Convert.ToInt32(r.fields["APXN_STATUS"].Val);
	                if (r.fields["APXNURL"].Val.ToString().Trim().Length > 0)
	                {
	                    // APXNURL is stored encrypted and is decrypted with the same salt01 key as
	                    // the secret below.
	                    APXURL = r.fields["APXNURL"].Val.ToString().Trim();
                        if (!string.IsNullOrWhiteSpace(APXURL))
                        {
                            string appKey2 = store.GetSetting("salt01");
                            APXURL = CryptAES.Decrypt(APXURL, appKey2);
                        }
                    }
	                else
	                {
	                    APXURL = "https://gateway-test.example";
	                }

	                if (r.fields["REGION"].Val.Trim().Length > 0)
	                {
	                    int rc = 0;
	                    if (int.TryParse(r.fields["REGION"].Val.Trim(), out rc))
	                    {
	                        regionCode = (CountryCode) rc;
	                    }
	                    else
	                    {
	                        regionCode = CountryCode.USA; //default
	                    }
	                }
	                else
	                {
	                    regionCode = CountryCode.USA; //default
	                }
	                ;

	                DateTime.TryParse(r.fields["LASTAPXTOKENCPDATE"].Val.ToString(), out lastAPXTokenDate);
	                apxToken = r.fields["APX_TOKEN_CP"].Val.ToString().Trim();
	                APXApplicationId = r.fields["APXN_MERCHANT_ID"].Val.ToString().Trim();
                    apxMerchantSecret = r.fields["APX_APPLICATION_ID"].Val.ToString().Trim();
                    if (!string.IsNullOrWhiteSpace(apxMerchantSecret))
	                {
	                    string appKey2 = store.GetSetting("salt01");
	                    apxMerchantSecret = CryptAES.Decrypt(apxMerchantSecret, appKey2);
	                }
                }
	        }
	        catch (Exception e)
	        {
	            msg = "Error:" + e.Message;
	            throw;
	        }

	        // The operating account number is fixed at 0 here, whereas GetAPXInfo reads it from
	        // system_setup.
	        apxInfo = new APXInfo(APX_STATUS, APXApplicationId, APXURL, apxToken, lastAPXTokenDate, apxMerchantSecret, 0);
	        apxInfo.countryCode = Enum.GetName(typeof(CountryCode), regionCode);
	        return apxInfo;
	    }

        /// <summary>
        /// Combines CPID2 from system_setup with the client's name, address lines, city, state,
        /// zip, day phone and email from law1; a missing row leaves the matching fields empty. The
        /// parameters dictionary is empty for the first query and receives ClientNumber only before
        /// the law1 query.
        /// </summary>
        public UserClientInfo GetUserClientInfo(string ClientNumber, out string msg)
	    {
	        msg = "Success";
            DataAccessLayer dataAccessLayer = new DataAccessLayer(connStr, connSchema);
            Dictionary<string, object> parameters = new Dictionary<string, object>();
	        string qryStr = "";
            UserClientInfo UserClientInfo = null;
            string ContactName = "";
	        string Label1 = "";
	        string Label2 = "";
	        string City = "";
	        string State = "";
	        string Zip = "";
	        string Phone = "";
	        string Email = "";
	        string CPID2 = "";

	        try
            {
                qryStr = $"SELECT * FROM  system_setup ";
                DataAccessLayer.Row r = dataAccessLayer.GetRecords(qryStr, parameters, out msg).FirstOrDefault();
	            if (r != null)
	            {
	                CPID2 = r.fields["CPID2"].Val.ToString().Trim();
	            }

                qryStr = $"SELECT first, last, label1, label2, city, state, zip, dayphone, Email FROM law1 WHERE  id  = :ClientNumber";
	            parameters.Add("ClientNumber", ClientNumber);
                DataAccessLayer.Row r2 = dataAccessLayer.GetRecords(qryStr, parameters, out msg).FirstOrDefault(); ;
                if (r2 != null)
	            {
	                // First and last names are trimmed and joined by one space, so a blank first
	                // name leaves a leading space.
	                ContactName = r2.fields["FIRST"].Val.ToString().Trim() + " " + r2.fields["LAST"].Val.ToString().Trim();
	                Label1 = r2.fields["LABEL1"].Val.ToString().Trim();
	                Label2 = r2.fields["LABEL2"].Val.ToString().Trim();
	                City = r2.fields["CITY"].Val.ToString().Trim();
	                State = r2.fields["STATE"].Val.ToString().Trim();
	                Zip = r2.fields["ZIP"].Val.ToString().Trim();
	                Phone = r2.fields["DAYPHONE"].Val.ToString().Trim();
	                Email = r2.fields["EMAIL"].Val.ToString().Trim();
	            }
	        }
	        catch (Exception e)
	        {
	            msg = "Error:" + msg;
	            throw e;
	        }

	        UserClientInfo = new UserClientInfo(CPID2, ContactName, Label1, Label2, City, State, Zip, Phone, Email);
            return UserClientInfo;
        }

        /// <summary>
        /// Lists the client's stored payment methods for processors 5 and 6, ordered primary first,
        /// secondary second, any other flag last, then by account type and number. Each entry gets
        /// ChargeOrder 1, 2, 3 in that sequence and a display type from its one-letter account
        /// type; an unknown letter gives an empty type. A client with no rows gets an empty list;
        /// errors set msg and are rethrown.
        /// </summary>
        public List<CreditCard> GetCCOnfile(string ClientNumber, out string msg)
	    {
	        msg = "Success";
            DataAccessLayer dataAccessLayer = new DataAccessLayer(connStr, connSchema);
            Dictionary<string, object> parameters = new Dictionary<string, object>();
	        string qryStr = "";
            int CardId = 0;
            string CardType = "";
	        string CardNumber = "";
	        int ChargeOrder = 1;
            List<CreditCard> CCOnFile = new List<CreditCard>();
	        try
            {
                qryStr = $"SELECT * FROM (SELECT  unique_identifier ,  account_type ,  account_number , CASE  primary_or_secondary  " +
	                     $"WHEN 'P' THEN 1 WHEN 'S' THEN 2 ELSE 9 END AS SortOrder FROM  ccinfo  WHERE  (ccprocessor = 5 OR ccprocessor = 6) AND  client_number  = :ClientNumber) AS Temp ORDER BY sortorder,  account_type ,  account_number ";
	            parameters.Add("ClientNumber", ClientNumber);
                List<DataAccessLayer.Row> dataRows = dataAccessLayer.GetRecords(qryStr, parameters, out msg);
	            foreach (DataAccessLayer.Row r in dataRows)
	            {
	                CardId = Convert.ToInt32(r.fields["UNIQUE_IDENTIFIER"].Val);
	                CardNumber = r.fields["ACCOUNT_NUMBER"].Val.Trim();
	                switch (r.fields["ACCOUNT_TYPE"].Val.ToString())
	                {
	                    case "A":
	                        CardType = "Amex";
	                        break;
	                    case "D":
	                        CardType = "Discover";
	                        break;
	                    case "M":
	                        CardType = "Master";
	                        break;
	                    case "V":
	                        CardType = "Visa";
	                        break;
	                    case "C":
	                        CardType = "Checking-ACH";
	                        break;
	                    case "S":
	                        CardType = "Saving-ACH";
	                        break;
	                    default:
	                        CardType = "";
	                        break;
	                }

	                CreditCard cc = new CreditCard(CardId, CardType, CardNumber, ChargeOrder);
	                CCOnFile.Add(cc);
	                ChargeOrder += 1;
	            }
	        }
	        catch (Exception e)
	        {
	            msg = "Error:" + e.Message;
	            throw e;
	        }

	        return CCOnFile;
	    }

        /// <summary>
        /// Assembles client, contact, gateway, matter-balance and card data for one client into an
        /// InvoiceByMatter. Gateway settings come from GetAPXInfo when the provider is APX and from
        /// GetAPXNInfo otherwise, with a blank APXInfo when the client is not set up for either.
        /// msg ends with the message of the last call, GetCCOnfile; errors set msg and are
        /// rethrown.
        /// </summary>
        public InvoiceByMatter GetInvoiceByMatter(string ClientNumber, out string msg)
        {
	        if (Write2Log) log.Log(new LogValue()
	        {
		        message = "Call to AMClass.GetInvoiceByMatter",
		        username = "Test",
		        logLevelOfLogger = LogLevel.DEBUG,
		        logLevelOfMsg = LogLevel.DEBUG
	        });
            msg = "Success";
            InvoiceByMatter invoiceByMatter = null;

	        try
	        {
                if (Write2Log) log.Log(new LogValue()
                {
                    message = "Call to AMClass.GetInvoiceByMatter call to GetAbacusClientInfo",
                    username = "Test",
                    logLevelOfLogger = LogLevel.DEBUG,
                    logLevelOfMsg = LogLevel.DEBUG
                });
                AbacusClient AbClient = GetAbacusClientInfo(out msg);
	            if (Write2Log) log.Log(new LogValue()
	            {
		            message = "Call to AMClass.GetInvoiceByMatter call to GetUserClientInfo",
		            username = "Test",
		            logLevelOfLogger = LogLevel.DEBUG,
		            logLevelOfMsg = LogLevel.DEBUG
	            });
                UserClientInfo UserClientInfo = GetUserClientInfo(ClientNumber, out msg);
                APXInfo APXInfo = null;
                // Requires system_setup to exist: GetAbacusClientInfo returns null otherwise, and
                // reading APXProvider then throws a NullReferenceException that the catch
                // rethrows.
                if (AbClient.APXProvider == "APX")
                {
                    APXInfo = AbClient.IsSetupForAPX ? GetAPXInfo(out msg) : new APXInfo(0, "", "", "", DateTime.MinValue, "", 0);
                }
                else
                {
                    APXInfo = AbClient.IsSetupForAPX ? GetAPXNInfo(out msg) : new APXInfo(0, "", "", "", DateTime.MinValue, "", 0);
                }
	            if (Write2Log) log.Log(new LogValue()
	            {
		            message = "Call to AMClass.GetInvoiceByMatter call to GetMattersWithBalance",
		            username = "Test",
		            logLevelOfLogger = LogLevel.DEBUG,
		            logLevelOfMsg = LogLevel.DEBUG
	            });
                List<MatterWithBalance> MatterWithBalances = GetMattersWithBalance(ClientNumber, out msg);
	            if (Write2Log) log.Log(new LogValue()
	            {
		            message = "Call to AMClass.GetInvoiceByMatter call to GetCCOnfile",
		            username = "Test",
		            logLevelOfLogger = LogLevel.DEBUG,
		            logLevelOfMsg = LogLevel.DEBUG
	            });
                List<CreditCard> CCOnfile = GetCCOnfile(ClientNumber, out msg);
                invoiceByMatter = new InvoiceByMatter(AbClient, UserClientInfo, APXInfo, CCOnfile, MatterWithBalances);
	            if (Write2Log) log.Log(new LogValue()
	            {
		            message = "Call to AMClass.GetInvoiceByMatter InvoiceByMatter Obj created",
		            username = "Test",
		            logLevelOfLogger = LogLevel.DEBUG,
		            logLevelOfMsg = LogLevel.DEBUG
	            });
            }
            catch (Exception e)
            {
                msg = "Error: " + e.Message;
                throw e;
            }

            return invoiceByMatter;
        }

        /// <summary>
        /// Loads one ccinfo row by unique identifier; an unknown id returns a CCInfo holding only
        /// default values, CardId included, since CardId is copied only when a row is found.
        /// </summary>
        public CCInfo GetCCInfo(int CardId)
        {
            DataAccessLayer dataAccessLayer = new DataAccessLayer(connStr, connSchema);
            Dictionary<string, object> parameters = new Dictionary<string, object>();
	        string qryStr = "";
	        string msg = "Success";
            CCInfo ccInfo = new CCInfo();

            try
            {
                qryStr = $"SELECT * FROM  ccinfo  WHERE  unique_identifier  = :UniqueIdentifier";
                parameters.Add("UniqueIdentifier", CardId);
                DataAccessLayer.Row r = dataAccessLayer.GetRecords(qryStr, parameters, out msg).FirstOrDefault();
                if (r != null)
                {
                    ccInfo.CardId = CardId;
                    ccInfo.ClientNumber = r.fields["CLIENT_NUMBER"].Val.ToString().Trim();
                    ccInfo.AccountNumber = r.fields["ACCOUNT_NUMBER"].Val.ToString().Trim();
                    ccInfo.AccountType = r.fields["ACCOUNT_TYPE"].Val.ToString().Trim();
                    ccInfo.CCProcessor = Convert.ToInt32(r.fields["CCPROCESSOR"].Val.ToString());
                    ccInfo.ApxAccountNumber = r.fields["APX_ACCOUNT_NUMBER"].Val.ToString().Trim();
                    ccInfo.ApxPayerId = r.fields["APX_PAYER_ID"].Val.ToString().Trim();
                }
            }
            catch (Exception e)
            {
                msg = "Error: " + e.Message;
                throw e;
            }

            return ccInfo;
        }

        /// <summary>
        /// Returns the stored APX token unchanged when CheckDate is set and the token date lies
        /// within the last 30 days. Otherwise asks the gateway to refresh it and saves the result;
        /// when refreshing fails, a new token is created from the client details. For example a
        /// token dated 29 days ago is kept, one dated 31 days ago is refreshed.
        /// </summary>
        public string RefreshAPXToken(bool CheckDate)
        {
            string msg = "";
            APXInfo aPXInfo = GetAPXInfo(out msg);
            string apxToken = aPXInfo.APXToken;
            LantaDor.Authentication cp = new LantaDor.Authentication();
            string loginVals = String.Empty;
            string result = string.Empty;

            if (aPXInfo.LastAPXTokenDate >= DateTime.Today.AddDays(-30) && CheckDate)
                return apxToken;

            try
            {
                if (cp.RefreshToken(aPXInfo.APXURL, apxToken, ref msg))
                {
                    // On success the refreshed token is taken from msg, before UpdateTokenInSystem
                    // reuses that variable for its own message.
                    apxToken = msg;
                    UpdateTokenInSystem(apxToken, out msg);
                }
                else
                {
                    AbacusClient AbClient = GetAbacusClientInfo(out msg);
                    if (AbClient != null) apxToken = CreateAPXToken(AbClient, aPXInfo.APXURL, aPXInfo);
                }
            }
            catch (Exception e)
            {
                throw e;
            }

            return apxToken;
        }

        /// <summary>
        /// Creates a token from the company id, firm name, machine id and the merchant id held in
        /// APXApplicationId, and saves it only when CreateToken succeeds. The token is returned
        /// through the ref argument, so an empty string comes back when CreateToken leaves it
        /// unset.
        /// </summary>
        public string CreateAPXToken(AbacusClient AbClient, string APXURL, APXInfo aPXInfo)
        {
            string RenewedToken = "";
            string Msg = "";
            LantaDor.Authentication apxnCP = new LantaDor.Authentication();
            try
            {
                if (apxnCP.CreateToken(APXURL, AbClient.CompanyId, AbClient.FirmName, AbClient.MachineId, aPXInfo.APXApplicationId, ref RenewedToken))
                {
                    UpdateTokenInSystem(RenewedToken, out Msg);
                }
            }
            catch (Exception e)
            {
                throw e;
            }

            return RenewedToken;
        }

        /// <summary>
        /// Writes the token to apx_token_cp in system_setup, passes today's date as the
        /// lastapxtokencpdate parameter and an empty where clause. Returns true only when
        /// UpdateRecordAsObject succeeds; otherwise msg gets an "Error. " prefix and false comes
        /// back.
        /// </summary>
        public bool UpdateTokenInSystem(string token, out string msg)
        {
            bool result = false;
            string Today = DateTime.Today.ToShortDateString();
            msg = "Success";
            try
            {
                Dictionary<string, object> parameters = new Dictionary<string, object>();

                string qryStr = $"UPDATE  system_setup ";

                Dictionary<string, DataAccessLayer.SaveField> saveFields =
                    new Dictionary<string, DataAccessLayer.SaveField>();

                DataAccessLayer.SaveField saveFld1 = new DataAccessLayer.SaveField();
                saveFld1.Type = token.GetType();
                saveFld1.Val = token;
                saveFields.Add("apx_token_cp", saveFld1);

                DataAccessLayer.SaveField saveFld2 = new DataAccessLayer.SaveField();
                saveFld2.Type = Today.GetType();
                saveFld2.Val = Today;
                // Parsing the short date string back gives today at midnight under the current
                // culture.
                DateTime dt = DateTime.Parse(Today);
                parameters.Add("lastapxtokencpdate", dt);

                DataAccessLayer dataAccessLayer =
                    new DataAccessLayer(connStr, connSchema);
                if (!dataAccessLayer.UpdateRecordAsObject(qryStr, "", saveFields, parameters, out msg))
                {
                    msg = "Error. " + msg;
                }
                else
                {
                    result = true;
                }
            }
            catch (Exception e)
            {
                throw e;
            }

            return result;
        }

        /// <summary>
        /// Charges a stored card through the APX Payment class. Amount is in cents: the transaction
        /// record stores Amount / 100, e.g. 12550 becomes 125.50. A fresh token is created first,
        /// then ProcessPayment is called at most three times, retrying only while the last error is
        /// an authorization denial or a null-reference message. A returned TransactionId leads to a
        /// CCTransaction insert, and a failed insert emails the billing address. Returns true only
        /// when the response carried a non-blank Transaction.TransactionId.
        /// </summary>
        public bool ProcessCCPayment(string CompanyId, string ClientNumber, string MatterNumber, int CardId, int Amount,	List<Invoice> Invoices, out string AuthCode, out string TransactionId, out string CCErrorMessage)
        {
            // Local switch for this method's DEBUG logging, independent of Write2Log; the catch
            // block logs regardless of it.
            bool writeToLog = false;
            string msg = "";
            AuthCode = "";
            TransactionId = "";
            CCErrorMessage = "Success";
	        bool processedSuccessfully = false;
	        LantaDor.Models.Payment.ProcessPaymentResponse response = null;

            try
            {
                if(writeToLog) log.Log(new LogValue()
	            {
		            message = "Call to AMFunctions.ProcessCCPayment",
		            username = CompanyId,
		            logLevelOfLogger = LogLevel.DEBUG,
		            logLevelOfMsg = LogLevel.DEBUG
	            });
				if (writeToLog) log.Log(new LogValue
				{
					message = "AMFunctions.ProcessCCPayment. ProcessPayment() >> start GetCCInfo(). ",
					username = CompanyId,
					logLevelOfLogger = LogLevel.DEBUG,
					logLevelOfMsg = LogLevel.DEBUG
				});
				CCInfo ccInfo = GetCCInfo(CardId);
				if (writeToLog) log.Log(new LogValue
				{
					message = "AMFunctions.ProcessCCPayment. ProcessPayment() >> start GetAPXInfo(). ",
					username = CompanyId,
					logLevelOfLogger = LogLevel.DEBUG,
					logLevelOfMsg = LogLevel.DEBUG
				});
				// The APX settings are read whatever provider system_setup names; the APXN path is
				// ProcessCCPaymentAPXN.
				APXInfo apxInfo = GetAPXInfo(out msg);

                ApxPayment apxPayment = new ApxPayment();
                apxPayment.Amount = Amount;
                apxPayment.PaymentMethodId = ccInfo.ApxAccountNumber;
                apxPayment.PayerId = ccInfo.ApxPayerId;
                apxPayment.MerchantProfileId = apxInfo.APXMerchantId;
                apxPayment.OperatingAccountNumber = apxInfo.OperatingAccountNumber;
                string APXURL = apxInfo.APXURL;
                string apxToken = apxInfo.APXToken;
                // errMsg starts as the denial text so the loop condition holds on the first pass;
                // success sets it to empty and any other error sets different text, and both end
                // the loop.
                string errMsg = "Authorization has been denied for this request.";
                int retryCnt = 0;
				if (writeToLog) log.Log(new LogValue
				{
					message = "AMFunctions.ProcessCCPayment.  >> start GetAbacusClientInfo(). ",
					username = CompanyId,
					logLevelOfLogger = LogLevel.DEBUG,
					logLevelOfMsg = LogLevel.DEBUG
				});
	            AbacusClient AbClient = GetAbacusClientInfo(out msg);
                apxToken = CreateAPXToken(AbClient, apxInfo.APXURL, apxInfo);
                // For example a denial on the first call gets a refreshed token and a second try;
                // after three denials the loop stops with retryCnt 3 and no TransactionId.
                while (retryCnt < 3 && (errMsg == "Authorization has been denied for this request." || errMsg == "Object reference not set to an instance of an object") )
                {
                    LantaDor.Payment payment = new LantaDor.Payment();
                    string processJson = string.Empty;

					string values = $"{APXURL} | {apxPayment.PayerId} | {apxPayment.PaymentMethodId} | {apxPayment.MerchantProfileId} | {apxPayment.OperatingAccountNumber} | {Amount} | {apxInfo.APXApplicationId}";
					if (writeToLog) log.Log(new LogValue
					{
						message = $"AMFunctions.ProcessCCPayment. values to APX: {values}",
						username = CompanyId,
						logLevelOfLogger = LogLevel.DEBUG,
						logLevelOfMsg = LogLevel.DEBUG
					});
                    if (payment.ProcessPayment(APXURL, apxToken, apxPayment.PayerId, apxPayment.PaymentMethodId, apxPayment.MerchantProfileId, apxPayment.OperatingAccountNumber, Amount, apxInfo.APXApplicationId, ref processJson))
                    {
	                    if (writeToLog) log.Log(new LogValue()
	                    {
		                    message = $"AMFunctions.ProcessCCPayment. ProcessPayment() response: {processJson}",
		                    username = CompanyId,
		                    logLevelOfLogger = LogLevel.DEBUG,
		                    logLevelOfMsg = LogLevel.DEBUG
	                    });
	                    response = JsonConvert.DeserializeObject<LantaDor.Models.Payment.ProcessPaymentResponse>(processJson);
	                    if (writeToLog) log.Log(new LogValue()
	                    {
		                    message = $"AMFunctions.ProcessCCPayment. Response parsed successfully",
		                    username = CompanyId,
		                    logLevelOfLogger = LogLevel.DEBUG,
		                    logLevelOfMsg = LogLevel.DEBUG
	                    });
						// TransactionId comes from TransactionHistoryId while success is judged by
						// Transaction.TransactionId; the ?. operators yield null instead of
						// throwing when Transaction is missing.
						TransactionId = response.Transaction?.TransactionHistoryId.ToString();
	                    if (!string.IsNullOrWhiteSpace(response.Transaction?.TransactionId))
	                    {
		                    processedSuccessfully = true;
		                    CCErrorMessage = "";
		                    errMsg = CCErrorMessage;
	                    }
	                    else
	                    {
		                    // The message starts with a space and so matches neither retry text,
		                    // which ends the loop after a declined charge.
		                    processedSuccessfully = false;
		                    CCErrorMessage = $" Credit card could not be processed. {response?.Result?.ResultMessage}";
		                    errMsg = CCErrorMessage;
						}
                    }
                    else
                    {
	                    if (writeToLog) log.Log(new LogValue()
	                    {
		                    message = $"AMFunctions.ProcessCCPayment. ProcessPayment() Error response: {processJson}",
		                    username = CompanyId,
		                    logLevelOfLogger = LogLevel.DEBUG,
		                    logLevelOfMsg = LogLevel.DEBUG
	                    });
						ErrorResponse errResponse = JsonConvert.DeserializeObject<ErrorResponse>(processJson);
	                    if (writeToLog) log.Log(new LogValue()
	                    {
		                    message = $"AMFunctions.ProcessCCPayment. Error Response parsed successfully",
		                    username = CompanyId,
		                    logLevelOfLogger = LogLevel.DEBUG,
		                    logLevelOfMsg = LogLevel.DEBUG
	                    });
						errMsg = errResponse.Message;
                        // A denial refreshes the token through RefreshAPXToken with the date check
                        // off, so the 30-day shortcut is skipped; a null-reference message creates
                        // a new token instead.
                        if (errResponse.Message == "Authorization has been denied for this request.")
                        {
                            apxToken = RefreshAPXToken(false);
                            apxInfo.APXToken = apxToken;
                        }
                        else if (errResponse.Message == "Object reference not set to an instance of an object")
                        {
                            apxToken = CreateAPXToken(AbClient, apxInfo.APXURL, apxInfo);
                            apxInfo.APXToken = apxToken;
                        }
                        CCErrorMessage = !string.IsNullOrWhiteSpace(errMsg) ? errMsg : response.Transaction.Result.ResultMessage;
                    }

                    retryCnt++;
                }

                if (writeToLog) log.Log(new LogValue()
                {
	                message = $"AMFunctions.ProcessCCPayment. Checking Transaction id {TransactionId}",
	                username = CompanyId,
	                logLevelOfLogger = LogLevel.DEBUG,
	                logLevelOfMsg = LogLevel.DEBUG
                });
                // The transaction is recorded whenever a TransactionId came back, whether or not
                // the charge succeeded; ResponseCode below holds 1 for success and 0 otherwise.
                if (!string.IsNullOrWhiteSpace(TransactionId))
                {
                    string ccInfoStr = JsonConvert.SerializeObject(ccInfo);
                    if (writeToLog) log.Log(new LogValue()
                    {
	                    message = $"AMFunctions.ProcessCCPayment. Creating CCTran.  CCInfo is {ccInfoStr}",
	                    username = CompanyId,
	                    logLevelOfLogger = LogLevel.DEBUG,
	                    logLevelOfMsg = LogLevel.DEBUG
                    });

                    string sendGridInfoStr = JsonConvert.SerializeObject(this.sendGridInfo);
                    if (writeToLog) log.Log(new LogValue()
                    {
	                    message = $"AMFunctions.ProcessCCPayment. Creating CCTran.  SendGridInfo is {sendGridInfoStr}",
	                    username = CompanyId,
	                    logLevelOfLogger = LogLevel.DEBUG,
	                    logLevelOfMsg = LogLevel.DEBUG
                    });
                    if (writeToLog) log.Log(new LogValue()
	                {
		                message = $"AMFunctions.ProcessCCPayment. Creating CCTran {ClientNumber} {MatterNumber} {ccInfo.AccountNumber} {(apxPayment.Amount/100.00)} {Invoices[0].InvoiceNumber}",
		                username = CompanyId,
		                logLevelOfLogger = LogLevel.DEBUG,
		                logLevelOfMsg = LogLevel.DEBUG
	                });
	                CCTransaction ccTransaction = new CCTransaction(this.sendGridInfo);
                    ccTransaction.ClientNumber = ClientNumber;
                    ccTransaction.MatterNumber = MatterNumber;
                    ccTransaction.AccountNumber = ccInfo.AccountNumber;
                    ccTransaction.Date = DateTime.Today;
                    ccTransaction.ChargeAmount = Convert.ToDecimal(apxPayment.Amount) / 100;
                    // InvoiceNumber stays 0 unless exactly one invoice was paid, so payments
                    // spread over several invoices are recorded without an invoice number.
                    ccTransaction.InvoiceNumber = 0;
                    if (Invoices.Count == 1)
                    {
                        ccTransaction.InvoiceNumber = Invoices[0].InvoiceNumber;
                    }

                    if (CCErrorMessage == "")
                    {
                        ccTransaction.ResponseCode = 1;
                    }
                    else
                    {
                        ccTransaction.ResponseCode = 0;
                    }

                    if (response == null)
                    {
                        ccTransaction.ResponseCodeText = CCErrorMessage;
                    }
                    else
                    {
                        string resultJson = JsonConvert.SerializeObject(response.Transaction.Result);
                        if (writeToLog) log.Log(new LogValue()
                        {
	                        message = $"AMFunctions.ProcessCCPayment.  >> ResponseCodeText: {resultJson}. ",
	                        username = CompanyId,
	                        logLevelOfLogger = LogLevel.DEBUG,
	                        logLevelOfMsg = LogLevel.DEBUG
                        });
                        // The response text prefers the authorization code and falls back to the
                        // result value when that code is blank.
                        ccTransaction.ResponseCodeText = string.IsNullOrWhiteSpace(response.Transaction.AuthorizationCode) ? response.Result.ResultValue : response.Transaction.AuthorizationCode;
                    }
	                ccTransaction.APXTransactionId = TransactionId;
	                
                    ccTransaction.ConnString = connStr;
                    ccTransaction.ConnSchema = connSchema;
                    ccTransaction.CCProcessor = ccInfo.CCProcessor;
                    ccTransaction.APXAccountNumber = ccInfo.ApxAccountNumber;
	                if (writeToLog) log.Log(new LogValue()
	                {
		                message = $"AMFunctions.ProcessCCPayment. ProcessPayment() >> start InsertCCTransaction()",
		                username = CompanyId,
		                logLevelOfLogger = LogLevel.DEBUG,
		                logLevelOfMsg = LogLevel.DEBUG
	                });
	                // A failed insert leaves the return value as it is and only triggers an email
	                // to the billing address taken from GetAbacusClientInfo.
	                if (!ccTransaction.InsertCCTransaction(out msg))
                    {
                        AbacusEmail email = new AbacusEmail();
                       SendGridInfo sendGridInfo = this.sendGridInfo;
                        email.emailTo = AbClient.BillingEmailAddress;
                        email.emailFrom = "noreply@mail.example";
                        if (string.IsNullOrWhiteSpace(CCErrorMessage))
                        {
                            email.emailSubject = $"Payment received via Client Portal";
                            email.isHTML = false;
                            email.emailBody = $"A payment has been received via the client portal, for an amount of ${Amount} against matter# {MatterNumber} however a record for it could not be created in the CCDetail of the Accounting module. Please contact the Customer Support team at Abacus.";
                        }
                        else
                        {
                            email.emailSubject = CCErrorMessage ?? "";
                            email.isHTML = false;
                            email.emailBody = $"A payment has been {CCErrorMessage} via the client portal, for an amount of ${Amount/100} against matter# {MatterNumber} however a record for it could not be created in the CCDetail of the Accounting module. Please contact the Customer Support team at Abacus.";
                        }

						if (writeToLog) log.Log(new LogValue
						{
							message = "AMFunctions.ProcessCCPayment. ProcessPayment() >> start SendEmail()",
							username = CompanyId,
							logLevelOfLogger = LogLevel.DEBUG,
							logLevelOfMsg = LogLevel.DEBUG
						});
						SendEmail(email, sendGridInfo);
                    }
                }
                else
                {
                    // With no TransactionId the gateway message is kept and a fixed explanation
                    // appended on a new line; the method then returns false.
                    CCErrorMessage = $"{CCErrorMessage}{Environment.NewLine}The payment could not be processed. APX call failed. TransactionId is blank.";
	                if (writeToLog) log.Log(new LogValue()
	                {
		                message = $"AMFunctions.ProcessCCPayment. CCErrorMessage {CCErrorMessage}",
		                username = CompanyId,
		                logLevelOfLogger = LogLevel.DEBUG,
		                logLevelOfMsg = LogLevel.DEBUG
	                });
				}
            }
            catch (Exception e)
            {
                // Appends the exception text to the message already set, logs it even when
                // writeToLog is off, and rethrows, so the return below is not reached on this
                // path.
                CCErrorMessage = $"{CCErrorMessage}Error: {e.Message}";
	            log.Log(new LogValue()
	            {
		            message = $"AMFunctions.ProcessCCPayment. CCErrorMessage {CCErrorMessage}",
		            username = CompanyId,
		            logLevelOfLogger = LogLevel.DEBUG,
		            logLevelOfMsg = LogLevel.DEBUG
	            });
				processedSuccessfully = false;
                throw;
            }

            return processedSuccessfully;
        }

        /// <summary>
        /// Charges a stored card through the APXN Payments class. Amount is a double in currency
        /// units and is recorded as is, not divided by 100. Each attempt sends client, matter and
        /// matter name with a new GUID reference, and calculates the surcharge first when
        /// transferSurcharge is set. Retries follow the three-attempt rule of ProcessCCPayment,
        /// also treating Unauthorized as retryable, and every retry creates a new token rather than
        /// refreshing one. OriginalAmount and SurchargeFee are returned from the parsed response.
        /// </summary>
        public bool ProcessCCPaymentAPXN(string CompanyId, string ClientNumber, string MatterNumber, int CardId, double Amount, List<Invoice> Invoices, string MatterName, bool transferSurcharge, out string AuthCode, out string TransactionId, out string CCErrorMessage, out double OriginalAmount, out double SurchargeFee)
        {
            string msg = "";
            string confirmationNumber = "";
            AuthCode = "";
            TransactionId = "";
            CCErrorMessage = "Success";
            OriginalAmount = 0;
            SurchargeFee = 0;
            bool processedSuccessfully = false;
            ProcessPaymentResponse response = null;

            try
            {
                if (Write2Log) log.Log(new LogValue()
                {
                    message = "Call to AMFunctions.ProcessCCPayment",
                    username = CompanyId,
                    logLevelOfLogger = LogLevel.DEBUG,
                    logLevelOfMsg = LogLevel.DEBUG
                });
                if (Write2Log) log.Log(new LogValue()
                {
                    message = "AMFunctions.ProcessCCPayment. ProcessPayment() >> start GetCCInfo(). ",
                    username = CompanyId,
                    logLevelOfLogger = LogLevel.DEBUG,
                    logLevelOfMsg = LogLevel.DEBUG
                });
                CCInfo ccInfo = GetCCInfo(CardId);
                if (Write2Log) log.Log(new LogValue()
                {
                    message = "AMFunctions.ProcessCCPayment. ProcessPayment() >> start GetAPXInfo(). ",
                    username = CompanyId,
                    logLevelOfLogger = LogLevel.DEBUG,
                    logLevelOfMsg = LogLevel.DEBUG
                });
                APXInfo apxInfo = GetAPXNInfo(out msg);
                string APXURL = apxInfo.APXURL;
                string apxToken = apxInfo.APXToken;
                ApxPayment apxPayment = new ApxPayment();
                apxPayment.Amount = Amount;
                apxPayment.PaymentMethodId = ccInfo.ApxAccountNumber;
                apxPayment.MerchantProfileId = apxInfo.APXMerchantId;
                string errMsg = "Authorization has been denied for this request.";
                int retryCnt = 0;
                string clientMsg = "";
                if (Write2Log) log.Log(new LogValue()
                {
                    message = "AMFunctions.ProcessCCPayment.  >> start GetAbacusClientInfo(). ",
                    username = CompanyId,
                    logLevelOfLogger = LogLevel.DEBUG,
                    logLevelOfMsg = LogLevel.DEBUG
                });
                AbacusClient AbClient = GetAbacusClientInfo(out clientMsg);
                // A fresh token is created before the first attempt, replacing the stored one read
                // by GetAPXNInfo.
                apxToken = CreateAPXNToken(AbClient, apxInfo.APXURL, apxInfo);
                while (retryCnt < 3 && (errMsg == "Authorization has been denied for this request." || errMsg == "Object reference not set to an instance of an object" || errMsg == "Unauthorized"))
                {
                    LantaDor.APXN.Payments payments = new LantaDor.APXN.Payments();
                    string processJson = "";
                    if (transferSurcharge)
                    {
                        // The calculation's output goes into processJson, the same variable then
                        // passed by ref to ProcessPayment.
                        payments.CalculateSurchargeAmount(APXURL, apxToken, apxPayment.MerchantProfileId, apxPayment.PaymentMethodId, Amount, transferSurcharge, false, ref processJson);
                    }
                    // A new GUID per attempt gives every retry its own payment reference.
                    string paymentReference = Guid.NewGuid().ToString();
                    if (payments.ProcessPayment(APXURL, apxToken, AbClient.CompanyId, Amount, apxPayment.PaymentMethodId, paymentReference, ClientNumber, MatterNumber, MatterName, false, string.Empty, transferSurcharge, ref processJson))
                    {
                        if (Write2Log) log.Log(new LogValue()
                        {
                            message = $"AMFunctions.ProcessCCPayment. ProcessPayment() response: {processJson}",
                            username = CompanyId,
                            logLevelOfLogger = LogLevel.DEBUG,
                            logLevelOfMsg = LogLevel.DEBUG
                        });
                        // Parse failures are caught here and turned into a message matching no
                        // retry text, so a malformed success body ends the loop instead of
                        // reaching the outer catch.
                        try
                        {
                            response = JsonConvert.DeserializeObject<ProcessPaymentResponse>(processJson);
                            if (Write2Log) log.Log(new LogValue()
                            {
                                message = "AMFunctions.ProcessCCPayment. Response parsed successfully",
                                username = CompanyId,
                                logLevelOfLogger = LogLevel.DEBUG,
                                logLevelOfMsg = LogLevel.DEBUG
                            });
                            TransactionId = response.TransactionId.ToString();
                            OriginalAmount = response.OriginalAmount;
                            SurchargeFee = response.SurchargeFee;
                            confirmationNumber = response.ConfirmationNumber;
                            if (!string.IsNullOrWhiteSpace(TransactionId))
                            {
                                processedSuccessfully = true;
                                CCErrorMessage = "";
                                errMsg = CCErrorMessage;
                            }
                            else
                            {
                                processedSuccessfully = false;
                                CCErrorMessage = "Successful Response from APX, however, the transactionID was blank.";
                                errMsg = CCErrorMessage;
                            }
                        }
                        catch (Exception ex)
                        {
                            processedSuccessfully = false;
                            CCErrorMessage = $"Process Payment Error.  Could not Parse response.  {ex.Message}";
                            errMsg = CCErrorMessage;
                        }
                    }
                    else
                    {
                        if (Write2Log) log.Log(new LogValue()
                        {
                            message = $"AMFunctions.ProcessCCPayment. ProcessPayment() Error response: {processJson}",
                            username = CompanyId,
                            logLevelOfLogger = LogLevel.DEBUG,
                            logLevelOfMsg = LogLevel.DEBUG
                        });
                        ErrorResponse errResponse = JsonConvert.DeserializeObject<ErrorResponse>(processJson);
                        if (Write2Log) log.Log(new LogValue()
                        {
                            message = "AMFunctions.ProcessCCPayment. Error Response parsed successfully",
                            username = CompanyId,
                            logLevelOfLogger = LogLevel.DEBUG,
                            logLevelOfMsg = LogLevel.DEBUG
                        });
                        errMsg = errResponse.Message;
                        if (errResponse.Message == "Authorization has been denied for this request." || errResponse.Message == "Unauthorized")
                        {
                            if (Write2Log) log.Log(new LogValue()
                            {
                                message = "AMFunctions.ProcessCCPayment. Refreshing Token by creating it",
                                username = CompanyId,
                                logLevelOfLogger = LogLevel.DEBUG,
                                logLevelOfMsg = LogLevel.DEBUG
                            });
                            apxToken = CreateAPXNToken(AbClient, apxInfo.APXURL, apxInfo);
                            apxInfo.APXToken = apxToken;
                        }
                        else if (errResponse.Message == "Object reference not set to an instance of an object")
                        {
                            if (Write2Log) log.Log(new LogValue()
                            {
                                message = "AMFunctions.ProcessCCPayment. Creating Token",
                                username = CompanyId,
                                logLevelOfLogger = LogLevel.DEBUG,
                                logLevelOfMsg = LogLevel.DEBUG
                            });
                            apxToken = CreateAPXNToken(AbClient, apxInfo.APXURL, apxInfo);
                            apxInfo.APXToken = apxToken;
                        }
                        // When the error body carries no message, its status code is reported
                        // instead, e.g. "Error status: 500".
                        CCErrorMessage = !string.IsNullOrWhiteSpace(errMsg) ? errMsg : $"Error status: {errResponse.StatusCode}";
                    }

                    retryCnt++;
                }

                if (Write2Log) log.Log(new LogValue()
                {
                    message = $"AMFunctions.ProcessCCPayment. Checking Transaction id {TransactionId}",
                    username = CompanyId,
                    logLevelOfLogger = LogLevel.DEBUG,
                    logLevelOfMsg = LogLevel.DEBUG
                });
                // TransactionId starts as "" and changes only when a success response is parsed,
                // so this test separates parsed responses from failed calls.
                if (TransactionId != "")
                {
                    string ccInfoStr = JsonConvert.SerializeObject(ccInfo);
                    if (Write2Log) log.Log(new LogValue()
                    {
                        message = $"AMFunctions.ProcessCCPayment. Creating CCTran.  CCInfo is {ccInfoStr}",
                        username = CompanyId,
                        logLevelOfLogger = LogLevel.DEBUG,
                        logLevelOfMsg = LogLevel.DEBUG
                    });
                    if (Write2Log) log.Log(new LogValue()
                    {
                        message = "AMFunctions.ProcessCCPayment. Creating CCTran.",
                        username = CompanyId,
                        logLevelOfLogger = LogLevel.DEBUG,
                        logLevelOfMsg = LogLevel.DEBUG
                    });
                    if (Write2Log) log.Log(new LogValue()
                    {
                        message = $"AMFunctions.ProcessCCPayment. Creating CCTran {ClientNumber} {MatterNumber} {ccInfo.AccountNumber} {(apxPayment.Amount / 100.00)} {Invoices[0].InvoiceNumber}",
                        username = CompanyId,
                        logLevelOfLogger = LogLevel.DEBUG,
                        logLevelOfMsg = LogLevel.DEBUG
                    });
                    CCTransaction ccTransaction = new CCTransaction(this.sendGridInfo);
                    ccTransaction.ClientNumber = ClientNumber;
                    ccTransaction.MatterNumber = MatterNumber;
                    ccTransaction.AccountNumber = ccInfo.AccountNumber;
                    ccTransaction.Date = DateTime.Today;
                    // A zero OriginalAmount records the requested Amount; otherwise the record
                    // holds original plus surcharge, e.g. 100.00 + 3.00 = 103.00.
                    if (response.OriginalAmount == 0)
                    {
                        ccTransaction.ChargeAmount = Convert.ToDecimal(apxPayment.Amount);
                    }
                    else
                    {
                        ccTransaction.ChargeAmount = Convert.ToDecimal(response.OriginalAmount + response.SurchargeFee);
                    }
                    ccTransaction.InvoiceNumber = 0;
                    if (Invoices.Count == 1)
                    {
                        ccTransaction.InvoiceNumber = Invoices[0].InvoiceNumber;
                    }

                    if (CCErrorMessage == "")
                    {
                        ccTransaction.ResponseCode = 1;
                    }
                    else
                    {
                        ccTransaction.ResponseCode = 0;
                    }

                    if (response == null)
                    {
                        ccTransaction.ResponseCodeText = CCErrorMessage;
                    }
                    else
                    {
                        string resultJson = JsonConvert.SerializeObject(response);
                        if (Write2Log) log.Log(new LogValue()
                        {
                            message = $"AMFunctions.ProcessCCPayment.  >> ResponseCodeText: {resultJson}. ",
                            username = CompanyId,
                            logLevelOfLogger = LogLevel.DEBUG,
                            logLevelOfMsg = LogLevel.DEBUG
                        });
                        // The response text is the status, a colon and space, then the
                        // confirmation number, which is also stored as RefId below.
                        ccTransaction.ResponseCodeText = $"{response.Status}: {response.ConfirmationNumber}";
                    }
                    ccTransaction.APXTransactionId = TransactionId;
                    ccTransaction.ConnString = connStr;
                    ccTransaction.RefId = confirmationNumber;
                    ccTransaction.CCProcessor = ccInfo.CCProcessor;
                    ccTransaction.APXAccountNumber = ccInfo.ApxAccountNumber;
                    ccTransaction.ConnSchema = connSchema;
                    if (Write2Log) log.Log(new LogValue()
                    {
                        message = "AMFunctions.ProcessCCPayment. ProcessPayment() >> start InsertCCTransaction()",
                        username = CompanyId,
                        logLevelOfLogger = LogLevel.DEBUG,
                        logLevelOfMsg = LogLevel.DEBUG
                    });
                    if (!ccTransaction.InsertCCTransaction(out clientMsg))
                    {
                        AbacusEmail email = new AbacusEmail();
                        SendGridInfo sendGridInfo = this.sendGridInfo;
                        email.emailTo = AbClient.BillingEmailAddress;
                        email.emailFrom = "noreply@mail.example";
                        if (string.IsNullOrWhiteSpace(CCErrorMessage))
                        {
                            email.emailSubject = "Payment received via Client Portal";
                            email.isHTML = false;
                            email.emailBody = $"An APXN payment has been received via the client portal, for an amount of ${Amount} against matter# {MatterNumber} however a record for it could not be created in the CCDetail of the Accounting module. Please contact the Customer Support team at Abacus.";
                        }
                        else
                        {
                            email.emailSubject = CCErrorMessage ?? "";
                            email.isHTML = false;
                            email.emailBody = $"A payment has been {CCErrorMessage} via the client portal, for an amount of ${Amount / 100} against matter# {MatterNumber} however a record for it could not be created in the CCDetail of the Accounting module. Please contact the Customer Support team at Abacus.";
                        }

                        if (Write2Log) log.Log(new LogValue()
                        {
                            message = "AMFunctions.ProcessCCPayment. ProcessPayment() >> start SendEmail()",
                            username = CompanyId,
                            logLevelOfLogger = LogLevel.DEBUG,
                            logLevelOfMsg = LogLevel.DEBUG
                        });
                        SendEmail(email, sendGridInfo);
                    }
                }
                else
                {
                    CCErrorMessage = $"{CCErrorMessage}{Environment.NewLine}The payment could not be processed. APX call failed. TransactionId is blank.";
                    if (Write2Log) log.Log(new LogValue()
                    {
                        message = $"AMFunctions.ProcessCCPayment. CCErrorMessage {CCErrorMessage}",
                        username = CompanyId,
                        logLevelOfLogger = LogLevel.DEBUG,
                        logLevelOfMsg = LogLevel.DEBUG
                    });
                }
            }
            catch (Exception e)
            {
                // Replaces the message with the exception text, unlike ProcessCCPayment which
                // appends it, logs it regardless of Write2Log and rethrows.
                CCErrorMessage = $"Error: {e.Message}";
                log.Log(new LogValue()
                {
                    message = $"AMFunctions.ProcessCCPayment. CCErrorMessage {CCErrorMessage}",
                    username = CompanyId,
                    logLevelOfLogger = LogLevel.DEBUG,
                    logLevelOfMsg = LogLevel.DEBUG
                });
                processedSuccessfully = false;
                throw;
            }

            return processedSuccessfully;
        }

        /// <summary>
        /// Asks the APXN gateway for the surcharge on Amount with the stored card and returns true
        /// with SurchargeFee read from the surchargeFee field of the JSON answer. When
        /// transferSurcharge is false no surcharge call is made and the method returns false with a
        /// zero fee after three empty passes. Failed calculations are retried up to three times
        /// under the token rules of ProcessCCPaymentAPXN.
        /// </summary>
        public bool GetSurcharge(string CompanyId, string ClientNumber, string MatterNumber, int CardId, double Amount, bool transferSurcharge, out string CCErrorMessage, out double SurchargeFee)
        {
            CCErrorMessage = "";
            string msg = "";
            if (Write2Log) log.Log(new LogValue()
            {
                message = "AMFunctions.GetSurcharge. GetSurcharge() >> start GetCCInfo(). ",
                username = CompanyId,
                logLevelOfLogger = LogLevel.DEBUG,
                logLevelOfMsg = LogLevel.DEBUG
            });
            try
            {
                CCInfo ccInfo = GetCCInfo(CardId);
                if (Write2Log) log.Log(new LogValue()
                {
                    message = "AMFunctions.GetSurcharge. GetSurcharge() >> start GetAPXInfo(). ",
                    username = CompanyId,
                    logLevelOfLogger = LogLevel.DEBUG,
                    logLevelOfMsg = LogLevel.DEBUG
                });
                APXInfo apxInfo = GetAPXNInfo(out msg);
                string APXURL = apxInfo.APXURL;
                string apxToken = apxInfo.APXToken;
                ApxPayment apxPayment = new ApxPayment();
                apxPayment.Amount = Amount;
                apxPayment.PaymentMethodId = ccInfo.ApxAccountNumber;
                apxPayment.MerchantProfileId = apxInfo.APXMerchantId;
                string errMsg = "Authorization has been denied for this request.";
                int retryCnt = 0;
                string clientMsg = "";
                if (Write2Log) log.Log(new LogValue()
                {
                    message = "AMFunctions.GetSurcharge.  >> start GetAbacusClientInfo(). ",
                    username = CompanyId,
                    logLevelOfLogger = LogLevel.DEBUG,
                    logLevelOfMsg = LogLevel.DEBUG
                });
                AbacusClient AbClient = GetAbacusClientInfo(out clientMsg);
                apxToken = CreateAPXNToken(AbClient, apxInfo.APXURL, apxInfo);
                while (retryCnt < 3 && (errMsg == "Authorization has been denied for this request." || errMsg == "Object reference not set to an instance of an object" || errMsg == "Unauthorized"))
                {
                    LantaDor.APXN.Payments payments = new LantaDor.APXN.Payments();
                    string surchargeJson = "";
                    if (transferSurcharge)
                    {
                        bool calculated = payments.CalculateSurchargeAmount(APXURL, apxToken, apxPayment.MerchantProfileId, apxPayment.PaymentMethodId, Amount, transferSurcharge, false, ref surchargeJson);
                        if (calculated)
                        {
                            JToken surchargeFee = JObject.Parse(surchargeJson)["surchargeFee"];
                            SurchargeFee = Convert.ToDouble(surchargeFee);
                            return calculated;
                        }
                        if (Write2Log) log.Log(new LogValue()
                        {
                            message = $"AMFunctions.GetSurcharge. ProcessPayment() Error response: {surchargeJson}",
                            username = CompanyId,
                            logLevelOfLogger = LogLevel.DEBUG,
                            logLevelOfMsg = LogLevel.DEBUG
                        });
                        ErrorResponse errResponse = JsonConvert.DeserializeObject<ErrorResponse>(surchargeJson);
                        if (Write2Log) log.Log(new LogValue()
                        {
                            message = "AMFunctions.GetSurcharge. Error Response parsed successfully",
                            username = CompanyId,
                            logLevelOfLogger = LogLevel.DEBUG,
                            logLevelOfMsg = LogLevel.DEBUG
                        });
                        errMsg = errResponse.Message;
                        if (errResponse.Message == "Authorization has been denied for this request." || errResponse.Message == "Unauthorized")
                        {
                            if (Write2Log) log.Log(new LogValue()
                            {
                                message = "AMFunctions.GetSurcharge. Refreshing Token by creating it",
                                username = CompanyId,
                                logLevelOfLogger = LogLevel.DEBUG,
                                logLevelOfMsg = LogLevel.DEBUG
                            });
                            apxToken = CreateAPXNToken(AbClient, apxInfo.APXURL, apxInfo);
                            apxInfo.APXToken = apxToken;
                        }
                        else if (errResponse.Message == "Object reference not set to an instance of an object")
                        {
                            if (Write2Log) log.Log(new LogValue()
                            {
                                message = "AMFunctions.GetSurcharge. Creating Token",
                                username = CompanyId,
                                logLevelOfLogger = LogLevel.DEBUG,
                                logLevelOfMsg = LogLevel.DEBUG
                            });
                            apxToken = CreateAPXNToken(AbClient, apxInfo.APXURL, apxInfo);
                            apxInfo.APXToken = apxToken;
                        }
                        CCErrorMessage = !string.IsNullOrWhiteSpace(errMsg) ? errMsg : $"Error status: {errResponse.StatusCode}";
                    }

                    retryCnt++;
                }
            }
            catch (Exception e)
            {
                log.Log(new LogValue()
                {
                    message = $"AMFunctions.GetSurcharge error {e.Message}",
                    username = CompanyId,
                    logLevelOfLogger = LogLevel.DEBUG,
                    logLevelOfMsg = LogLevel.DEBUG
                });
                throw;
            }

            // Reached only when no calculation succeeded; SurchargeFee must be assigned here
            // because the loop may never set it, and CCErrorMessage keeps the last error text.
            SurchargeFee = 0;
            return false;
        }

        /// <summary>
        /// Adds the card, or updates the client's existing card with the same type letter and
        /// account number. The match compares the first letter of the display type from GetCCOnfile
        /// with AccountType, e.g. Visa gives V and Checking-ACH gives C. A stored card with an
        /// unknown type letter has an empty CardType, on which Substring(0, 1) throws. Returns true
        /// when the insert or update succeeds; errors set msg and are rethrown.
        /// </summary>
        public bool AddCreditCard(CCInfo cc, out string msg)
        {
            msg = "Success";
            bool result = false;
            int foundCardId = 0;

            try
            {
                List<CreditCard> CCOnFile = GetCCOnfile(cc.ClientNumber, out msg);
                foreach (CreditCard ccard in CCOnFile)
                {
                    if (ccard.CardType.Substring(0, 1) == cc.AccountType && ccard.CardNumber == cc.AccountNumber)
                    {
                        foundCardId = ccard.CardId;
                        // The found id is copied into cc so UpdateCreditCard targets that row.
                        cc.CardId = foundCardId;
                        break;
                    }
                }

                if (foundCardId == 0)
                {
                    if (InsertCreditCard(cc))
                    {
                        result = true;
                    }
                    else
                    {
                        msg = "Error: Credit Card could not be added. ";
                    }
                }
                else
                {
                    if (UpdateCreditCard(cc))
                    {
                        result = true;
                    }
                    else
                    {
                        msg = "Error: Credit Card could not be updated. ";
                    }
                }
            }
            catch (Exception e)
            {
                msg = "Error:" + e.Message;
                throw e;
            }

            return result;
        }

        /// <summary>
        /// Updates only expiration, holder name and the two gateway ids of the card whose
        /// unique_identifier is cc.CardId, restricted to processors 5 and 6; client, type and
        /// number stay as stored. GetType is called on each value, so none of them may be null.
        /// Returns what UpdateRecordAsObject reports.
        /// </summary>
        public bool UpdateCreditCard(CCInfo cc)
        {
            bool result = false;

            try
            {
                string msg = "";
                string qryStr = $"UPDATE  ccinfo  ";
                string whereClause = $" WHERE  (ccprocessor = 5 OR ccprocessor = 6) AND  unique_identifier  = :CCId ";
                Dictionary<string, object> parameters = new Dictionary<string, object>();
                parameters.Add("CCId", cc.CardId);
                Dictionary<string, DataAccessLayer.SaveField> saveFields =
                    new Dictionary<string, DataAccessLayer.SaveField>();

                DataAccessLayer.SaveField saveFldExpMonth = new DataAccessLayer.SaveField();
                saveFldExpMonth.Type = cc.ExpMonth.GetType();
                saveFldExpMonth.Val = cc.ExpMonth;
                saveFields.Add("EXPIRATION_MONTH", saveFldExpMonth);

                DataAccessLayer.SaveField saveFldExpYear = new DataAccessLayer.SaveField();
                saveFldExpYear.Type = cc.ExpYear.GetType();
                saveFldExpYear.Val = cc.ExpYear;
                saveFields.Add("EXPIRATION_YEAR", saveFldExpYear);

                DataAccessLayer.SaveField saveFldCardHolderName =
                    new DataAccessLayer.SaveField();
                saveFldCardHolderName.Type = cc.CardHolderName.GetType();
                saveFldCardHolderName.Val = cc.CardHolderName;
                saveFields.Add("CARDHOLDER_NAME", saveFldCardHolderName);

                DataAccessLayer.SaveField saveFldApxAccountNumber =
                    new DataAccessLayer.SaveField();
                saveFldApxAccountNumber.Type = cc.ApxAccountNumber.GetType();
                saveFldApxAccountNumber.Val = cc.ApxAccountNumber;
                saveFields.Add("APX_ACCOUNT_NUMBER", saveFldApxAccountNumber);

                DataAccessLayer.SaveField saveFldApxPayerId = new DataAccessLayer.SaveField();
                saveFldApxPayerId.Type = cc.ApxPayerId.GetType();
                saveFldApxPayerId.Val = cc.ApxPayerId;
                saveFields.Add("APX_PAYER_ID", saveFldApxPayerId);
                DataAccessLayer dataAccessLayer = new DataAccessLayer(connStr, connSchema);
                result = dataAccessLayer.UpdateRecordAsObject(qryStr, whereClause, saveFields, parameters, out msg);
            }
            catch (Exception e)
            {
                throw e;
            }

            return result;
        }

        /// <summary>
        /// Inserts a ccinfo row, first setting PrimaryOrSecondary from how many cards the client
        /// already has. The last argument to InsertRecordAsObjects names the unique_identifier
        /// column. GetType is called on each value, so none may be null. Returns true only when the
        /// insert reports success.
        /// </summary>
        public bool InsertCreditCard(CCInfo cc)
        {
            bool result = false;
            string msg = "";

            try
            {
                string PrimaryOrSecondary = GetPrimarySecondaryStatus(cc.ClientNumber);
                cc.PrimaryOrSecondary = PrimaryOrSecondary;
                DataAccessLayer dataAccessLayer = new DataAccessLayer(connStr, connSchema);
                Dictionary<string, DataAccessLayer.SaveField> saveFields =
                    new Dictionary<string, DataAccessLayer.SaveField>();
                DataAccessLayer.SaveField saveFld = new DataAccessLayer.SaveField();
                string qryStr = "INSERT INTO  ccinfo ";
                saveFld.Type = cc.ClientNumber.GetType();
                saveFld.Val = cc.ClientNumber;
                saveFields.Add("CLIENT_NUMBER", saveFld);

                DataAccessLayer.SaveField saveFld2 = new DataAccessLayer.SaveField();
                saveFld2.Type = cc.AccountType.GetType();
                saveFld2.Val = cc.AccountType;
                saveFields.Add("ACCOUNT_TYPE", saveFld2);

                DataAccessLayer.SaveField saveFld3 = new DataAccessLayer.SaveField();
                saveFld3.Type = cc.AccountNumber.GetType();
                saveFld3.Val = cc.AccountNumber;
                saveFields.Add("ACCOUNT_NUMBER", saveFld3);

                DataAccessLayer.SaveField saveFldExpMonth = new DataAccessLayer.SaveField();
                saveFldExpMonth.Type = cc.ExpMonth.GetType();
                saveFldExpMonth.Val = cc.ExpMonth;
                saveFields.Add("EXPIRATION_MONTH", saveFldExpMonth);

                DataAccessLayer.SaveField saveFldExpYear = new DataAccessLayer.SaveField();
                saveFldExpYear.Type = cc.ExpYear.GetType();
                saveFldExpYear.Val = cc.ExpYear;
                saveFields.Add("EXPIRATION_YEAR", saveFldExpYear);

                DataAccessLayer.SaveField saveFldCardholderName =
                    new DataAccessLayer.SaveField();
                saveFldCardholderName.Type = cc.CardHolderName.GetType();
                saveFldCardholderName.Val = cc.CardHolderName;
                saveFields.Add("CARDHOLDER_NAME", saveFldCardholderName);

                DataAccessLayer.SaveField saveFldPrimarySecondary =
                    new DataAccessLayer.SaveField();
                saveFldPrimarySecondary.Type = cc.PrimaryOrSecondary.GetType();
                saveFldPrimarySecondary.Val = cc.PrimaryOrSecondary;
                saveFields.Add("PRIMARY_OR_SECONDARY", saveFldPrimarySecondary);

                DataAccessLayer.SaveField saveFldCCProcessor = new DataAccessLayer.SaveField();
                saveFldCCProcessor.Type = cc.CCProcessor.GetType();
                saveFldCCProcessor.Val = cc.CCProcessor;
                saveFields.Add("CCProcessor", saveFldCCProcessor);

                DataAccessLayer.SaveField saveFldApxAccountNumber =
                    new DataAccessLayer.SaveField();
                saveFldApxAccountNumber.Type = cc.ApxAccountNumber.GetType();
                saveFldApxAccountNumber.Val = cc.ApxAccountNumber;
                saveFields.Add("APX_ACCOUNT_NUMBER", saveFldApxAccountNumber);

                DataAccessLayer.SaveField saveFldApxPayerId = new DataAccessLayer.SaveField();
                saveFldApxPayerId.Type = cc.ApxPayerId.GetType();
                saveFldApxPayerId.Val = cc.ApxPayerId;
                saveFields.Add("APX_PAYER_ID", saveFldApxPayerId);

                if (dataAccessLayer.InsertRecordAsObjects(qryStr, saveFields, out msg, "unique_identifier"))
                {
                    result = true;
                }
            }
            catch (Exception e)
            {
                throw e;
            }

            return result;
        }

        /// <summary>
        /// Returns P for a client with no ccinfo rows, S with exactly one and an empty string with
        /// two or more. The count covers every processor, unlike the list in GetCCOnfile, so cards
        /// for other processors affect the result.
        /// </summary>
        public string GetPrimarySecondaryStatus(string ClientNumber)
	    {
	        string msg = "";
	        string PrimarySecondary = "";

	        try
	        {
                DataAccessLayer dataAccessLayer = new DataAccessLayer(connStr, connSchema);
                string qryStr =
	                $"SELECT COUNT(*) Recs FROM  ccinfo  WHERE   client_number  = :ClientNumber ";
	            Dictionary<string, object> parameters = new Dictionary<string, object>();
	            parameters.Add("ClientNumber", ClientNumber);
                DataAccessLayer.Row r = dataAccessLayer.GetRecords(qryStr, parameters, out msg).FirstOrDefault();
                if (r != null)
	            {
	                if (Convert.ToInt16(r.fields["RECS"].Val.ToString().Trim()) == 0)
	                {
	                    PrimarySecondary = "P";
	                }
	                else if (Convert.ToInt16(r.fields["RECS"].Val.ToString().Trim()) == 1)
	                {
	                    PrimarySecondary = "S";
	                }
	            }
	        }
	        catch (Exception e)
	        {
	            throw e;
	        }

	        return PrimarySecondary;
	    }

        /// <summary>
        /// Posts a password-grant form to /connect/token under apiURL and returns the access token
        /// from the JSON reply. The call blocks on Result, and a reply that does not deserialize
        /// into APIToken makes the last line throw.
        /// </summary>
        public string GetAPIToken(string apiURL = "http://localhost:50231")
        {
            string myReq = apiURL + "/connect/token";
            string loginVals =
                "client_id=YOUR_CLIENT_ID" +
                "&client_secret=YOUR_CLIENT_SECRET" +
                "&grant_type=password" +
                "&scope=LorraTiaScope" +
                "&username=portal.user@example.com" +
                "&password=YOUR_PASSWORD&acr_values=company:tenant.example";

            string response;
            using (var myHttp = new System.Net.Http.HttpClient())
            {
                var body = new System.Net.Http.StringContent(loginVals, System.Text.Encoding.UTF8, "application/x-www-form-urlencoded");
                response = myHttp.PostAsync(myReq, body).Result.Content.ReadAsStringAsync().Result;
            }
            APIToken apiToken = JsonConvert.DeserializeObject<APIToken>(response);
            return apiToken.accessToken;
        }

        /// <summary>
        /// Passes the email's subject, body, recipient, HTML flag and sender to MailManager with
        /// the given mail settings and returns its success flag.
        /// </summary>
        public bool SendEmail(AbacusEmail email, SendGridInfo gridInfo, string apiURL = "http://localhost:50231")
        {
            string msg = "";
            return MailManager.Instance.SendMail(email.emailSubject, email.emailBody, email.emailTo, email.isHTML, gridInfo, out msg, email.emailFrom);
        }
    }
}
