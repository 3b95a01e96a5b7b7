/*
 * ISO 4217 currency codes as string constants.
 */
namespace LantaDor.Constants
{
    public static class CurrencyCodes
    {
        public const string USD = "USD";
        public const string CAD = "CAD";
    }
}
