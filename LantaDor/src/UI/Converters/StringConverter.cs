/*
 * One-way WPF converter that formats date values for display when the binding parameter is "DATE",
 * ignoring case. Any other parameter, and any failure inside the try block, yields an empty
 * string. The 1900-01-01 sentinel also displays as an empty string.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using LantaDor.Constants;

namespace LantaDor.UI.Converters
{
    public class StringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return string.Empty;

            // This runs before the try block, so a null ConverterParameter throws out of Convert
            // and is not turned into "".
            string parameterType = parameter.ToString().ToUpper();

            try
            {
                // Date
                if (parameterType == "DATE")
                {
                    DateTime date = (DateTime)GetDateTime(value);

                    // Don't show the date for 1900-01-01, as that is an "empty date".
                    if (date == DateTime.ParseExact("1900-01-01", "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture))
                        return "";

                    string dayOfWeek = date.DayOfWeek.ToString().Substring(0, 3);
                    // The month name comes from the Month enum, looked up by month number. If no
                    // member matches, GetName returns null, Substring throws, and the catch
                    // returns "".
                    string month = Enum.GetName(typeof(Month), date.Month).Substring(0, 3);
                    string day = date.Day.ToString();
                    string year = date.Year.ToString();

                    return dayOfWeek + " " + month + " " + day + "/" + year;
                }

                return "";
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// Strings are parsed with the current culture, and unparseable strings become the
        /// 1900-01-01 sentinel. Other types fail the string cast, and Convert catches that.
        /// </summary>
        private object GetDateTime(object value)
        {
            if (value is DateTime)
                return (DateTime)value;

            DateTime dateTime;
            if (DateTime.TryParse((string)value, out dateTime))
                return dateTime;

            return DateTime.ParseExact("1900-01-01", "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Edits never flow back to the source.
            return null;
        }
    }
}
