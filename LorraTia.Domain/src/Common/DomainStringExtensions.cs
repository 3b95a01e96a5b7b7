using System;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Text.RegularExpressions;

namespace LorraTia.Common
{
    /// <summary>String helpers the domain services call in the extension form.</summary>
    public static class DomainStringExtensions
    {
        /// <summary>The timestamp text as a date (DateUtils.ConvertCurrentTimestampToDate).</summary>
        public static DateTime ConvertCurrentTimestampToDate(this string timestamp, int timeStyleType = 1)
        {
            return DateUtils.ConvertCurrentTimestampToDate(timestamp, timeStyleType);
        }

        /// <summary>null for a null, empty or blank string; the string otherwise.</summary>
        public static string ChangeBlanksToNull(this string value)
        {
            return string.IsNullOrWhiteSpace(value) ? null : value;
        }

        /// <summary>Every occurrence of oldValue, matched ignoring case, replaced by newValue.</summary>
        public static string ReplaceCaseInsensitive(this string input, string oldValue, string newValue)
        {
            if (input == null || string.IsNullOrEmpty(oldValue)) return input;
            return Regex.Replace(input, Regex.Escape(oldValue), (newValue ?? "").Replace("$", "$$"), RegexOptions.IgnoreCase);
        }

        /// <summary>True for one address of the form name@domain.</summary>
        public static bool IsValidEmail(this string email)
        {
            if (string.IsNullOrWhiteSpace(email)) return false;
            try
            {
                var address = new MailAddress(email.Trim());
                return address.Address == email.Trim() && address.Host.Contains(".");
            }
            catch (FormatException)
            {
                return false;
            }
        }

        /// <summary>
        /// True when the name holds none of the characters file names may not hold; with
        /// platformIndependent the Windows set (\ / : * ? " &lt; &gt; |) is refused wherever this runs.
        /// </summary>
        public static bool IsValidFileName(this string fileName, bool platformIndependent = false)
        {
            if (string.IsNullOrWhiteSpace(fileName)) return false;
            char[] invalid = platformIndependent
                ? Path.GetInvalidFileNameChars().Union(new[] { '\\', '/', ':', '*', '?', '"', '<', '>', '|' }).ToArray()
                : Path.GetInvalidFileNameChars();
            return fileName.IndexOfAny(invalid) < 0;
        }
    }
}
