/*
 * Records a credit card sale as one row in the ccdetail table. A CCTransaction is built with the
 * payment details, connection string, schema and mail settings. InsertCCTransaction then looks up
 * the default operating GL account through AMClass. It packs each value with its runtime type into
 * a dictionary keyed by column name and passes that, with an INSERT prefix, to
 * DataAccessLayer.InsertRecordAsObjects. Errors raised while the fields are built or the row is
 * inserted are caught and reported through the bool result and the out message.
 */
using System;
using System.Collections.Generic;

namespace AMFunctions
{
   public class CCTransaction
    {
        /// <summary>
        /// Mail settings, handed to the AMClass instance that InsertCCTransaction creates.
        /// </summary>
        LorraTia.AMFunctions.SendGridInfo sendGridInfo { get; set; }
        /// <summary>
        /// Sets only the mail settings, so the other properties must be assigned before
        /// InsertCCTransaction is called. A null string property makes its GetType call throw,
        /// which is caught and returns false.
        /// </summary>
        public CCTransaction(LorraTia.AMFunctions.SendGridInfo sendGridInfo)
        {
            this.sendGridInfo = sendGridInfo;
        }

        /// <summary>
        /// Copies each argument into its matching property; APXPId is not assigned to any property.
        /// </summary>
        public CCTransaction(string Client, string Matter, string AcctNumber, DateTime PymtDate, decimal PymtAmt, int InvNumber, int respCode, string RespCodeText, string APXPId, string APXTranId, string  refId, string connStr, LorraTia.AMFunctions.SendGridInfo sendGridInfo, int ccProcessor, string apxAccountNumber, string connschema)
        {
            ClientNumber = Client;
            MatterNumber = Matter;
            AccountNumber = AcctNumber;
            InvoiceNumber = InvNumber;
            Date = PymtDate;
            ChargeAmount = PymtAmt;
            ResponseCode = respCode;
            ResponseCodeText = RespCodeText;
            APXTransactionId = APXTranId;
            ConnString = connStr;
            RefId = refId;
            CCProcessor = ccProcessor;
            APXAccountNumber = apxAccountNumber;
            this.sendGridInfo = sendGridInfo;
            ConnSchema = connschema;
        }

        public string ClientNumber { get; set; }
        public string MatterNumber { get; set; }
        public string AccountNumber { get; set; }
        public DateTime Date { get; set; }
        public decimal ChargeAmount { get; set; }
        public int InvoiceNumber { get; set; }
        public int ResponseCode { get; set; }
        public string ResponseCodeText { get; set; }
        public string APXTransactionId { get; set; }
        public string RefId { get; set; }
        public int CCProcessor { get; set; }
        public string APXAccountNumber { get; set; }
        public string ConnString { get; set; }
        /// <summary>
        /// Only code in this assembly can change the schema after construction.
        /// </summary>
        public string ConnSchema { get; internal set; }



