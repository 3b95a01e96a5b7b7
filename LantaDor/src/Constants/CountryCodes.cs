/*
 * ISO 3166-1 alpha-3 country codes, as an enum and as string constants. The enum's NONE is 0, its
 * default value.
 */
namespace LantaDor.Constants
{
    public enum CountryCode
    {
        NONE,
        USA,
        CYP,
        MLT,
        CAN
    }

    public static class CountryCodes
    {
        public const string USA = "USA";
        public const string CAN = "CAN";
        public const string CYP = "CYP";
        public const string MLT = "MLT";
        public const string NONE = "";
    }
}
