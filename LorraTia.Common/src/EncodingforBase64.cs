/*
 * Extension methods that convert text to Base64 through a caller-chosen Encoding and back, passing
 * null straight through as null, plus a lazy helper that splits a sequence into fixed-size chunks.
 */
using System; 
#region Using Directives 

using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.Odbc;
using System.Text;
using System.Xml.XPath;
using System.Management;
using System.Linq;

#endregion
namespace LorraTia.Common {
    public static class EncodingForBase64 {
        public static string EncodeBase64(this Encoding encoding, string text)
        {
            if (text == null)
            {
                return null;
            }

            byte[] bytes = encoding.GetBytes(text);
            return Convert.ToBase64String(bytes);
        }

        public static string DecodeBase64(this Encoding encoding, string encodedText)
        {
            if (encodedText == null)
            {
                return null;
            }

            // Malformed Base64 makes Convert throw FormatException here.
            byte[] bytes = Convert.FromBase64String(encodedText);
            return encoding.GetString(bytes);
        }


        /// <summary>
        /// Each round re-walks the source through stacked Skip calls; five items with chunkSize 2
        /// give [a,b], [c,d], [e].
        /// </summary>
        public static IEnumerable<IEnumerable<T>> Chunk<T>(this IEnumerable<T> list, int chunkSize) {
            while (list.Take(1).Count() > 0) {
                yield return list.Take(chunkSize);
                list = list.Skip(chunkSize);
            }
        }

    }
}
