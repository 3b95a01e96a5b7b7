/*
 * Declares listing recurring payment schedules, adding one, and setting a schedule's status by its
 * string identifier.
 */
using APX_Service.Core.Models;
using System.Collections.Generic;

namespace APX_Service.Repository.Interfaces
{
    public interface IPaymentScheduleRepository
    {
        List<RecurringPaymentSchedule> GetPaymentSchedules();
        bool AddPaymentSchedule(RecurringPaymentSchedule schedule);
        bool UpdatePaymentScheduleStatus(string id, int status);
    }
}
