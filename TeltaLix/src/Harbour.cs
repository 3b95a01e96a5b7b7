using System.Text;

namespace Harbour.RTL
{
    /// <summary>Harbour run-time functions the sync service uses.</summary>
    public static class Harbour
    {
        /// <summary>
        /// TRANSFORM() of a string through a PICTURE: an optional function part ("@R", "@!", ...)
        /// then a template. Template letters (9 # X A N L Y ! * $) take the next input character
        /// ("!" upper-cased); any other template character is put in as is and, without @R, takes
        /// the place of one input character. Input beyond the template is dropped.
        /// Example: Transform("5551234567", "@R (999) 999-9999") gives "(555) 123-4567".
        /// </summary>
        public static string Transform(string value, string picture)
        {
            value = value ?? "";
            if (string.IsNullOrEmpty(picture))
                return value;
            string functions = "";
            string template = picture;
            if (picture.StartsWith("@"))
            {
                int space = picture.IndexOf(' ');
                functions = (space < 0 ? picture.Substring(1) : picture.Substring(1, space - 1)).ToUpperInvariant();
                template = space < 0 ? "" : picture.Substring(space + 1);
            }
            bool upper = functions.Contains("!");
            if (template.Length == 0)
                return upper ? value.ToUpperInvariant() : value;

            bool insert = functions.Contains("R");
            var result = new StringBuilder();
            int pos = 0;
            foreach (char t in template)
            {
                if ("9#XANLY!*$".IndexOf(char.ToUpperInvariant(t)) >= 0)
                {
                    char c = pos < value.Length ? value[pos] : ' ';
                    pos++;
                    result.Append(t == '!' || upper ? char.ToUpperInvariant(c) : c);
                }
                else
                {
                    result.Append(t);
                    if (!insert) pos++;
                }
            }
            return result.ToString();
        }
    }
}
