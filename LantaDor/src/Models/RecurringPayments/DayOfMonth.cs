/*
 * The values are day numbers, and Last is fixed at 31.
 */
namespace LantaDor.Models.RecurringPayments
{
    public enum DayOfMonth
    {
        First = 1,
        Fifteenth = 15,
        Last = 31
    }
}
