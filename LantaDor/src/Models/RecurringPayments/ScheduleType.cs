/*
 * No explicit values, so Single is 0 and Quarterly is 5.
 */
namespace LantaDor.Models.RecurringPayments
{
    public enum ScheduleType
    {
        Single,
        Weekly,
        BiWeekly,
        Monthly,
        SemiMonthly,
        Quarterly
    }

   
}
