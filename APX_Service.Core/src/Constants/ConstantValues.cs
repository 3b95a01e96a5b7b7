/*
 * Maps each ApxVersion to its version string and each CCProvider code to an ApxVersion.
 */
using System.Collections.Generic;

namespace APX_Service.Core.Constants
{
    public static class ConstantValues
    {
        public static readonly Dictionary<ApxVersion, string> Versions = new Dictionary<ApxVersion, string>()
        {
            { ApxVersion.APX, "1.0" },
            { ApxVersion.APXN, "2.0" }
        };

        /// <summary>
        /// Only codes 5 and 6 are keys, matching SystemSetup's Range(5, 6); indexing with any other
        /// code throws KeyNotFoundException.
        /// </summary>
        public static readonly Dictionary<int, ApxVersion> CCProvider_Map = new Dictionary<int, ApxVersion>()
        {
            { 5, ApxVersion.APX },
            { 6, ApxVersion.APXN },
        };
    }
}
