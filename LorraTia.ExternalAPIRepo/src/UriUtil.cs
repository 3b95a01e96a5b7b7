/*
 * Joins URI segments with single slashes, trimming slashes and backslashes only where two segments
 * meet.
 */
using System.Linq;

namespace LorraTia.ExternalAPIRepo
{
    /// <summary>
    /// Join RESTful uri path.
    /// </summary>
    public static class UriUtil
    { 
        /// <summary>
        /// CombineUri
        /// </summary>
        /// <param name="uriParts"></param>
        /// <returns></returns>
        public static string CombineUri(params string[] uriParts)
        {
            string uri = string.Empty;
            // A null or empty array returns an empty string.
            if (uriParts != null && uriParts.Count() > 0)
            {
                char[] trims = new char[] { '\\', '/' };
                uri = (uriParts[0] ?? string.Empty).TrimEnd(trims);
                for (int i = 1; i < uriParts.Count(); i++)
                {
                    // Each step trims both sides of the join. For example, ("a/", "/b", "c") gives
                    // "a", then "a/b", then "a/b/c". A null middle part disappears: ("a", null,
                    // "c") gives "a/c".
                    uri = string.Format("{0}/{1}", uri.TrimEnd(trims), (uriParts[i] ?? string.Empty).TrimStart(trims));
                }
            }
            return uri;
        }
    }
}
