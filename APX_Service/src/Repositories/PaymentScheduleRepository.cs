/*
 * Reads, adds and updates the status of recurring payment schedules by handing each query built by
 * ISql to IDataProvider. It keeps its own copies of both instead of deriving from RepositoryBase.
 */
using APX_Service.Core.Models;
using APX_Service.DAL.Interfaces;
using APX_Service.Repository.Interfaces;
using System.Collections.Generic;

namespace APX_Service.Repository
{
    public class PaymentScheduleRepository : IPaymentScheduleRepository
    {
        private readonly IDataProvider _dataProvider;
        private readonly ISql _sql;

        public PaymentScheduleRepository(IDataProvider dataProvider, ISql sql)
        {
            _dataProvider = dataProvider;
            _sql = sql;
        }

        public List<RecurringPaymentSchedule> GetPaymentSchedules()
        {
            return _dataProvider.MultipleResultsQuery<RecurringPaymentSchedule>(_sql.GetPaymentSchedules());
        }

        public bool AddPaymentSchedule(RecurringPaymentSchedule schedule)
        {
            return _dataProvider.ExecuteNonQuery(_sql.AddPaymentSchedule(schedule));
        }

        /// <summary>
        /// The schedule id is a string here, unlike the int ids used for pay-now transactions, and
        /// the bool is whatever the provider returns.
        /// </summary>
        public bool UpdatePaymentScheduleStatus(string id, int status)
        {
            return _dataProvider.ExecuteNonQuery(_sql.UpdatePaymentScheduleStatus(id, status));
        }
    }
}
