/*
 * Features start at 1, so default(ApxFeature), which is zero, has no name.
 */
namespace LantaDor.Constants
{
    public enum ApxFeature
    {
        Authentication = 1,
        Registration,
        Payment,
        Reporting,
        PayNow,
        RecurringPayment
    }
}
