/*
 * Declares reads of active PayNow transactions, filtered by version or by date range, and updates
 * of a transaction's status, history id, payment date and optionally its surcharge fee.
 */
using APX_Service.Core.Models;
using System.Collections.Generic;

namespace APX_Service.Repository.Interfaces
{
    public interface IPayNowRepository
    {
        List<PayNowTransaction> GetActivePayNowTransactions(string apxVersion = "");
        List<PayNowTransaction> GetActivePayNowTransactions(string startDate, string endDate);
        bool UpdatePayNowTransaction(int id, int status, string transactionHistoryId = "", string paymentDate = "");
        bool UpdatePayNowTransaction(int id, int status, string transactionHistoryId, string paymentDate, double surchargeFee);
    }
}
