/*
 * One-way WPF converter that formats a date only when the parameter is DATE; any other parameter,
 * null value or failure yields an empty string. GetDateTime maps unparseable strings to a
 * 1900-01-01 sentinel that Convert then blanks.
 */
namespace ZalsaLix.APX.UI.Converters
{
    using LantaDor.Constants;
    using System;
    using System.Globalization;
    using System.Windows.Data;

    public class StringConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return string.Empty;
            }

            // A null parameter becomes empty, and upper-casing makes the DATE match
            // case-insensitive.
            string paramString = (parameter ?? string.Empty).ToString().ToUpper();

            try
            {
                if (paramString == "DATE")
                {
                    DateTime date = (DateTime)GetDateTime(value);
                    // Equals compares exact ticks, so only midnight on the sentinel day is
                    // blanked.
                    if (date.Equals(DateTime.ParseExact("1900-01-01", "yyyy-MM-dd", CultureInfo.InvariantCulture)))
                    {
                        return "";
                    }
                    else
                    {
                        // A Tuesday the 5th gives "Tue", the first three letters of the Month enum
                        // name whose value equals date.Month, then "5/" and the year; if no such
                        // name exists, GetName returns null and the catch returns empty text.
                        return date.DayOfWeek.ToString().Substring(0, 3) + " " + (Enum.GetName(typeof(Month), date.Month).Substring(0, 3)) + " " + date.Day + "/" + date.Year;
                    }
                }

                return "";
            }
            catch (Exception)
            {
                return "";
            }
        }

        private object GetDateTime(object value)
        {
            if (value is DateTime)
            {
                return (DateTime)value;
            }
            else
            {
                DateTime result;
                // A value that is neither DateTime nor string makes this cast throw, and Convert's
                // catch turns that into empty text.
                if (DateTime.TryParse((string)value, out result))
                {
                    return result;
                }
                else
                {
                    return DateTime.ParseExact("1900-01-01", "yyyy-MM-dd", CultureInfo.InvariantCulture);
                }
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }

        #endregion IValueConverter Members
    }
}
