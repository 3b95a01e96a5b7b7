/*
 * Builds each statement as SQL text plus an anonymous object or model whose property names match
 * the @ placeholders, which Dapper binds when PgDatabase runs it. Nothing here opens a connection.
 * Text dates become dates in SQL through to_date or CAST, and COALESCE and NULLIF turn null or
 * empty inputs into values the columns take. The lawsysini statements are all scoped to the one
 * section constant.
 */
using APX_Service.Core.Models;
using APX_Service.DAL.Interfaces;

namespace APX_Service.PostgresProvider
{
    /// <summary>
    /// The statements over the company database tables in sql/apxservice.sql (and 013's lawsysini).
    /// Values are passed as parameters; dates that arrive as text are cast by PostgreSQL.
    /// </summary>
    public class PgSql : ISql
    {
        /// <summary>The lawsysini section that holds the service's keys (LawsysiniKeys).</summary>
        public const string LawsysiniSection = "APXService";

        /// <summary>
        /// Active requests (local status Active or PaymentFailed and Active). An empty apxVersion
        /// takes every PayNowType; dates are MM/dd/yyyy and bound the request date.
        /// </summary>
        public SqlQuery GetActivePayNowTransactions(string startDate, string endDate, string apxVersion = "")
        {
            // The SQL is assembled from optional pieces. Only "" drops a filter: a null apxVersion
            // or startDate still adds its condition, which then compares with NULL and matches no
            // row. Example: apxVersion "X" with startDate "" gives WHERE localstatus IN (1, 6) AND
            // paynowtype = @apxVersion ORDER BY id, and endDate is then not used.
            return new SqlQuery("SELECT * FROM paynowtransactions WHERE localstatus IN (1, 6)" +
                (apxVersion == "" ? "" : " AND paynowtype = @apxVersion") +
                (startDate == "" ? "" : " AND date BETWEEN to_date(@startDate, 'MM/DD/YYYY') AND to_date(@endDate, 'MM/DD/YYYY')") +
                " ORDER BY id", new { startDate, endDate, apxVersion });
        }

        /// <summary>
        /// NULLIF turns an empty paymentDate into NULL, so the cast yields a null date instead of
        /// failing on ''. Other text is parsed by PostgreSQL as a date.
        /// </summary>
        public SqlQuery UpdateSuccessfulPayNowPayment(int id, int status, string transactionHistoryId, string paymentDate)
        {
            return new SqlQuery("UPDATE paynowtransactions SET localstatus = @status, transactionhistoryid = @transactionHistoryId, " +
                "paymentdate = CAST(NULLIF(@paymentDate, '') AS date) WHERE id = @id", new { id, status, transactionHistoryId, paymentDate });
        }

        /// <summary>
        /// Unlike the overload above, this one also sets surchargefee. The other overload leaves
        /// that column as it was.
        /// </summary>
        public SqlQuery UpdateSuccessfulPayNowPayment(int id, int status, string transactionHistoryId, string paymentDate, double surchargeFee)
        {
            return new SqlQuery("UPDATE paynowtransactions SET localstatus = @status, transactionhistoryid = @transactionHistoryId, " +
                "paymentdate = CAST(NULLIF(@paymentDate, '') AS date), surchargefee = @surchargeFee WHERE id = @id",
                new { id, status, transactionHistoryId, paymentDate, surchargeFee });
        }

        /// <summary>
        /// Changes only localstatus; the history id and payment date keep their values.
        /// </summary>
        public SqlQuery UpdateStatus(int id, int status)
        {
            return new SqlQuery("UPDATE paynowtransactions SET localstatus = @status WHERE id = @id", new { id, status });
        }

        public SqlQuery GetPaymentSchedules()
        {
            return new SqlQuery("SELECT * FROM recurringpaymentschedules ORDER BY uniqueidentifier");
        }

