/*
 * Gathers setting key names as string constants so every reader and writer of a setting uses one
 * spelling; each constant's value is the same text as its name.
 */
namespace APX_Service.Core.Constants
{
    public static class LawsysiniKeys
    {
        public const string RecurringPaymentsEnabled = "RecurringPaymentsEnabled";
        public const string RecurringPaymentsLastSuccess = "RecurringPaymentsLastSuccess";
        public const string PayNowUpdateStatusLastSuccess = "PayNowUpdateStatusLastSuccess";
        public const string PayNowGetPaymentsLastSuccess = "PayNowGetPaymentsLastSuccess";
        public const string RestartService = "RestartService";
        public const string MachineName = "MachineName";
        public const string EnableService = "EnableService";
        public const string CID = "CID";
    }
}
