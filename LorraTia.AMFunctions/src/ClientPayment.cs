/*
 * Records a payment made through the client portal for one matter, writes it as rows in
 * post_client_payments, and emails BillingEmail about the result. Insert runs the process and
 * reads the payment order first. If no invoices were supplied, GetUnpaidInvoiceByFIFO spreads
 * PymtAmount over the matter's unpaid invoices, lowest invoice number first, and appends them to
 * Invoices. A non-empty Invoices list then goes to ApplyPymtByInvoice, which writes one row per
 * matching unpaid_invoice record. An empty list goes to ApplyPymtByFIFO, which writes one
 * matter-level row from the balance due. Both writers take a new control number and store it
 * through UpdateFinancialControlFile.
 */
using LorraTia.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace LorraTia.AMFunctions
{
    /// <summary>
    /// Holds one payment's identity, amount and connection settings. The private methods take no
    /// payment data as arguments and read these properties instead. Every AMClass and
    /// DataAccessLayer they create is configured from ConnString and ConnSchema.
    /// </summary>
    public class ClientPayment
    {
        public string ClientNumber { get; set; }
        /// <summary>
        /// ClientNumber and MatterNumber are copied into every inserted row. MatterNumber also keys
        /// the unpaid-invoice, balance-due and responsible-attorney lookups.
        /// </summary>
        public string MatterNumber { get; set; }
        public DateTime PymtDate { get; set; }
        /// <summary>
        /// Total amount paid. GetUnpaidInvoiceByFIFO and ApplyPymtByFIFO distribute this sum.
        /// ApplyPymtByInvoice ignores it and uses each invoice's own PymtAmount. The notification
        /// emails quote this figure.
        /// </summary>
        public decimal PymtAmount { get; set; }
        /// <summary>
        /// Written into every inserted row under "APX Transaction Id". GetType is called on it at
        /// that point, so a null value throws NullReferenceException during row building.
        /// </summary>
        public string APXTransactionId { get; set; }
        /// <summary>
        /// Insert reads Count, so this list must not be null. When it starts empty,
        /// GetUnpaidInvoiceByFIFO calls Add on this same list, so the caller's list grows and must
        /// accept additions.
        /// </summary>
        public IList<Invoice> Invoices { get; set; }
        public string ConnString { get; set; }
        public string ConnSchema { get; set; }
        /// <summary>
        /// Recipient of both the success email and the failure email sent by Insert.
        /// </summary>
        public string BillingEmail { get; set; }
        /// <summary>
        /// Mail settings handed to every AMClass and to SendEmail. Insert may replace the user id
        /// and password from a file before any email is sent.
        /// </summary>
        private SendGridInfo sendGridInfo { get; set; }
        /// <summary>
        /// Written as "cc_surcharge" on each row that ApplyPymtByInvoice inserts, so a payment
        /// split over several rows repeats the full amount on each of them.
        /// </summary>
        public decimal SurchargeFee { get; set; }

        /// <summary>
        /// Stores the arguments as given, with no validation. Null strings or a null invoice list
        /// only fail later, when Insert or the writers use them.
        /// </summary>
        public ClientPayment(string client, string matter, DateTime pDate, decimal pAmt, string apxTranId, IList<Invoice> invList, string connString, string billingEmail, SendGridInfo sendGridInfo, string connSchema, double surchargeFee)
        {
            ClientNumber = client;
            MatterNumber = matter;
            PymtDate = pDate;
            PymtAmount = pAmt;
            // The surcharge arrives as a double and is stored as decimal. Convert.ToDecimal throws
            // OverflowException for NaN, infinities or values outside the decimal range, so such
            // input fails at construction.
            SurchargeFee = Convert.ToDecimal(surchargeFee);
            APXTransactionId = apxTranId;
            Invoices = invList;
            ConnString = connString;
            BillingEmail = billingEmail;
            this.sendGridInfo = sendGridInfo;
            ConnSchema = connSchema;
        }

        /// <summary>
        /// Returns true only after a writer reports success and the success email is sent. Every
        /// false result sends the failure email through Exit1. Exceptions from the file read, the
        /// data layer or AMClass are rethrown with no email sent.
        /// </summary>
        public bool Insert(out string msg)
        {
            SendGridInfo sendGridInfo = this.sendGridInfo;
            // The email's recipient, sender, subject and plain-text flag are set here. The body is
            // filled in only after the outcome is known.
            AbacusEmail email = new AbacusEmail();
            email.emailTo = BillingEmail;
            email.emailFrom = "noreply@payments.example";
            email.emailSubject = "Payment received via Client Portal";
            email.isHTML = false;

            // This AMClass serves the payment-order calls and every SendEmail call in Insert. The
            // writers each build their own instance.
            AMClass amClass = new AMClass(sendGridInfo);
            amClass.SetConnString(ConnString);
            amClass.SetConnSchemaString(ConnSchema);
            // "Success" is provisional. GetPymtOrder and every later call that takes msg overwrite
            // it.
            msg = "Success";
            try
            {

                //get email details from file
                string currentDir = Environment.CurrentDirectory;
                // The file is resolved against the process's current working directory, so the
                // result depends on where the host process was started.
                string userFile = System.IO.Path.Combine(currentDir, "SendGrid.txt");

                // If the file is missing, the mail settings passed in stay as they were.
                if (File.Exists(userFile))
                {
                    string str = "";
                    StreamReader sr = new StreamReader(userFile);
                    // The first line replaces MailUserId and the second replaces MailUserPassword.
                    // A blank or absent line leaves that setting unchanged, so a one-line file
                    // changes only the user id.
                    str = sr.ReadLine();
                    if (str != null && str != "")
                        sendGridInfo.MailUserId = str;
                    str = sr.ReadLine();
                    if (str != null && str != "")
                        sendGridInfo.MailUserPassword = str;
                    sr.Close();
                }


                // CheckPymtOrder is called before the order is read. The dictionary returned next
                // drives every allocation loop in this class.
                amClass.CheckPymtOrder();
                // Each allocation loop trims and upper-cases these values and matches them against
                // FEES, HARD COSTS, SOFT COSTS, LATE CHARGES and TAXES. Any other value is
                // skipped. Categories are visited in the dictionary's enumeration order.
                Dictionary<int, string> pymtOrder = amClass.GetPymtOrder(out msg);
                //if brand new payment with no invoices
                //get the oldest and unpaid invoice
                if (Invoices.Count == 0)
                {
                    //in case of a new payment with no invoices we will record the payment against the oldest invoice with unpaid balance
                    //distribute the balance in order of how they will come
                    if (!GetUnpaidInvoiceByFIFO(pymtOrder, out msg))
                    {
                        // A false result skips both writers and goes straight to the failure
                        // email.
                        goto Exit1;
                    }
                }

                // Count is checked again after the FIFO step. If that step added invoices, the
                // per-invoice writer handles them. If no unpaid invoice received any amount, the
                // list stays empty and the matter-level writer runs instead.
                if (Invoices.Count > 0)
                {
                    //in case of payments with invoices
                    //if the payment is against the specific invoice
                    if (ApplyPymtByInvoice(pymtOrder, out msg))
                    {
                        //send out an email to notify the payment
                        email.emailBody = "Please post the payment received via the client portal for an amount of $" + PymtAmount.ToString() + " against matter# " + MatterNumber + ".";
                        // The success body quotes the whole PymtAmount, not the per-invoice split,
                        // so staff see the total that was received.
                        amClass.SendEmail(email, sendGridInfo, "http://localhost:50231");
                        return true;
                    }
                    else
                    {
                        goto Exit1;
                    }
                }

                else
                {
                    // Reached only when Invoices is still empty. The whole payment is recorded as
                    // a single matter-level row.
                    if (ApplyPymtByFIFO(pymtOrder, out msg))
                    {
                        //send out an email to notify the payment
                        email.emailBody = "Please post the payment received via the client portal for an amount of $" + PymtAmount.ToString() + " against matter# " + MatterNumber + ".";
                        // Same success notice as the per-invoice branch, sent only after
                        // ApplyPymtByFIFO returns true.
                        amClass.SendEmail(email, sendGridInfo, "http://localhost:50231");
                        return true;
                    }

                    else
                    {

                        goto Exit1;
                    }
                }

            }
            catch (Exception)
            {
                // A bare throw rethrows the original exception with its stack trace. Control never
                // reaches Exit1 on this path.
                throw;
            }
        // Reached by all three failure branches. The email asks staff to enter the payment by
        // hand, and the method then returns false.
        Exit1:
            email.emailBody = "A payment has been received via the client portal, for an amount of $" + PymtAmount.ToString() + " against matter# " + MatterNumber + " however a record for it could not be created in the Accounting module. Please enter and post the payment.";
            amClass.SendEmail(email, sendGridInfo, "http://localhost:50231");
            return false;

        }

        /// <summary>
        /// For each invoice with PymtAmount above 0, reads its unpaid_invoice rows and inserts one
        /// post_client_payments row per match, and all rows share one control number. Invoices with
        /// no positive amount or no matching row are skipped without error. Returns true only when
        /// the control-file update succeeds and no insert failed.
        /// </summary>
        private bool ApplyPymtByInvoice(Dictionary<int, string> pymtOrder, out string msg)
        {
            string sqlStmt = "";
            string sqlStmt1 = "";
            decimal outstandingBalance = 0;
            decimal feesPaid = 0;
            decimal retainersPaid = 0;
            decimal hardCostsPaid = 0;
            decimal softCostsPaid = 0;
            decimal totalPaid = 0;
            decimal taxesPaid = 0;
            decimal lateChargesPaid = 0;
            // Fraction of the fees column that the payment covers. It scales each timekeeper's
            // UNPAID_AMOUNT into that slot's fee amount, and 1 means fees are paid in full.
            decimal percent = 1;
            int rowCount = 0;
            bool isValid = false;
            bool insertFailed = false;
            // Filled only for rows that still carry a retainer amount after allocation. It is
            // compared against each timekeeper slot.
            string resAttorney = "";

            AMClass amClass = new AMClass(sendGridInfo);
            amClass.SetConnString(ConnString);
            amClass.SetConnSchemaString(ConnSchema);
            DataAccessLayer dal = new DataAccessLayer(ConnString, ConnSchema);
            // The control number is fetched once per call, so every row for this payment carries
            // the same number. The same value is later written to the financial control file.
            int controlNo = amClass.GetNextControlNumber("CP", out msg);
            // Every row is deposited to this account. The msg from this call is overwritten by
            // later calls.
            string depositAccount = amClass.GetDefaultOperatingAccount(out msg);
            bool bln = false;
            Dictionary<string, object> pkPair = new Dictionary<string, object>();
            sqlStmt = "INSERT INTO  post_client_payments ";
            try
            {
                foreach (Invoice inv in Invoices)
                {
                    // Cleared for each invoice so that only the current invoice number is bound to
                    // the :InvoiceNumber parameter.
                    pkPair.Clear();
                    if (inv.PymtAmount > 0)
                    {
                        sqlStmt1 = "SELECT * FROM  unpaid_invoice  WHERE  invoice_number  = :InvoiceNumber";
                        pkPair.Add("InvoiceNumber", inv.InvoiceNumber);
                        // More than one row for the same invoice number produces one inserted row
                        // per record.
                        List<DataAccessLayer.Row> data = dal.GetRecords(sqlStmt1, pkPair, out msg);
                        if (data.Count > 0)
                        {
                            foreach (DataAccessLayer.Row row in data)
                            {

                                rowCount = rowCount + 1;
                                // decimal.Parse uses the current culture and throws
                                // FormatException on empty or non-numeric text. A malformed amount
                                // therefore aborts the whole call through the catch below.
                                feesPaid = decimal.Parse(row.fields["FEES_UNPAID"].Val);
                                retainersPaid = decimal.Parse(row.fields["RETAINER_UNPAID"].Val);
                                hardCostsPaid = decimal.Parse(row.fields["HARD_COSTS_UNPAID"].Val);
                                softCostsPaid = decimal.Parse(row.fields["SOFT_COSTS_UNPAID"].Val);
                                taxesPaid = decimal.Parse(row.fields["TAXES_UNPAID"].Val);
                                lateChargesPaid = decimal.Parse(row.fields["LATE_CHARGES_UNPAID"].Val);
                                // Never changed from 0. It is written as "Prior Balance On
                                // Invoice", and its type is borrowed for "Prior Balance Paid".
                                decimal pbalancePaid = 0;
                                // Reset for each row so that a partial fees payment on one row
                                // does not scale the timekeeper amounts of the next row.
                                percent = 1;
                                // The retainer is left out of this sum. The comparison below
                                // therefore checks the payment against fees, costs, taxes and late
                                // charges only, and the retainer gets only what remains
                                // afterwards.
                                outstandingBalance = feesPaid + hardCostsPaid + softCostsPaid + taxesPaid + lateChargesPaid;

                                // A new dictionary is made for each row because Dictionary.Add
                                // throws ArgumentException on a duplicate key.
                                Dictionary<string, DataAccessLayer.SaveField> valuesPairs = new Dictionary<string, DataAccessLayer.SaveField>();

                                DataAccessLayer.SaveField oPymtType = new DataAccessLayer.SaveField();
                                //save Payment date
                                oPymtType.Type = PymtDate.GetType();
                                oPymtType.Val = PymtDate;
                                valuesPairs.Add("Payment Date", oPymtType);

                                //save Deposit gl account
                                DataAccessLayer.SaveField oPymtType1 = new DataAccessLayer.SaveField();
                                oPymtType1.Type = depositAccount.GetType();
                                oPymtType1.Val = depositAccount;
                                valuesPairs.Add("Deposit GL Account", oPymtType1);

                                //save invoice number

                                DataAccessLayer.SaveField oPymtType2 = new DataAccessLayer.SaveField();
                                // The column's type comes from the runtime type of the invoice
                                // number, and its value is written as is.
                                oPymtType2.Type = inv.InvoiceNumber.GetType();
                                oPymtType2.Val = inv.InvoiceNumber;
                                valuesPairs.Add("Invoice Number", oPymtType2);

                                DataAccessLayer.SaveField oPymtType3 = new DataAccessLayer.SaveField();
                                oPymtType3.Type = ClientNumber.GetType();
                                oPymtType3.Val = ClientNumber;
                                valuesPairs.Add("Client Number", oPymtType3);

                                DataAccessLayer.SaveField oPymtType4 = new DataAccessLayer.SaveField();
                                oPymtType4.Type = MatterNumber.GetType();
                                oPymtType4.Val = MatterNumber;
                                valuesPairs.Add("Matter Number", oPymtType4);

                                DataAccessLayer.SaveField oPymtType5 = new DataAccessLayer.SaveField();
                                // The literals in this and the following fields are written
                                // unchanged to every row, and ApplyPymtByFIFO writes the same
                                // ones.
                                oPymtType5.Type = "Pymt via Client Portal".GetType();
                                oPymtType5.Val = "Pymt via Client Portal";
                                valuesPairs.Add("Description", oPymtType5);

                                DataAccessLayer.SaveField oPymtType6 = new DataAccessLayer.SaveField();
                                oPymtType6.Type = "F".GetType();
                                oPymtType6.Val = "F";
                                valuesPairs.Add("UseCC", oPymtType6);

                                DataAccessLayer.SaveField oPymtType7 = new DataAccessLayer.SaveField();
                                oPymtType7.Type = false.GetType();
                                oPymtType7.Val = false;
                                valuesPairs.Add("Payment On Account", oPymtType7);

                                DataAccessLayer.SaveField oPymtType8 = new DataAccessLayer.SaveField();
                                oPymtType8.Type = 0.GetType();
                                oPymtType8.Val = 0;
                                valuesPairs.Add("VATType", oPymtType8);

                                // One zero-valued SaveField instance serves under this key and the
                                // two trust keys below, so every one of them records 0.
                                valuesPairs.Add("Scheduled Flat Fee Paid", oPymtType8);

                                valuesPairs.Add("Trust Control Number", oPymtType8);
                                valuesPairs.Add("Trust Retainer Paid", oPymtType8);

                                DataAccessLayer.SaveField oPymtType9 = new DataAccessLayer.SaveField();
                                oPymtType9.Type = "*".GetType();
                                oPymtType9.Val = "*";
                                valuesPairs.Add("Review", oPymtType9);

                                DataAccessLayer.SaveField oPymtType10 = new DataAccessLayer.SaveField();
                                oPymtType10.Type = controlNo.GetType();
                                oPymtType10.Val = controlNo;
                                // The shared control number obtained before the loop.
                                valuesPairs.Add("Control Number", oPymtType10);

                                DataAccessLayer.SaveField oPymtType11 = new DataAccessLayer.SaveField();
                                oPymtType11.Type = pbalancePaid.GetType();
                                oPymtType11.Val = pbalancePaid;
                                valuesPairs.Add("Prior Balance On Invoice", oPymtType11);

                                DataAccessLayer.SaveField oAdjustPB = new DataAccessLayer.SaveField();
                                oAdjustPB.Type = bln.GetType();
                                oAdjustPB.Val = bln;
                                valuesPairs.Add("AdjustPBOnInvoices", oAdjustPB);

                                //apply the payment to different columns
                                //if payment amount is less than or equeal to outstanding balance
                                if (inv.PymtAmount <= outstandingBalance)
                                {
                                    // totalPaid tracks how much of this invoice's amount is still
                                    // unassigned as categories are visited.
                                    totalPaid = inv.PymtAmount;
                                    // Worked example: order FEES then HARD COSTS, fees 100, hard
                                    // costs 50, payment 120. FEES takes 100 and leaves 20. HARD
                                    // COSTS is only partly covered, so hardCostsPaid becomes 20
                                    // and totalPaid becomes 0.
                                    foreach (KeyValuePair<int, string> st in pymtOrder)
                                    {
                                        switch (st.Value.Trim().ToUpper())
                                        {
                                            case "FEES":
                                                // Full cover subtracts the column and keeps percent
                                                // at 1. Partial cover records the remainder and sets
                                                // percent to the ratio. Example: 60 against fees of
                                                // 100 gives percent 0.6, feesPaid 60 and totalPaid
                                                // 0.
                                                if (feesPaid > 0 && totalPaid > 0)
                                                {
                                                    if (totalPaid >= feesPaid)
                                                    {
                                                        totalPaid = totalPaid - feesPaid;
                                                        percent = 1;
                                                    }
                                                    else
                                                    {
                                                        percent = totalPaid / feesPaid;
                                                        feesPaid = totalPaid;
                                                        totalPaid = 0;
                                                    }

                                                }
                                                else
                                                {
                                                    // Once the amount is used up, a later category that
                                                    // still has a balance is set to 0 so the row records
                                                    // nothing paid there. For fees, percent also becomes
                                                    // 0, so every timekeeper slot computes 0.
                                                    if (feesPaid > 0 && totalPaid == 0)
                                                    {
                                                        feesPaid = 0;
                                                        percent = 0;
                                                    }
                                                }
                                                break;
                                            // The cost, late-charge and tax cases follow the fees
                                            // pattern without touching percent. Only fees scale
                                            // the timekeeper amounts.
                                            case "HARD COSTS":
                                                if (hardCostsPaid > 0 && totalPaid > 0)
                                                {
                                                    if (totalPaid >= hardCostsPaid)
                                                        totalPaid = totalPaid - hardCostsPaid;
                                                    else
                                                    {
                                                        hardCostsPaid = totalPaid;
                                                        totalPaid = 0;
                                                    }

                                                }
                                                else
                                                {
                                                    if (hardCostsPaid > 0 && totalPaid == 0)
                                                        hardCostsPaid = 0;

                                                }
                                                break;
                                            case "SOFT COSTS":
                                                if (softCostsPaid > 0 && totalPaid > 0)
                                                {
                                                    if (totalPaid >= softCostsPaid)
                                                        totalPaid = totalPaid - softCostsPaid;
                                                    else
                                                    {
                                                        softCostsPaid = totalPaid;
                                                        totalPaid = 0;
                                                    }
                                                }
                                                else
                                                {
                                                    if (softCostsPaid > 0 && totalPaid == 0)
                                                        softCostsPaid = 0;

                                                }
                                                break;
                                            case "LATE CHARGES":
                                                if (lateChargesPaid > 0 && totalPaid > 0)
                                                {
                                                    if (totalPaid >= lateChargesPaid)
                                                        totalPaid = totalPaid - lateChargesPaid;
                                                    else
                                                    {
                                                        lateChargesPaid = totalPaid;
                                                        totalPaid = 0;
                                                    }
                                                }
                                                else
                                                {
                                                    if (lateChargesPaid > 0 && totalPaid == 0)
                                                        lateChargesPaid = 0;
                                                }
                                                break;
                                            case "TAXES":
                                                if (taxesPaid > 0 && totalPaid > 0)
                                                {
                                                    // This test is strictly greater, so an exact match
                                                    // takes the else branch. That keeps taxesPaid and
                                                    // sets totalPaid to 0, the same result as
                                                    // subtracting.
                                                    if (totalPaid > taxesPaid)
                                                    {
                                                        totalPaid = totalPaid - taxesPaid;
                                                    }
                                                    else
                                                    {
                                                        taxesPaid = totalPaid;
                                                        totalPaid = 0;
                                                    }
                                                }
                                                else
                                                {
                                                    if (taxesPaid > 0 && totalPaid == 0)
                                                        taxesPaid = 0;
                                                }
                                                break;
                                        }
                                    }

                                    // The retainer is settled after the ordered categories. If
                                    // pymtOrder lists all five categories, totalPaid is already 0
                                    // here, because the payment did not exceed their sum, and any
                                    // retainer is zeroed. A remainder reaches the retainer only
                                    // when some category is not listed.
                                    if (retainersPaid > 0 && totalPaid > 0)
                                    {
                                        // As with taxes, an exact match falls to the else branch
                                        // with the same result.
                                        if (totalPaid > retainersPaid)
                                        {
                                            totalPaid = totalPaid - retainersPaid;
                                        }
                                        else
                                        {
                                            retainersPaid = totalPaid;
                                            totalPaid = 0;
                                        }

                                    }
                                    else
                                    {
                                        if (retainersPaid > 0 && totalPaid == 0)
                                            retainersPaid = 0;
                                    }
                                }
                                //in case the retainers column has some amount
                                //we need to add that amount to a specific responsible attorney
                                //which makes it unique
                                //this will apply to all payments against an invoice
                                if (retainersPaid > 0)
                                {
                                    //first get the responsible attorney of this matter
                                    resAttorney = amClass.GetResponsibleAttorney(MatterNumber, out msg);
                                }
                                DataAccessLayer.SaveField oPymtType12 = new DataAccessLayer.SaveField();
                                oPymtType12.Type = pbalancePaid.GetType();
                                oPymtType12.Val = 0;
                                // Always 0 on this path, since no prior balance is applied to
                                // individual invoices here.
                                valuesPairs.Add("Prior Balance Paid", oPymtType12);

                                DataAccessLayer.SaveField oPymtType13 = new DataAccessLayer.SaveField();
                                oPymtType13.Type = feesPaid.GetType();
                                oPymtType13.Val = feesPaid;
                                // The column totals are added before feesPaid is reused below as a
                                // working variable for each timekeeper's share.
                                valuesPairs.Add("Fees Paid", oPymtType13);

                                DataAccessLayer.SaveField oPymtType14 = new DataAccessLayer.SaveField();
                                oPymtType14.Type = hardCostsPaid.GetType();
                                oPymtType14.Val = hardCostsPaid;
                                valuesPairs.Add("Hard Costs Paid", oPymtType14);

                                DataAccessLayer.SaveField oPymtType15 = new DataAccessLayer.SaveField();
                                oPymtType15.Type = softCostsPaid.GetType();
                                oPymtType15.Val = softCostsPaid;
                                valuesPairs.Add("Soft Costs Paid", oPymtType15);
                                DataAccessLayer.SaveField oPymtType16 = new DataAccessLayer.SaveField();
                                oPymtType16.Type = taxesPaid.GetType();
                                oPymtType16.Val = taxesPaid;
                                valuesPairs.Add("Taxes Paid", oPymtType16);
                                DataAccessLayer.SaveField oPymtType17 = new DataAccessLayer.SaveField();
                                oPymtType17.Type = lateChargesPaid.GetType();
                                oPymtType17.Val = lateChargesPaid;
                                valuesPairs.Add("Late Charges Paid", oPymtType17);
                                DataAccessLayer.SaveField oPymtType18 = new DataAccessLayer.SaveField();
                                oPymtType18.Type = retainersPaid.GetType();
                                oPymtType18.Val = retainersPaid;
                                valuesPairs.Add("Retainer Paid", oPymtType18);

                                DataAccessLayer.SaveField oPymtType19 = new DataAccessLayer.SaveField();
                                // The slot's type is taken from the raw field value, while the
                                // stored value is trimmed. The trimmed value is what the retainer
                                // comparison uses.
                                oPymtType19.Type = row.fields["TIMEKEEPER_1"].Val.GetType();
                                oPymtType19.Val = row.fields["TIMEKEEPER_1"].Val.Trim();
                                valuesPairs.Add("Fee Dist Atty 1", oPymtType19);
                                DataAccessLayer.SaveField oPymtType20 = new DataAccessLayer.SaveField();
                                //save the fee percentage (UNPAID_AMOUNT_1) multiplied by $ applied to fees  & store the value in Fee_Amount_1
                                feesPaid = Math.Round(Decimal.Parse(row.fields["UNPAID_AMOUNT_1"].Val.ToString()) * percent, 2);
                                // The retainer goes to the first slot whose timekeeper equals the
                                // responsible attorney, ignoring case. It is then zeroed so that
                                // no later slot receives it again. The slot side is trimmed but
                                // resAttorney is not. If no slot matches, the retainer appears
                                // only under "Retainer Paid".
                                if (retainersPaid > 0 && resAttorney.ToUpper() == oPymtType19.Val.ToString().ToUpper())
                                {
                                    feesPaid = feesPaid + retainersPaid;
                                    retainersPaid = 0;
                                }
                                oPymtType20.Type = feesPaid.GetType();
                                oPymtType20.Val = feesPaid;
                                valuesPairs.Add("Fee Amount 1", oPymtType20);

                                DataAccessLayer.SaveField oPymtType188 = new DataAccessLayer.SaveField();
                                // Slots 2 through 10 repeat slot 1: the trimmed timekeeper, the
                                // scaled and rounded UNPAID_AMOUNT, and the retainer added to the
                                // first matching slot only.
                                oPymtType188.Type = row.fields["TIMEKEEPER_2"].Val.GetType();
                                oPymtType188.Val = row.fields["TIMEKEEPER_2"].Val.Trim();
                                valuesPairs.Add("Fee Dist Atty 2", oPymtType188);
                                DataAccessLayer.SaveField oPymtType200 = new DataAccessLayer.SaveField();
                                //save the fee percentage (UNPAID_AMOUNT_2) multiplied by $ applied to fees & store the value in Fee_Amount_2
                                feesPaid = Math.Round(Decimal.Parse(row.fields["UNPAID_AMOUNT_2"].Val.ToString()) * percent, 2);
                                if (retainersPaid > 0 && resAttorney.ToUpper() == oPymtType188.Val.ToString().ToUpper())
                                {
                                    feesPaid = feesPaid + retainersPaid;
                                    retainersPaid = 0;
                                }
                                oPymtType200.Type = feesPaid.GetType();
                                oPymtType200.Val = feesPaid;
                                valuesPairs.Add("Fee Amount 2", oPymtType200);

                                DataAccessLayer.SaveField oPymtType21 = new DataAccessLayer.SaveField();
                                oPymtType21.Type = row.fields["TIMEKEEPER_3"].Val.GetType();
                                oPymtType21.Val = row.fields["TIMEKEEPER_3"].Val.Trim();
                                valuesPairs.Add("Fee Dist Atty 3", oPymtType21);
                                DataAccessLayer.SaveField oPymtType22 = new DataAccessLayer.SaveField();
                                //save the fee percentage (UNPAID_AMOUNT_3) multiplied by $ applied to fees & store the value in Fee_Amount_3
                                feesPaid = Math.Round(Decimal.Parse(row.fields["UNPAID_AMOUNT_3"].Val.ToString()) * percent, 2);
                                if (retainersPaid > 0 && resAttorney.ToUpper() == oPymtType21.Val.ToString().ToUpper())
                                {
                                    feesPaid = feesPaid + retainersPaid;
                                    retainersPaid = 0;
                                }
                                oPymtType22.Type = feesPaid.GetType();
                                oPymtType22.Val = feesPaid;
                                valuesPairs.Add("Fee Amount 3", oPymtType22);

                                DataAccessLayer.SaveField oPymtType23 = new DataAccessLayer.SaveField();
                                oPymtType23.Type = row.fields["TIMEKEEPER_4"].Val.GetType();
                                oPymtType23.Val = row.fields["TIMEKEEPER_4"].Val.Trim();
                                valuesPairs.Add("Fee Dist Atty 4", oPymtType23);
                                DataAccessLayer.SaveField oPymtType24 = new DataAccessLayer.SaveField();
                                //save the fee percentage (UNPAID_AMOUNT_4) multiplied by $ applied to fees & store the value in Fee_Amount_4
                                feesPaid = Math.Round(Decimal.Parse(row.fields["UNPAID_AMOUNT_4"].Val.ToString()) * percent, 2);
                                if (retainersPaid > 0 && resAttorney.ToUpper() == oPymtType23.Val.ToString().ToUpper())
                                {
                                    feesPaid = feesPaid + retainersPaid;
                                    retainersPaid = 0;
                                }
                                oPymtType24.Type = feesPaid.GetType();
                                oPymtType24.Val = feesPaid;
                                valuesPairs.Add("Fee Amount 4", oPymtType24);

                                DataAccessLayer.SaveField oPymtType25 = new DataAccessLayer.SaveField();
                                oPymtType25.Type = row.fields["TIMEKEEPER_5"].Val.GetType();
                                oPymtType25.Val = row.fields["TIMEKEEPER_5"].Val.Trim();
                                valuesPairs.Add("Fee Dist Atty 5", oPymtType25);
                                DataAccessLayer.SaveField oPymtType26 = new DataAccessLayer.SaveField();
                                //save the fee percentage (UNPAID_AMOUNT_5) multiplied by $ applied to fees & store the value in Fee_Amount_5
                                feesPaid = Math.Round(Decimal.Parse(row.fields["UNPAID_AMOUNT_5"].Val.ToString()) * percent, 2);
                                if (retainersPaid > 0 && resAttorney.ToUpper() == oPymtType25.Val.ToString().ToUpper())
                                {
                                    feesPaid = feesPaid + retainersPaid;
                                    retainersPaid = 0;
                                }
                                oPymtType26.Type = feesPaid.GetType();
                                oPymtType26.Val = feesPaid;
                                valuesPairs.Add("Fee Amount 5", oPymtType26);

                                DataAccessLayer.SaveField oPymtType27 = new DataAccessLayer.SaveField();
                                oPymtType27.Type = row.fields["TIMEKEEPER_6"].Val.GetType();
                                oPymtType27.Val = row.fields["TIMEKEEPER_6"].Val.Trim();
                                valuesPairs.Add("Fee Dist Atty_6", oPymtType27);
                                DataAccessLayer.SaveField oPymtType28 = new DataAccessLayer.SaveField();
                                //save the fee percentage (UNPAID_AMOUNT_6) multiplied by $ applied to fees & store the value in Fee_Amount_6
                                feesPaid = Math.Round(Decimal.Parse(row.fields["UNPAID_AMOUNT_6"].Val.ToString()) * percent, 2);
                                if (retainersPaid > 0 && resAttorney.ToUpper() == oPymtType27.Val.ToString().ToUpper())
                                {
                                    feesPaid = feesPaid + retainersPaid;
                                    retainersPaid = 0;
                                }
                                oPymtType28.Type = feesPaid.GetType();
                                oPymtType28.Val = feesPaid;
                                valuesPairs.Add("Fee Amount 6", oPymtType28);

                                DataAccessLayer.SaveField oPymtType29 = new DataAccessLayer.SaveField();
                                oPymtType29.Type = row.fields["TIMEKEEPER_7"].Val.GetType();
                                oPymtType29.Val = row.fields["TIMEKEEPER_7"].Val.Trim();
                                valuesPairs.Add("Fee Dist Atty 7", oPymtType29);
                                DataAccessLayer.SaveField oPymtType30 = new DataAccessLayer.SaveField();
                                //save the fee percentage (UNPAID_AMOUNT_7) multiplied by $ applied to fees & store the value in Fee_Amount_7
                                feesPaid = Math.Round(Decimal.Parse(row.fields["UNPAID_AMOUNT_7"].Val.ToString()) * percent, 2);
                                if (retainersPaid > 0 && resAttorney.ToUpper() == oPymtType29.Val.ToString().ToUpper())
                                {
                                    feesPaid = feesPaid + retainersPaid;
                                    retainersPaid = 0;
                                }
                                oPymtType30.Type = feesPaid.GetType();
                                oPymtType30.Val = feesPaid;
                                valuesPairs.Add("Fee Amount 7", oPymtType30);

                                DataAccessLayer.SaveField oPymtType31 = new DataAccessLayer.SaveField();
                                oPymtType31.Type = row.fields["TIMEKEEPER_8"].Val.GetType();
                                oPymtType31.Val = row.fields["TIMEKEEPER_8"].Val.Trim();
                                valuesPairs.Add("Fee Dist Atty 8", oPymtType31);
                                DataAccessLayer.SaveField oPymtType32 = new DataAccessLayer.SaveField();
                                //save the fee percentage (UNPAID_AMOUNT_8) multiplied by $ applied to fees & store the value in Fee_Amount_8
                                feesPaid = Math.Round(Decimal.Parse(row.fields["UNPAID_AMOUNT_8"].Val.ToString()) * percent, 2);
                                if (retainersPaid > 0 && resAttorney.ToUpper() == oPymtType31.Val.ToString().ToUpper())
                                {
                                    feesPaid = feesPaid + retainersPaid;
                                    retainersPaid = 0;
                                }
                                oPymtType32.Type = feesPaid.GetType();
                                oPymtType32.Val = feesPaid;
                                valuesPairs.Add("Fee Amount 8", oPymtType32);

                                DataAccessLayer.SaveField oPymtType33 = new DataAccessLayer.SaveField();
                                oPymtType33.Type = row.fields["TIMEKEEPER_9"].Val.GetType();
                                oPymtType33.Val = row.fields["TIMEKEEPER_9"].Val.Trim();
                                valuesPairs.Add("Fee Dist Atty 9", oPymtType33);
                                DataAccessLayer.SaveField oPymtType34 = new DataAccessLayer.SaveField();
                                //save the fee percentage (UNPAID_AMOUNT_9) multiplied by $ applied to fees & store the value in Fee_Amount_9
                                feesPaid = Math.Round(Decimal.Parse(row.fields["UNPAID_AMOUNT_9"].Val.ToString()) * percent, 2);
                                if (retainersPaid > 0 && resAttorney.ToUpper() == oPymtType33.Val.ToString().ToUpper())
                                {
                                    feesPaid = feesPaid + retainersPaid;
                                    retainersPaid = 0;
                                }
                                oPymtType34.Type = feesPaid.GetType();
                                oPymtType34.Val = feesPaid;
                                valuesPairs.Add("Fee Amount 9", oPymtType34);

                                DataAccessLayer.SaveField oPymtType35 = new DataAccessLayer.SaveField();
                                oPymtType35.Type = row.fields["TIMEKEEPER_10"].Val.GetType();
                                oPymtType35.Val = row.fields["TIMEKEEPER_10"].Val.Trim();
                                valuesPairs.Add("Fee Dist Atty 10", oPymtType35);
                                DataAccessLayer.SaveField oPymtType36 = new DataAccessLayer.SaveField();
                                //save the fee percentage (UNPAID_AMOUNT_10) multiplied by $ applied to fees & store the value in Fee_Amount_10
                                feesPaid = Math.Round(Decimal.Parse(row.fields["UNPAID_AMOUNT_10"].Val.ToString()) * percent, 2);
                                if (retainersPaid > 0 && resAttorney.ToUpper() == oPymtType35.Val.ToString().ToUpper())
                                {
                                    feesPaid = feesPaid + retainersPaid;
                                    retainersPaid = 0;
                                }
                                oPymtType36.Type = feesPaid.GetType();
                                oPymtType36.Val = feesPaid;
                                valuesPairs.Add("Fee Amount 10", oPymtType36);

                                // The transaction id links every row back to the same portal
                                // payment.
                                DataAccessLayer.SaveField sfAPXTransactionId = new DataAccessLayer.SaveField();
                                sfAPXTransactionId.Type = APXTransactionId.GetType();
                                sfAPXTransactionId.Val = APXTransactionId;
                                valuesPairs.Add("APX Transaction Id", sfAPXTransactionId);

                                DataAccessLayer.SaveField oSurchargeFeeAmount = new DataAccessLayer.SaveField();
                                oSurchargeFeeAmount.Type = SurchargeFee.GetType();
                                oSurchargeFeeAmount.Val = SurchargeFee;
                                // Each row for this payment carries the full surcharge, not a
                                // share of it.
                                valuesPairs.Add("cc_surcharge", oSurchargeFeeAmount);

                                // A failed insert sets the flag and breaks out of this invoice's
                                // row loop only. The outer loop still goes on to the remaining
                                // invoices, so rows already inserted stay in place.
                                if (!dal.InsertRecordAsObjects(sqlStmt, valuesPairs, out msg, "unique_identifier"))
                                { insertFailed = true; break; }
                            }
                        }
                    }
                }
                //update the financial control file
                if (UpdateFinancialControlFile(controlNo, out msg))
                    isValid = true;
                // A failed insert overrides a successful control-file update, and a fixed message
                // replaces the data layer's text.
                if (insertFailed)
                {
                    msg = "Error happened in inserting client payment";
                    isValid = false;
                }
            }
            catch (Exception ex)
            {
                // The message is prefixed and the exception is rethrown, so Insert's own catch
                // sees it next.
                msg = "error:" + msg + " : " + ex.Message;
                isValid = false;
                throw;

            }

            return isValid;
        }

        /// <summary>
        /// Stores controlNumber in last_client_payment_control_number_used. It passes an empty
        /// condition and an empty key set, so which rows are changed depends on
        /// UpdateRecordAsObject. Returns that call's result, and msg holds its message.
        /// </summary>
        private bool UpdateFinancialControlFile(int controlNumber, out string msg)
        {
            msg = "";
            bool isOk = false;
            string sqlStmt = "UPDATE  financial_control_file  ";
            DataAccessLayer dal = new DataAccessLayer(ConnString, ConnSchema);
            Dictionary<string, object> pkPair = new Dictionary<string, object>();
            Dictionary<string, DataAccessLayer.SaveField> valPair = new Dictionary<string, DataAccessLayer.SaveField>();
            DataAccessLayer.SaveField oControlNoType = new DataAccessLayer.SaveField();
            oControlNoType.Type = controlNumber.GetType();
            oControlNoType.Val = controlNumber;
            valPair.Add("last_client_payment_control_number_used", oControlNoType);

            if (dal.UpdateRecordAsObject(sqlStmt, "", valPair, pkPair, out msg))
                isOk = true;
            return isOk;
        }
        /// <summary>
        /// Inserts a single matter-level row with invoice number 0, splitting PymtAmount across the
        /// matter's balance-due categories in payment order. Returns true once the insert succeeds.
        /// A later failure to update the control file only changes msg.
        /// </summary>
        private bool ApplyPymtByFIFO(Dictionary<int, string> pymtOrder, out string msg)
        {
            string sqlStmt = "";
            decimal outstandingBalance = 0;
            decimal feesPaid = 0;
            decimal hardCostsPaid = 0;
            decimal softCostsPaid = 0;
            decimal totalPaid = 0;
            decimal taxesPaid = 0;
            decimal lateChargesPaid = 0;
            bool isValid = false;
            string resAttorney = "";
            try
            {
                AMClass amClass = new AMClass(sendGridInfo);
                amClass.SetConnString(ConnString);
                amClass.SetConnSchemaString(ConnSchema);
                DataAccessLayer dal = new DataAccessLayer(ConnString, ConnSchema);
                // The control number, deposit account and responsible attorney are fetched up
                // front. Each call overwrites msg, and the line after sqlStmt clears it, so their
                // messages are dropped.
                int controlNo = amClass.GetNextControlNumber("CP", out msg);
                string depositAccount = amClass.GetDefaultOperatingAccount(out msg);
                resAttorney = amClass.GetResponsibleAttorney(MatterNumber, out msg);
                sqlStmt = "INSERT INTO  post_client_payments ";
                msg = "";
                totalPaid = PymtAmount;
                //read client balance due
                Dictionary<string, decimal> balance = new Dictionary<string, decimal>();
                // Balance-due keys are trimmed and upper-cased. Each of the five letters in the
                // switch fills one category, any other key is ignored, and a missing key leaves
                // its category at 0. The balance has no retainer entry, so this path records
                // "Retainer Paid" as 0.
                balance = amClass.GetMatterBalanceDue(MatterNumber, out msg);
                foreach (KeyValuePair<string, decimal> st1 in balance)
                {
                    switch (st1.Key.Trim().ToUpper())
                    {
                        case "F":
                            feesPaid = st1.Value;
                            break;
                        case "H":
                            hardCostsPaid = st1.Value;
                            break;
                        case "S":
                            softCostsPaid = st1.Value;
                            break;
                        case "L":
                            lateChargesPaid = st1.Value;
                            break;
                        case "T":
                            taxesPaid = st1.Value;
                            break;
                    }

                }


                // Same allocation as the per-invoice path, but with no percent and no prior check
                // against the total. Example: fees 100, taxes 10, payment 150, order FEES then
                // TAXES gives a row with 100 and 10. The remaining 40 stays in totalPaid and is
                // not written to any field.
                foreach (KeyValuePair<int, string> st in pymtOrder)
                {
                    switch (st.Value.Trim().ToUpper())
                    {
                        case "FEES":
                            if (feesPaid > 0 && totalPaid > 0)
                            {
                                if (totalPaid >= feesPaid)
                                    totalPaid = totalPaid - feesPaid;
                                else
                                {
                                    feesPaid = totalPaid;
                                    totalPaid = 0;
                                }

                            }
                            else
                            {
                                if (feesPaid > 0 && totalPaid == 0)
                                    feesPaid = 0;
                            }
                            break;
                        case "HARD COSTS":
                            if (hardCostsPaid > 0 && totalPaid > 0)
                            {
                                if (totalPaid >= hardCostsPaid)
                                    totalPaid = totalPaid - hardCostsPaid;
                                else
                                {
                                    hardCostsPaid = totalPaid;
                                    totalPaid = 0;
                                }

                            }
                            else
                            {
                                if (hardCostsPaid > 0 && totalPaid == 0)
                                    hardCostsPaid = 0;

                            }
                            break;
                        case "SOFT COSTS":
                            if (softCostsPaid > 0 && totalPaid > 0)
                            {
                                if (totalPaid >= softCostsPaid)
                                    totalPaid = totalPaid - softCostsPaid;
                                else
                                {
                                    softCostsPaid = totalPaid;
                                    totalPaid = 0;
                                }
                            }
                            else
                            {
                                if (softCostsPaid > 0 && totalPaid == 0)
                                    softCostsPaid = 0;

                            }
                            break;
                        case "LATE CHARGES":
                            if (lateChargesPaid > 0 && totalPaid > 0)
                            {
                                if (totalPaid >= lateChargesPaid)
                                    totalPaid = totalPaid - lateChargesPaid;
                                else
                                {
                                    lateChargesPaid = totalPaid;
                                    totalPaid = 0;
                                }
                            }
                            else
                            {
                                if (lateChargesPaid > 0 && totalPaid == 0)
                                    lateChargesPaid = 0;
                            }
                            break;
                        case "TAXES":
                            if (taxesPaid > 0 && totalPaid > 0)
                            {
                                // As elsewhere, an exact tax match takes the else branch, which
                                // leaves the same amounts.
                                if (totalPaid > taxesPaid)
                                    totalPaid = totalPaid - taxesPaid;
                                else
                                {
                                    taxesPaid = totalPaid;
                                    totalPaid = 0;
                                }
                            }
                            else
                            {
                                if (taxesPaid > 0 && totalPaid == 0)
                                    taxesPaid = 0;
                            }
                            break;
                    }
                }

                Dictionary<string, DataAccessLayer.SaveField> valuesPairs = new Dictionary<string, DataAccessLayer.SaveField>();

                DataAccessLayer.SaveField oPymtType = new DataAccessLayer.SaveField();
                //save Payment date
                oPymtType.Type = PymtDate.GetType();
                oPymtType.Val = PymtDate;
                valuesPairs.Add("Payment Date", oPymtType);

                //save Deposit gl account
                DataAccessLayer.SaveField oPymtType1 = new DataAccessLayer.SaveField();
                oPymtType1.Type = depositAccount.GetType();
                oPymtType1.Val = depositAccount;
                valuesPairs.Add("Deposit GL Account", oPymtType1);

                //save invoice number

                DataAccessLayer.SaveField oPymtType2 = new DataAccessLayer.SaveField();
                oPymtType2.Type = 0.GetType();
                oPymtType2.Val = 0;
                // No invoice is tied to this row, so the invoice number is 0.
                valuesPairs.Add("Invoice Number", oPymtType2);

                DataAccessLayer.SaveField oPymtType3 = new DataAccessLayer.SaveField();
                oPymtType3.Type = ClientNumber.GetType();
                oPymtType3.Val = ClientNumber;
                valuesPairs.Add("Client Number", oPymtType3);

                DataAccessLayer.SaveField oPymtType4 = new DataAccessLayer.SaveField();
                oPymtType4.Type = MatterNumber.GetType();
                oPymtType4.Val = MatterNumber;
                valuesPairs.Add("Matter Number", oPymtType4);

                DataAccessLayer.SaveField oPymtType5 = new DataAccessLayer.SaveField();
                oPymtType5.Type = "Pymt via Client Portal".GetType();
                oPymtType5.Val = "Pymt via Client Portal";
                valuesPairs.Add("Description", oPymtType5);

                DataAccessLayer.SaveField oPymtType6 = new DataAccessLayer.SaveField();
                oPymtType6.Type = "F".GetType();
                oPymtType6.Val = "F";
                valuesPairs.Add("UseCC", oPymtType6);

                DataAccessLayer.SaveField oPymtType7 = new DataAccessLayer.SaveField();
                oPymtType7.Type = false.GetType();
                oPymtType7.Val = false;
                valuesPairs.Add("Payment On Account", oPymtType7);

                DataAccessLayer.SaveField oPymtType8 = new DataAccessLayer.SaveField();
                oPymtType8.Type = 0.GetType();
                oPymtType8.Val = 0;
                valuesPairs.Add("VATType", oPymtType8);

                valuesPairs.Add("Scheduled Flat Fee Paid", oPymtType8);

                valuesPairs.Add("Trust Control Number", oPymtType8);
                valuesPairs.Add("Trust Retainer Paid", oPymtType8);

                DataAccessLayer.SaveField oPymtType9 = new DataAccessLayer.SaveField();
                oPymtType9.Type = "*".GetType();
                oPymtType9.Val = "*";
                valuesPairs.Add("Review", oPymtType9);

                DataAccessLayer.SaveField oPymtType10 = new DataAccessLayer.SaveField();
                oPymtType10.Type = controlNo.GetType();
                oPymtType10.Val = controlNo;
                valuesPairs.Add("Control Number", oPymtType10);

                DataAccessLayer.SaveField oPymtType12 = new DataAccessLayer.SaveField();
                // outstandingBalance is never changed on this path, so both prior-balance keys
                // share one SaveField holding 0.
                oPymtType12.Type = outstandingBalance.GetType();
                oPymtType12.Val = outstandingBalance;
                valuesPairs.Add("Prior Balance Paid", oPymtType12);
                valuesPairs.Add("Prior Balance On Invoice", oPymtType12);

                DataAccessLayer.SaveField oPymtType20 = new DataAccessLayer.SaveField();
                oPymtType20.Type = false.GetType();
                oPymtType20.Val = false;
                valuesPairs.Add("AdjustPBOnInvoices", oPymtType20);

                DataAccessLayer.SaveField oPymtType13 = new DataAccessLayer.SaveField();
                oPymtType13.Type = feesPaid.GetType();
                oPymtType13.Val = feesPaid;
                valuesPairs.Add("Fees Paid", oPymtType13);

                DataAccessLayer.SaveField oPymtType14 = new DataAccessLayer.SaveField();
                oPymtType14.Type = hardCostsPaid.GetType();
                oPymtType14.Val = hardCostsPaid;
                valuesPairs.Add("Hard Costs Paid", oPymtType14);

                DataAccessLayer.SaveField oPymtType15 = new DataAccessLayer.SaveField();
                oPymtType15.Type = softCostsPaid.GetType();
                oPymtType15.Val = softCostsPaid;
                valuesPairs.Add("Soft Costs Paid", oPymtType15);
                DataAccessLayer.SaveField oPymtType16 = new DataAccessLayer.SaveField();
                oPymtType16.Type = taxesPaid.GetType();
                oPymtType16.Val = taxesPaid;
                valuesPairs.Add("Taxes Paid", oPymtType16);

                DataAccessLayer.SaveField oPymtType17 = new DataAccessLayer.SaveField();
                oPymtType17.Type = lateChargesPaid.GetType();
                oPymtType17.Val = lateChargesPaid;
                valuesPairs.Add("Late Charges Paid", oPymtType17);

                DataAccessLayer.SaveField oPymtType18 = new DataAccessLayer.SaveField();
                oPymtType18.Type = 0.GetType();
                oPymtType18.Val = 0;
                valuesPairs.Add("Retainer Paid", oPymtType18);

                // The whole fee allocation is credited to the responsible attorney in slot 1.
                // Slots 2 to 10 below share one empty-name SaveField and one zero-amount
                // SaveField.
                DataAccessLayer.SaveField oPymtType19 = new DataAccessLayer.SaveField();
                oPymtType19.Type = resAttorney.GetType();
                oPymtType19.Val = resAttorney.Trim();
                valuesPairs.Add("Fee Dist Atty 1", oPymtType19);
                DataAccessLayer.SaveField oPymtType21 = new DataAccessLayer.SaveField();
                oPymtType21.Type = feesPaid.GetType();
                oPymtType21.Val = feesPaid;
                valuesPairs.Add("Fee Amount 1", oPymtType21);

                DataAccessLayer.SaveField oPymtType23 = new DataAccessLayer.SaveField();
                oPymtType23.Type = "".GetType();
                oPymtType23.Val = "";
                valuesPairs.Add("Fee Dist Atty 2", oPymtType23);
                DataAccessLayer.SaveField oPymtType25 = new DataAccessLayer.SaveField();
                // feesPaid is reset only after Fees Paid and Fee Amount 1 have been built from it,
                // so those two carry the allocated fees.
                feesPaid = 0;
                oPymtType25.Type = feesPaid.GetType();
                oPymtType25.Val = feesPaid;
                valuesPairs.Add("Fee Amount 2", oPymtType25);

                valuesPairs.Add("Fee Dist Atty 3", oPymtType23);
                valuesPairs.Add("Fee Amount 3", oPymtType25);

                valuesPairs.Add("Fee Dist Atty 4", oPymtType23);
                valuesPairs.Add("Fee Amount 4", oPymtType25);

                valuesPairs.Add("Fee Dist Atty 5", oPymtType23);
                valuesPairs.Add("Fee Amount 5", oPymtType25);

                valuesPairs.Add("Fee Dist Atty 6", oPymtType23);
                valuesPairs.Add("Fee Amount 6", oPymtType25);

                valuesPairs.Add("Fee Dist Atty 7", oPymtType23);
                valuesPairs.Add("Fee Amount 7", oPymtType25);

                valuesPairs.Add("Fee Dist Atty 8", oPymtType23);
                valuesPairs.Add("Fee Amount 8", oPymtType25);

                valuesPairs.Add("Fee Dist Atty 9", oPymtType23);
                valuesPairs.Add("Fee Amount 9", oPymtType25);

                valuesPairs.Add("Fee Dist Atty 10", oPymtType23);
                valuesPairs.Add("Fee Amount 10", oPymtType25);

                DataAccessLayer.SaveField sfAPXTransactionId1 = new DataAccessLayer.SaveField();
                sfAPXTransactionId1.Type = APXTransactionId.GetType();
                sfAPXTransactionId1.Val = APXTransactionId;
                valuesPairs.Add("APX Transaction Id", sfAPXTransactionId1);

                // On insert failure, a fixed message is set and the method returns false. On
                // success, the control number is stored, and a failure there changes msg but still
                // returns true.
                if (!dal.InsertRecordAsObjects(sqlStmt, valuesPairs, out msg, "unique_identifier"))
                {
                    msg = "Error happened in inserting client payment";
                }
                else
                {
                    if (!UpdateFinancialControlFile(controlNo, out msg))
                        msg = "Error happened in updating the financial control file.";
                    isValid = true;
                }

            }
            catch (Exception ex)
            {
                // The message is replaced and the exception is rethrown to Insert, which rethrows
                // it again without sending an email.
                msg = "ERROR:" + ex.Message;
                throw;
            }

            return isValid;

        }


        /// <summary>
        /// Spreads PymtAmount over the matter's unpaid invoices in invoice-number order and appends
        /// an Invoice for each invoice that received any amount. Returns true whenever it
        /// completes. Parse or data errors throw instead of returning false.
        /// </summary>
        private bool GetUnpaidInvoiceByFIFO(Dictionary<int, string> pymtOrder, out string msg)
        {
            msg = "";
            int invNo = 0;
            DateTime invDate = DateTime.MinValue;
            decimal outstanding = 0;
            decimal feesPaid = 0;
            decimal hardCostsPaid = 0;
            decimal softCostsPaid = 0;
            decimal taxesPaid = 0;
            decimal lateChargesPaid = 0;
            // toBePaid holds the unassigned part of the payment and carries over from one invoice
            // to the next.
            decimal toBePaid = PymtAmount;
            decimal priorBalance = 0;
            decimal priorBalanceOnInvoice = 0;
            DataAccessLayer dal = new DataAccessLayer(ConnString, ConnSchema);
            // Row counter, so that only the first invoice returned has its PRIOR_BALANCE
            // considered.
            int row=1;

            // "Oldest" here means the lowest invoice_number, not the earliest BILL_DATE.
            string sqlStmt = "SELECT * FROM  unpaid_invoice  WHERE  matter_number  = :MatterNumber ORDER BY  invoice_number ";
            Dictionary<string,object> pkPair = new Dictionary<string, object>();
            pkPair.Add("MatterNumber", MatterNumber);
            List<DataAccessLayer.Row> data = dal.GetRecords(sqlStmt, pkPair, out msg);
            if (data.Count > 0)
            {
                foreach (DataAccessLayer.Row row1 in data)
                {
                    
                    // Int32.Parse and Convert.ToDateTime throw on values they cannot read, and the
                    // exception aborts the whole distribution.
                    invNo = Int32.Parse(row1.fields["INVOICE_NUMBER"].Val);
                    invDate =Convert.ToDateTime(row1.fields["BILL_DATE"].Val);
                    priorBalance = 0;
                    // Unlike ApplyPymtByInvoice, the retainer is folded into fees here, so it is
                    // paid in the FEES slot of the order.
                    feesPaid = Decimal.Parse(row1.fields["FEES_UNPAID"].Val) + Decimal.Parse(row1.fields["RETAINER_UNPAID"].Val);
                    hardCostsPaid = Decimal.Parse(row1.fields["HARD_COSTS_UNPAID"].Val);
                    softCostsPaid = Decimal.Parse(row1.fields["SOFT_COSTS_UNPAID"].Val);
                    taxesPaid = Decimal.Parse(row1.fields["TAXES_UNPAID"].Val);
                    lateChargesPaid = Decimal.Parse(row1.fields["LATE_CHARGES_UNPAID"].Val);
                    // The invoice's total unpaid amount, including the retainer through feesPaid.
                    // It is passed to the Invoice built below.
                    outstanding = feesPaid + hardCostsPaid + softCostsPaid + taxesPaid + lateChargesPaid;
                    // Reset for each row. Only the first row can supply a prior balance, and it is
                    // paid before any category.
                    priorBalanceOnInvoice = 0;
                    //if reading the oldest invoice record, apply the outstanding balance on that invoice
                    if (row == 1)
                        priorBalanceOnInvoice =Decimal.Parse(row1.fields["PRIOR_BALANCE"].Val);
                    //if we are at the oldest invoice then apply the outstanding balance
                    if (priorBalanceOnInvoice > 0)
                    {
                        //if the payment amount is greater than the outstanding balance, apply it to the outstanding
                        if (toBePaid > priorBalanceOnInvoice)
                        {
                            priorBalance = priorBalanceOnInvoice;
                            toBePaid = toBePaid - priorBalanceOnInvoice;
                        }
                        else
                        {
                            priorBalance = toBePaid;
                            toBePaid = 0;
                        }
                        
                    }
                    //if there is some amount remaining after applying the prior balance, then distribute that amont using the pymt order
                    if (toBePaid > 0)
                    { 
                        // Continuing the example: fees 80 then hard costs 50. FEES adds 80, giving
                        // 120 with 30 left. HARD COSTS adds the remaining 30, giving 150 with 0
                        // left. The invoice is recorded with 150.
                        foreach (KeyValuePair<int, string> st in pymtOrder)
                        {
                            
                            switch (st.Value.Trim().ToUpper())
                            {
                                case "FEES":
                                    if (feesPaid > 0)
                                    {
                                        if (toBePaid >= feesPaid)
                                        {
                                            priorBalance = priorBalance + feesPaid;
                                            toBePaid = toBePaid - feesPaid;
                                        }
                                        else
                                        {
                                            priorBalance = priorBalance + toBePaid;
                                            toBePaid = 0;
                                        }
                                    }

                                    break;
                                case "HARD COSTS":
                                    if (hardCostsPaid > 0)
                                    {
                                        if (toBePaid >= hardCostsPaid)
                                        {
                                            priorBalance = priorBalance + hardCostsPaid;
                                            toBePaid = toBePaid - hardCostsPaid;
                                        }
                                        else
                                        {
                                            priorBalance = priorBalance + toBePaid;
                                            toBePaid = 0;
                                        }
                                    }
                                    break;
                                case "SOFT COSTS":
                                    if (softCostsPaid > 0)
                                    {
                                        if (toBePaid >= softCostsPaid)
                                        {
                                            priorBalance = priorBalance + softCostsPaid;
                                            toBePaid = toBePaid - softCostsPaid;
                                        }
                                        else
                                        {
                                            priorBalance = priorBalance + toBePaid;
                                            toBePaid = 0;
                                        }
                                    }
                                    break;
                                case "LATE CHARGES":
                                    if (lateChargesPaid > 0)
                                    {
                                        if (toBePaid >= lateChargesPaid)
                                        {
                                            priorBalance = priorBalance + lateChargesPaid;
                                            toBePaid = toBePaid - lateChargesPaid;
                                        }
                                        else
                                        {
                                            priorBalance = priorBalance + toBePaid;
                                            toBePaid = 0;
                                        }
                                    }
                                    break;
                                // Taxes follow the same rule: add the whole balance if it is
                                // covered, otherwise add what remains and stop.
                                case "TAXES":
                                    if (taxesPaid > 0)
                                    {
                                        if (taxesPaid > 0)
                                        {
                                            if (toBePaid >= taxesPaid)
                                            {
                                                priorBalance = priorBalance + taxesPaid;
                                                toBePaid = toBePaid - taxesPaid;
                                            }
                                            else
                                            {
                                                priorBalance = priorBalance + toBePaid;
                                                toBePaid = 0;
                                            }
                                        }
                                        else
                                        {
                                            priorBalance = priorBalance + toBePaid;
                                            toBePaid = 0;
                                        }
                                    }
                                    break;
                            }
                        }
                    }
                    
                    // Only invoices that received some amount are added. Once toBePaid reaches 0,
                    // later invoices add nothing and are skipped. Any amount above the total of
                    // all invoices is not assigned to an invoice.
                    if (priorBalance > 0)
                    {
                        // The invoice number, bill date, outstanding total and the amount applied
                        // here are passed to the Invoice constructor, with null for its third and
                        // fourth arguments.
                        Invoice invoice = new Invoice(invNo, invDate, null, null, outstanding, priorBalance);
                        Invoices.Add(invoice);
                    }

                    //for next row record
                    row++;
                }
            }
            // Reaching this line always gives true, so Insert's failure branch after this call is
            // taken only by an exception path, which rethrows instead.
            return true;
        }
    }
}