        /// <summary>
        /// Returns true only when the data access layer reports a successful insert. On failure msg
        /// holds the data access message or an "error:" text.
        /// </summary>
        public bool InsertCCTransaction(out string msg)
        {
            string sqlQuery = "";
            string connstr = "";
            bool retValue = true;
            LorraTia.AMFunctions.AMClass amf = new LorraTia.AMFunctions.AMClass(sendGridInfo);
            amf.SetConnString(ConnString);

            amf.SetConnSchemaString(ConnSchema);

            LorraTia.AMFunctions.DataAccessLayer dal = new LorraTia.AMFunctions.DataAccessLayer(ConnString, ConnSchema);
            // Runs before the try block, so an exception here is not caught. The msg it sets is
            // overwritten by the insert call, but it is kept in the catch text when a later field
            // step throws before the insert.
            string GLAccountNumber = amf.GetDefaultOperatingAccount(out msg);
            var saveFields = new Dictionary<string, LorraTia.AMFunctions.DataAccessLayer.SaveField>();

            // Only the statement prefix and table name; the column values travel separately in
            // saveFields.
            sqlQuery = "INSERT INTO  ccdetail ";

            try
            {
                // Each dictionary key is a column name paired with the value and its type.
                // Dictionary.Add throws on a repeated key, so every key added below must be
                // distinct.
                Type stype = ClientNumber.GetType();
                LorraTia.AMFunctions.DataAccessLayer.SaveField field = new LorraTia.AMFunctions.DataAccessLayer.SaveField();
                field.Type = stype;
                field.Val = ClientNumber;
                saveFields.Add("Client Number", field);

                stype = MatterNumber.GetType();
                field = new LorraTia.AMFunctions.DataAccessLayer.SaveField();
                field.Type = stype;
                field.Val = MatterNumber;
                saveFields.Add("Matter Number", field);

                stype = AccountNumber.GetType();
                field = new LorraTia.AMFunctions.DataAccessLayer.SaveField();
                field.Type = stype;
                field.Val = AccountNumber;
                saveFields.Add("Account Number", field);

                stype = Date.ToString().GetType();
                field = new LorraTia.AMFunctions.DataAccessLayer.SaveField();
                field.Type = stype;
                field.Val = Date;
                saveFields.Add("Date", field);

                stype = ChargeAmount.GetType();
                field = new LorraTia.AMFunctions.DataAccessLayer.SaveField();
                field.Type = stype;
                field.Val = ChargeAmount;
                saveFields.Add("Charge Amount", field);

                // Every row written by this method gets the fixed charge type "SALE".
                stype = "SALE".GetType();
                field = new LorraTia.AMFunctions.DataAccessLayer.SaveField();
                field.Type = stype;
                field.Val = "SALE";
                saveFields.Add("Charge Type", field);

                stype = ResponseCode.GetType();
                field = new LorraTia.AMFunctions.DataAccessLayer.SaveField();
                field.Type = stype;
                field.Val = ResponseCode;
                saveFields.Add("Response Code", field);

                stype = ResponseCodeText.GetType();
                field = new LorraTia.AMFunctions.DataAccessLayer.SaveField();
                field.Type = stype;
                field.Val = ResponseCodeText;
                saveFields.Add("Response Code Text", field);

                stype = APXTransactionId.GetType();
                field = new LorraTia.AMFunctions.DataAccessLayer.SaveField();
                field.Type = stype;
                field.Val = APXTransactionId;
                saveFields.Add("APX Transaction ID", field);

                // If the GL lookup returned null, this GetType call throws and the method returns
                // false without inserting.
                stype = GLAccountNumber.GetType();
                field = new LorraTia.AMFunctions.DataAccessLayer.SaveField();
                field.Type = stype;
                field.Val = GLAccountNumber;
                saveFields.Add("GL Account Number", field);

                stype = InvoiceNumber.GetType();
                field = new LorraTia.AMFunctions.DataAccessLayer.SaveField();
                field.Type = stype;
                field.Val = InvoiceNumber.ToString();
                saveFields.Add("Invoice Number", field);

                // A null, empty or whitespace-only RefId is stored as an empty string, so the
                // Reference ID column is always supplied. For example, "  " becomes "".
                if (!string.IsNullOrWhiteSpace(RefId))
                {
                    stype = RefId.GetType();
                    field = new LorraTia.AMFunctions.DataAccessLayer.SaveField();
                    field.Type = stype;
                    field.Val = RefId;
                    saveFields.Add("Reference ID", field);
                }
                else
                {
                    stype = "".GetType();
                    field = new LorraTia.AMFunctions.DataAccessLayer.SaveField();
                    field.Type = stype;
                    field.Val = "";
                    saveFields.Add("Reference ID", field);
                }

                stype = CCProcessor.GetType();
                field = new LorraTia.AMFunctions.DataAccessLayer.SaveField();
                field.Type = stype;
                field.Val = CCProcessor;
                saveFields.Add("CCProcessor", field);

                // The account number is cut to its first 50 characters. A 60-character value keeps
                // characters 0–49, and a 50-character value is stored unchanged.
                stype = APXAccountNumber.GetType();
                field = new LorraTia.AMFunctions.DataAccessLayer.SaveField();
                field.Type = stype;
                field.Val = (APXAccountNumber.Length > 50) ? APXAccountNumber.Substring(0, 50).ToString() : APXAccountNumber.ToString();
                saveFields.Add("APX Account Number", field);

                // Passes "unique_identifier" as the final argument alongside the prefix and
                // fields. A false result leaves the data access layer's message in msg.
                if (!dal.InsertRecordAsObjects(sqlQuery, saveFields, out msg, "unique_identifier"))
                {
                    retValue = false;
                }
            }
            catch (Exception e)
            {
                // Combines the message set so far with the exception text. For example, an empty
                // msg and the text "x" give "error: : x".
                msg = "error:" + msg + " : " + e.Message;
                retValue = false;
            }
            return retValue;
        }
    }
}
