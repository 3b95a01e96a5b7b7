/*
 * Pulls the digits out of a string and returns them as a long.
 */
using System;
using System.Text.RegularExpressions;

namespace LantaDor.Common.Utils
{
    public static class ExtensionMethods
    {
        public static long GetNumber(this string str)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(str))
                {
                    // Every non-digit is dropped, including a minus sign, so "INV-0042" gives 42.
                    // A string with no digits, or one that overflows, makes the conversion throw,
                    // which returns 0.
                    str = Regex.Replace(str, "[^0-9]", "");
                    return Convert.ToInt64(str);
                }
                else
                    return 0;
            }
            catch
            {
                return 0;
            }
        }
    }
}
