/*
 * Holds string constants whose values match their own names. Const fields are copied into calling
 * assemblies at compile time, so changing a value means rebuilding those assemblies.
 */
namespace LorraTia.Domain.Setting.Service
{
    public static class LawSysIniSettings
    {
        public const string FirmName = "FirmName";
        public const string CustomerId = "CustomerId";
        public const string IsAESEnabled = "IsAESEnabled";
        public const string IsTLSEnabled = "IsTLSEnabled";
        public const string DocumentConfigJSON = "DocumentConfigJSON";
        public const string AutoIncrementNames = "AutoIncrementNames";
        public const string AutoIncrementMatters = "AutoIncrementMatters";
    }
}
