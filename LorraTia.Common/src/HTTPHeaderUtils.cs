/*
 * Extension on request headers that reads one header's first value.
 */
using System; 
#region Using Directives 

using System.Collections.Generic;
using System.Data.Common;
using System.Data.Odbc;
using System.Net.Http.Headers;
using System.Xml.XPath;
using System.Management;
using System.Linq;

#endregion
namespace LorraTia.Common
{
    public static class HTTPHeaderUtils
    {
        /// <summary>
        /// Returns the first value of a present header; an absent header gives an empty string, not
        /// null.
        /// </summary>
        public static string getHeaderValue(this HttpRequestHeaders hdr, string headerName) {
            if (hdr.Contains(headerName)) {
                IEnumerable<string> hv;
                hdr.TryGetValues(headerName, out hv);
                return hv.FirstOrDefault();
            }

            return "";
        }
    }
}