        public SqlQuery AddPaymentSchedule(RecurringPaymentSchedule schedule)
        {
            return new SqlQuery("INSERT INTO recurringpaymentschedules (identifier, matternumber, schedulestartdate, lastpaymentdate, " +
                "numberofpayments, totalamount, paymentamount, scheduletype, dayofweek, dayofmonth, issemimonthlypayonlastdayofmonth, " +
                "month, paymentmethodid, payerid, merchantprofileid, merchantid, currencycode, emailaddress, firmcontactinitials, " +
                "firmcontactname, status, createdby, createddate, modifiedby, modifieddate) VALUES (@Identifier, @MatterNumber, " +
                "@ScheduleStartDate, @LastPaymentDate, @NumberOfPayments, @TotalAmount, @PaymentAmount, @ScheduleType, @DayOfWeek, " +
                "@DayOfMonth, @IsSemiMonthlyPayOnLastDayOfMonth, @Month, @PaymentMethodId, @PayerId, @MerchantProfileId, @MerchantId, " +
                "@CurrencyCode, @EmailAddress, @FirmContactInitials, @FirmContactName, @Status, @CreatedBy, @CreatedDate, @ModifiedBy, " +
                "@ModifiedDate)", schedule);
        }

        /// <summary>
        /// Both sides are trimmed, so " ABC " matches a stored "ABC  ". Every row that matches is
        /// updated.
        /// </summary>
        public SqlQuery UpdatePaymentScheduleStatus(string id, int status)
        {
            return new SqlQuery("UPDATE recurringpaymentschedules SET status = @status WHERE trim(identifier) = trim(@id)", new { id, status });
        }

        public SqlQuery GetRecurringPayments()
        {
            return new SqlQuery("SELECT * FROM recurringpayments ORDER BY pk");
        }

        public SqlQuery AddNewRecurringPayment(RecurringPayment recurringPayment)
        {
            // Bound by name from RecurringPayment's properties; pk is not in the column list.
            return new SqlQuery("INSERT INTO recurringpayments (scheduleidentifier, paymentmethodid, scheduledpaymentdate, paymentdate, " +
                "paymentamount, transactionhistoryid) VALUES (@ScheduleIdentifier, @PaymentMethodId, @ScheduledPaymentDate, @PaymentDate, " +
                "@PaymentAmount, @TransactionHistoryId)", recurringPayment);
        }

        /// <summary>
        /// A payment on account in post_client_payments as 013's schema holds it: the amount is
        /// paid to fees, split to the timekeeper in slot 1.
        /// </summary>
        public SqlQuery AddClientPayment(ClientPayment clientPayment)
        {
            // For text columns, COALESCE writes '' where the model holds null, and the description
            // is then cut to 60 characters. PaymentAmount fills fees_paid, and Timekeeper with
            // TimekeeperAmount fill the first distribution slot.
            return new SqlQuery("INSERT INTO post_client_payments (payment_date, deposit_gl_account, fees_paid, payment_on_account, " +
                "fee_dist_atty_1, fee_amount_1, client_number, matter_number, description, apx_transaction_id, cc_surcharge) VALUES " +
                "(CAST(@PaymentDate AS date), @DepositGLAccount, @PaymentAmount, @PaymentOnAccount, COALESCE(@Timekeeper, ''), " +
                "@TimekeeperAmount, COALESCE(@ClientNumber, ''), COALESCE(@MatterNumber, ''), LEFT(COALESCE(@Description, ''), 60), " +
                "COALESCE(@TransactionHistoryId, ''), @SurchargeFee)", clientPayment);
        }

        public SqlQuery AddTrustDeposit(TrustDeposit trustDeposit)
        {
            // No COALESCE here, unlike the client payment and card inserts, so a null property is
            // stored as NULL.
            return new SqlQuery("INSERT INTO post_trust_deposits (date, amount, description, account_number, client_number, matter_number, " +
                "fee_cost_indicator, apx_transaction_id, transaction_history_id, usecc, posting_status, cc_charge_status) VALUES " +
                "(CAST(@Date AS date), @Amount, @Description, @AccountNumber, @ClientNumber, @MatterNumber, @FeeCostIndicator, " +
                "@ApxTransactionId, @TransactionHistoryId, @UseCC, @PostingStatus, @CCChargeStatus)", trustDeposit);
        }

