/*
 * Joins URI segments with exactly one forward slash between each pair, treating null segments as
 * empty.
 */
using System;
using Newtonsoft.Json;
using System.Collections.Concurrent;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Linq;

namespace LorraTia.HotDocsAdvance.Library
{
    public static class UriUtil
    {
        public static string CombineUri(params string[] uriParts)
        {
            string uri = string.Empty;
            if (uriParts != null && uriParts.Count() > 0)
            {
                char[] trims = new char[] { '\\', '/' };
                uri = (uriParts[0] ?? string.Empty).TrimEnd(trims);
                for (int i = 1; i < uriParts.Count(); i++)
                {
                    // Each step trims slashes and backslashes on both sides of the joint. Example:
                    // ("host/", "/api/", "v1") gives "host", then "host/api", then "host/api/v1".
                    uri = string.Format("{0}/{1}", uri.TrimEnd(trims), (uriParts[i] ?? string.Empty).TrimStart(trims));
                }
            }
            return uri;
        }
    }
}
