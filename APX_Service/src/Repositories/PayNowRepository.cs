/*
 * Reads and updates pay-now transactions by asking ISql for a query and handing it to
 * IDataProvider, using the fields inherited from RepositoryBase. Reads return lists of
 * PayNowTransaction, and updates return the provider's bool result.
 */
using APX_Service.Core.Models;
using APX_Service.DAL.Interfaces;
using APX_Service.Repository.Interfaces;
using System.Collections.Generic;

namespace APX_Service.Repository
{
    public class PayNowRepository : RepositoryBase, IPayNowRepository
    {
        public PayNowRepository(IDataProvider dataProvider, ISql sql): base(dataProvider, sql)
        {
            
        }

        public List<PayNowTransaction> GetActivePayNowTransactions(string apxVersion = "")
        {
            // Empty start and end dates are passed along with the version filter, and the default
            // empty version is passed on as it is.
            var query = _sql.GetActivePayNowTransactions("", "", apxVersion);
            return _dataProvider.MultipleResultsQuery<PayNowTransaction>(query);
        }

        public List<PayNowTransaction> GetActivePayNowTransactions(string startDate, string endDate)
        {
            // This overload sends only the two dates and gives the query no version argument.
            var query = _sql.GetActivePayNowTransactions(startDate, endDate);
            return _dataProvider.MultipleResultsQuery<PayNowTransaction>(query);
        }

        public bool UpdatePayNowTransaction(int id, int status, string transactionHistoryId = "", string paymentDate = "")
        {
            // Only status 7 takes the success query, which also writes the history id and the
            // payment date. Any other status changes just the status and ignores both optional
            // strings, so status 3 runs UpdateStatus(id, 3).
            var query = status == 7
                ? _sql.UpdateSuccessfulPayNowPayment(id, status, transactionHistoryId, paymentDate)
                : _sql.UpdateStatus(id, status);
            return _dataProvider.ExecuteNonQuery(query);
        }

        /// <summary>
        /// The 2.0 form: the status, transaction id, payment date and surcharge are written together.
        /// </summary>
        public bool UpdatePayNowTransaction(int id, int status, string transactionHistoryId, string paymentDate, double surchargeFee)
        {
            return _dataProvider.ExecuteNonQuery(_sql.UpdateSuccessfulPayNowPayment(id, status, transactionHistoryId, paymentDate, surchargeFee));
        }
    }
}
