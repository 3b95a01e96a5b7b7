/*
 * Holds static lookup tables that tie the two ApxVersion values to version strings and to provider
 * numbers.
 */
using System.Collections.Generic;

namespace APX_Service.Objects
{
    public static class Constants
    {
        public static readonly Dictionary<ApxVersion, string> Versions = new Dictionary<ApxVersion, string>
        {
            { ApxVersion.Apx, "1.0" },
            { ApxVersion.Apxn, "2.0" }
        };

        /// <summary>
        /// Only provider numbers 5 and 6 are keys, so indexing with any other number throws
        /// KeyNotFoundException.
        /// </summary>
        public static readonly Dictionary<int, ApxVersion> CCProvider_Map = new Dictionary<int, ApxVersion>
        {
            { 5, ApxVersion.Apx },
            { 6, ApxVersion.Apxn }
        };
    }
}
