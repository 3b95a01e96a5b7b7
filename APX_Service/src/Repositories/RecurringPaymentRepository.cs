/*
 * Records recurring and one-off card payments as batches of queries from ISql, run through
 * IDataProvider.ExecuteNonQueryBatch. Each add writes the payment record together with one
 * booking: either a client payment to the operating deposit account or a trust deposit to the
 * trust deposit account. The merchant id comes from ApxAuthentication and the deposit accounts
 * from SystemInfo, both supplied to the constructor.
 */
using APX_Service.Core.Models;
using APX_Service.DAL.Interfaces;
using APX_Service.Repository.Interfaces;
using APX_Service.Objects.Singletons;
using System.Collections.Generic;
using LantaDor.APXN.Models.RecurringPayments;

namespace APX_Service.Repository
{
    public class RecurringPaymentRepository : IRecurringPaymentRepository
    {
        private readonly IDataProvider _dataProvider;
        private readonly ApxAuthentication _apxAuthentication;
        private readonly SystemInfo _systemInfo;
        private readonly ISql _sql;

        public RecurringPaymentRepository(IDataProvider dataProvider, SystemInfo systemInfo, ApxAuthentication apxAuthentication, ISql sql)
        {
            _dataProvider = dataProvider;
            _systemInfo = systemInfo;
            _apxAuthentication = apxAuthentication;
            _sql = sql;
        }

        public List<RecurringPayment> GetRecurringPayments()
        {
            return _dataProvider.MultipleResultsQuery<RecurringPayment>(_sql.GetRecurringPayments());
        }

        public bool AddRecurringPayment
            (RecurringPayment recurringPayment, RecurringPaymentSchedule schedule, MatterInfo matterInfo)
        {
            var query = new List<SqlQuery>();

            // The recurring payment row is queued first, ahead of its booking, and both go to the
            // provider as one batch.
            query.Add(_sql.AddNewRecurringPayment(recurringPayment));

            // ScheduleType 0 labels the booking as a single scheduled payment, and any other
            // value, such as 1, labels it as recurring.
            var scheduleType = schedule.ScheduleType == 0 ? "APX automatic scheduled single payment." : "APX automatic recurring payment.";

            // A schedule whose MerchantProfileId equals the operating MerchantId books a client
            // payment to the operating deposit account. Any other id, including MerchantTrustId,
            // books a trust deposit.
            var booking = schedule.MerchantProfileId == _apxAuthentication.MerchantId
                ? _sql.AddClientPayment(new ClientPayment(recurringPayment, matterInfo, _systemInfo.OperatingDepositAccount){ Description = scheduleType })
                : _sql.AddTrustDeposit(new TrustDeposit(recurringPayment, matterInfo, _systemInfo.TrustDepositAccount){Description = scheduleType});
            query.Add(booking);

            return _dataProvider.ExecuteNonQueryBatch(query);
        }
        
        public bool AddPayment(Payment payment, string accountNumber)
        {
            var queries = new List<SqlQuery>();

            // The card detail row is queued before the booking. Here payment.IsTrustTransaction
            // picks the booking type in place of a merchant id comparison, and the given account
            // number is used for both rows.
            queries.Add(_sql.AddCCDetailTransaction(new CCDetail(payment, accountNumber)));

            if (payment.IsTrustTransaction)
            {
                queries.Add(_sql.AddTrustDeposit(new TrustDeposit(payment, accountNumber)));
            }
            else
            {
                queries.Add(_sql.AddClientPayment(new ClientPayment(payment, accountNumber)));
            }

            return _dataProvider.ExecuteNonQueryBatch(queries);
        }
    }
}