        /// <summary>
        /// A card transaction in ccdetail as 013's schema holds it (the payment method in
        /// apx_account_number); OrderId, TimeStamp, AVSCode and ErrorString are always empty here.
        /// </summary>
        public SqlQuery AddCCDetailTransaction(CCDetail ccDetail)
        {
            // A null matter, GL account, transaction id or payment method becomes ''.
            // InvoiceNumber is cast to text whatever its type in the model.
            return new SqlQuery("INSERT INTO ccdetail (date, charge_amount, matter_number, gl_account_number, apx_transaction_id, " +
                "apx_account_number, charge_type, response_code, response_code_text, invoice_number, reference_id, ccprocessor) VALUES " +
                "(CAST(@Date AS date), @Amount, COALESCE(@MatterNumber, ''), COALESCE(@GLAccountNumber, ''), COALESCE(@ApxTransactionId, ''), " +
                "COALESCE(@PaymentMethodId, ''), @ChargeType, @ResponseCode, @ResponseCodeText, CAST(@InvoiceNumber AS text), @ReferenceId, " +
                "@CCProcessor)", ccDetail);
        }

        /// <summary>The first system_setup row, its columns named as SystemSetup's properties.</summary>
        public SqlQuery GetSystemSetup()
        {
            // apx_token_cp is selected twice, so ApxToken and ApxnToken always read the same
            // value. cpid1 and cpid2 land in CustomerId and HardwareId, and the row with the
            // lowest pk is the one read.
            return new SqlQuery("SELECT apx_status AS ApxStatus, apxurl AS ApxUrl, apx_token_cp AS ApxToken, apx_merchant_id AS ApxMerchantId, " +
                "apx_merchant_trust_id AS ApxMerchantTrustId, apx_operating_account_number AS ApxOperatingAccountNumber, " +
                "apx_trust_account_number AS ApxTrustAccountNumber, apxn_status AS ApxnStatus, apxnurl AS ApxnUrl, " +
                "apx_token_cp AS ApxnToken, apxn_merchant_id AS ApxnMerchantId, ccprovider AS CCProvider, cpid1 AS CustomerId, " +
                "cpid2 AS HardwareId, apx_application_id AS ApplicationId, company_name AS FirmName, " +
                "operatingdepositaccount AS OperatingDepositAccount, trustdepositaccount AS TrustDepositAccount, " +
                "paynowenabled AS PayNowEnabled FROM system_setup ORDER BY pk LIMIT 1");
        }

        /// <summary>Both versions keep their token in apx_token_cp, as the desktop side (025) does.</summary>
        public SqlQuery UpdateApxToken(string apx, string token)
        {
            // There is no WHERE clause: every system_setup row gets the token, with
            // lastapxtokencpdate set to the server's current date.
            return new SqlQuery("UPDATE system_setup SET apx_token_cp = @token, lastapxtokencpdate = CURRENT_DATE", new { token });
        }

        public SqlQuery GetPayNowEnabled()
        {
            return new SqlQuery("SELECT paynowenabled FROM system_setup ORDER BY pk LIMIT 1");
        }

        public SqlQuery GetLawsysiniValue(string key)
        {
            // Several rows may share a section and key; this reads the one with the lowest pk.
            return new SqlQuery("SELECT value FROM lawsysini WHERE section = @section AND key = @key ORDER BY pk LIMIT 1",
                new { section = LawsysiniSection, key });
        }

        public SqlQuery UpdateLawsysiniValue(string key, string value)
        {
            // Updates every matching row. When no row is affected, Upsert falls through to the
            // insert.
            return new SqlQuery("UPDATE lawsysini SET value = @value WHERE section = @section AND key = @key",
                new { section = LawsysiniSection, key, value });
        }

        public SqlQuery InsertLawsysiniValue(string key, string value)
        {
            // A plain insert with no conflict check; Upsert runs it only after the update changed
            // nothing.
            return new SqlQuery("INSERT INTO lawsysini (section, key, value) VALUES (@section, @key, @value)",
                new { section = LawsysiniSection, key, value });
        }
    }
}
