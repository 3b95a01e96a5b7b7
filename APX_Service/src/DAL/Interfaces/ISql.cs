/*
 * Declares the builders that produce each SqlQuery the repositories hand to IDataProvider: PayNow
 * transaction reads and status writes, recurring schedules and payments, postings, system setup
 * and lawsysini keys. PgSql implements them for PostgreSQL.
 */
using APX_Service.Core.Models;

namespace APX_Service.DAL.Interfaces
{
    /// <summary>
    /// Builds the statements the repositories run through IDataProvider.
    /// </summary>
    public interface ISql
    {
        /// <summary>
        /// In PgSql, only an empty string drops a filter: an empty apxVersion skips the type
        /// filter, and an empty startDate skips the date range.
        /// </summary>
        SqlQuery GetActivePayNowTransactions(string startDate, string endDate, string apxVersion = "");
        SqlQuery UpdateSuccessfulPayNowPayment(int id, int status, string transactionHistoryId, string paymentDate);
        /// <summary>
        /// Same update as the overload above, but it also writes the surcharge fee.
        /// </summary>
        SqlQuery UpdateSuccessfulPayNowPayment(int id, int status, string transactionHistoryId, string paymentDate, double surchargeFee);
        SqlQuery UpdateStatus(int id, int status);

        SqlQuery GetPaymentSchedules();
        SqlQuery AddPaymentSchedule(RecurringPaymentSchedule schedule);
        SqlQuery UpdatePaymentScheduleStatus(string id, int status);
        SqlQuery GetRecurringPayments();
        SqlQuery AddNewRecurringPayment(RecurringPayment recurringPayment);
        SqlQuery AddClientPayment(ClientPayment clientPayment);
        SqlQuery AddTrustDeposit(TrustDeposit trustDeposit);
        SqlQuery AddCCDetailTransaction(CCDetail ccDetail);

        SqlQuery GetSystemSetup();
        SqlQuery UpdateApxToken(string apx, string token);
        SqlQuery GetPayNowEnabled();

        SqlQuery GetLawsysiniValue(string key);
        SqlQuery UpdateLawsysiniValue(string key, string value);
        SqlQuery InsertLawsysiniValue(string key, string value);
    }
}
