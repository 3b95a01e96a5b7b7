/*
 * Gives each named log source a two-character code, with "??" standing for an unknown one.
 */
namespace LorraTia.Common
{
    public static class LogInitialsTypes
    {
        public const string OAuth = "OA";
        public const string RESTfulAPI = "WA";
        public const string RulesAPI = "RA";
        public const string OfficeToolsExchange= "OT";
        public const string ALRelay = "AR";
        public const string Unknown = "??";
    }
}
