/*
 * Numbered from 1: Successful 1, Pending 2, Failing 3, Failed 4.
 */
namespace LantaDor.Models.RecurringPayments
{
    public enum PaymentStatus
    {
        Successful = 1,
        Pending,
        Failing,
        Failed
    }
}
