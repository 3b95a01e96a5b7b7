/*
 * Names modules as string constants; Authenticate and Authentication are distinct values, so
 * callers must use the exact one.
 */
namespace APX_Service.Core.Constants
{
    public static class Modules
    {
        public const string Authenticate = "Authenticate";
        public const string Authentication = "Authentication";
        public const string RecurringPayments = "RecurringPayments";
        public const string PayNow = "PayNow";
    }
}
