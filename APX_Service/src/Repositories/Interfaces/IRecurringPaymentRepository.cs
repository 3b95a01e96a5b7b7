/*
 * Declares listing recurring payments, recording one together with its schedule and matter
 * details, and recording a Payment against an account number.
 */
using APX_Service.Core.Models;
using LantaDor.APXN.Models.RecurringPayments;
using System.Collections.Generic;

namespace APX_Service.Repository.Interfaces
{
    public interface IRecurringPaymentRepository
    {
        List<RecurringPayment> GetRecurringPayments();
        bool AddRecurringPayment(RecurringPayment recurringPayment, RecurringPaymentSchedule schedule, MatterInfo matterInfo);
        bool AddPayment(Payment payment, string accountNumber);
    }
}
