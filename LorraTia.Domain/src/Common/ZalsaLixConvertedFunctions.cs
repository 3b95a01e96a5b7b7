using System.Linq;
using System.Text;

namespace LorraTia.Common
{
    /// <summary>Identifier numbering of the desktop program, for new matter and contact numbers.</summary>
    public static class ZalsaLixConvertedFunctions
    {
        /// <summary>
        /// The number after the last one given: its trailing digits count up, keeping their width
        /// ("M-0099" gives "M-0100", "99" gives "100"); without trailing digits a 1 is appended
        /// ("ABC" gives "ABC1"); none gives "1".
        /// </summary>
        public static string AutoIncrementingIdentifier(string lastIdentifier)
        {
            string last = (lastIdentifier ?? "").Trim();
            int start = last.Length;
            while (start > 0 && char.IsDigit(last[start - 1])) start--;
            if (start == last.Length) return last + "1";
            string digits = last.Substring(start);
            return last.Substring(0, start) + Increment(digits);
        }

        /// <summary>
        /// The identifier counted up in place, letters and digits alike, from the right: the last
        /// letter or digit steps on (9 to 0, Z to A, carrying to the left), other characters stay
        /// ("AB9" gives "AC0", "A-Z" gives "B-A"); a carry past the first character puts a 1 in
        /// front. Its length stays the same unless that happens.
        /// </summary>
        public static string AutoIncrementingIdentifierEx(string identifier)
        {
            var chars = (identifier ?? "").Trim().ToCharArray();
            for (int i = chars.Length - 1; i >= 0; i--)
            {
                char c = chars[i];
                if (c >= '0' && c <= '8' || c >= 'A' && c <= 'Y' || c >= 'a' && c <= 'y') { chars[i] = (char)(c + 1); return new string(chars); }
                if (c == '9') chars[i] = '0';
                else if (c == 'Z') chars[i] = 'A';
                else if (c == 'z') chars[i] = 'a';
            }
            return "1" + new string(chars);
        }

        private static string Increment(string digits)
        {
            var sb = new StringBuilder(digits);
            int i = sb.Length - 1;
            while (i >= 0 && sb[i] == '9') { sb[i] = '0'; i--; }
            if (i < 0) sb.Insert(0, '1'); else sb[i] = (char)(sb[i] + 1);
            return sb.ToString();
        }
    }
}
