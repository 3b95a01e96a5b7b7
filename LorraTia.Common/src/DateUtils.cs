/*
 * Builds and parses the program's compact timestamp strings, converts minutes past midnight to and
 * from hh:mm:ss text, and writes the machine's time zone rules to a text file. Style 1 writes the
 * date followed by the seconds of the day, style 2 writes the full date and time with four
 * fraction digits, and style 3 writes the full date and time to the second. GetCurrentTimestamp
 * and GetCurrentTimestamp_DBTime pick a writer by that style number, and
 * ConvertCurrentTimestampToDate reads strings back using the same numbers. Parsers signal failure
 * in one of two ways: by throwing InvalidDataException, or by returning 1900-01-01 together with
 * an error message.
 */
using System; 
using System.IO; 
using System.Security.Cryptography; 
using System.Collections.ObjectModel;
using System.Management;
using System.Linq;

#region Using Directives 

using System.IO;
using System.IO.Compression;
using System.Xml.XPath;
using System.Security.Cryptography;
using Newtonsoft.Json;
using System.Globalization;

#endregion

namespace LorraTia.Common {
    using System.Linq;


    #region Using Directives 

    
        using System;
        using System.ComponentModel.Design;
        using System.IO;
        using System.Linq;
        using System.Management;
        

    #endregion

    /// <summary>
    /// Holds no fields, so no call depends on an earlier one; results depend only on the arguments
    /// and the system clock.
    /// </summary>
    public static class DateUtils {

        /// <summary>
        /// Uses local time. Any style number other than 1 or 2 gives the 14-digit seconds format,
        /// the same as style 3. For example, at 13:45:30 style 1 gives the eight date digits
        /// followed by 49530.
        /// </summary>
        public static String GetCurrentTimestamp(int timeStyleType = 1) {
            switch (timeStyleType) // 1-default SEC to milliseconds, 2-milliseconds, 3-SEC
            {
                case 1:
                    return GetTimestampS2M(DateTime.Now);
                case 2:
                    return GetTimestampMS(DateTime.Now);
                case 3:
                    return GetTimestampSec(DateTime.Now);
                default:
                    return GetTimestampSec(DateTime.Now);
            }

        }

        /// <summary>
        /// Returns the current UTC time shifted back by offset minutes. An offset of 300 moves it
        /// five hours earlier, and a negative offset moves it later. The result keeps the UTC kind
        /// even after the shift.
        /// </summary>
        public static DateTime GetCurrentTimestamp_DBTime(int offset) {
            DateTime resultTime = DateTime.Now.ToUniversalTime();
            resultTime = resultTime.AddMinutes(0-offset);
            return resultTime;
        }

        /// <summary>
        /// Applies the same shift as the DateTime overload and then formats the result with the
        /// style numbers of GetCurrentTimestamp. The two overloads differ only in return type, so a
        /// call with one int argument picks the DateTime one.
        /// </summary>
        public static String GetCurrentTimestamp_DBTime(int offset, int timeStyleType = 1) {
            DateTime resultTime = DateTime.Now.ToUniversalTime();
            resultTime = resultTime.AddMinutes(0 - offset);
            switch (timeStyleType) {
                case 1: return GetTimestampS2M(resultTime);
                case 2: return GetTimestampMS(resultTime);
                case 3: return GetTimestampSec(resultTime);
                default:return GetTimestampSec(resultTime);
            }
        }

        /// <summary>
        /// Styles 1 and 2 first try the exact layout their writer produces. If that fails, or for
        /// any other style number, the string goes to the general seconds parser, which throws
        /// InvalidDataException on input it cannot read.
        /// </summary>
        public static DateTime ConvertCurrentTimestampToDate(string timestamp, int timeStyleType = 1) {
            switch (timeStyleType) // 1-default SEC to milliseconds, 2-milliseconds, 3-SEC, 4-DatabaseTimeStampMilli
            
            {
                // The seconds part is at most five digits (86399 at most from the writer), so
                // int.Parse cannot overflow here. For example, the date digits followed by 3600
                // give midnight of that day plus one hour.
                case 1:
                    // GetTimestampS2M writes the date and then the seconds of the day: 9 to 13 digits.
                    if (timestamp != null && timestamp.Length > 8 && timestamp.Length < 14 && timestamp.All(char.IsDigit))
                        return DateTime.ParseExact(timestamp.Substring(0, 8), "yyyyMMdd", CultureInfo.InvariantCulture).AddSeconds(int.Parse(timestamp.Substring(8)));
                    // A style-1 string that is not 9 to 13 digits can still succeed here if it is
                    // ordinary date text or exactly 14 digits.
                    return ConvertTimestampSec(timestamp);
                case 2:
                    // GetTimestampMS writes yyyyMMddHHmmssffff.
                    if (DateTime.TryParseExact(timestamp, "yyyyMMddHHmmssffff", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime ms)) return ms;
                    // Covers style-2 strings that are not 18 digits, such as the 14-digit seconds
                    // format.
                    return ConvertTimestampSec(timestamp);
                default:
                    return ConvertTimestampSec(timestamp);
            }
        }
        /// <summary>
        /// Blank input does not throw; it returns 1900-01-01. Any other input that neither parse
        /// accepts raises InvalidDataException with the parse error as the inner exception.
        /// </summary>
        private static DateTime ConvertTimestampSec(string timestamp) {
            try {

                if (String.IsNullOrWhiteSpace(timestamp)) { return new DateTime(1900, 1, 1); }

                //V1.11 if we can parse Timestamp, then just return it
                DateTime dt;

                // The culture-dependent parse runs first, so text it accepts is never checked
                // against the fixed 14-digit format.
                if (DateTime.TryParse(timestamp, out dt)) {
                    return dt;
                }


                return DateTime.ParseExact(timestamp, "yyyyMMddHHmmss", System.Globalization.CultureInfo.InvariantCulture, DateTimeStyles.None);
            }
            catch (Exception ex) {
                if (String.IsNullOrWhiteSpace(timestamp)) {
                    throw new InvalidDataException("Error converting timestamp. Timestamp is null or empty.  Timestamp must exist and be in the format 'yyyyMMddHHmmss'.", ex);
                }
                else {
                    throw new InvalidDataException("Error converting timestamp " + timestamp + ".  Timestamp must be in the format 'yyyyMMddHHmmss'.", ex);
                }

            }
        }

        /// <summary>
        /// Never throws from parsing: on blank or unreadable input it returns 1900-01-01 and fills
        /// errMsg. On success errMsg stays empty, so callers should test errMsg rather than the
        /// date.
        /// </summary>
        public static DateTime ConvertTimestampMilliSec(string timestamp, out string errMsg) {
            errMsg = "";
            try {

                if (String.IsNullOrWhiteSpace(timestamp)) {
                    errMsg = "Error converting timestamp. Timestamp is null or empty.  Timestamp must exist and be in the format 'yyyyMMddHHmmss'.  ";
                    return new DateTime(1900,1,1);
                }
                DateTime dt;

                if (DateTime.TryParse(timestamp, out dt)) {
                    return dt;
                }


                // Expects 17 digits with three fraction digits. This is not the 18-digit,
                // four-fraction string that GetTimestampMS writes; ConvertCurrentTimestampToDate
                // with style 2 reads that one.
                return DateTime.ParseExact(timestamp, "yyyyMMddHHmmssfff", System.Globalization.CultureInfo.InvariantCulture, DateTimeStyles.None);
            }
            catch (Exception ex) {
                if (String.IsNullOrWhiteSpace(timestamp)) {
                    errMsg = "Error converting timestamp. Timestamp is null or empty.  Timestamp must exist and be in the format 'yyyyMMddHHmmssfff'.  " + ex.Message + " " + (ex.InnerException == null? " " : ex.InnerException.Message);
                    return new DateTime(1900, 1, 1);
                }
                else {

                    // Adds the exception text and, when present, its inner exception text;
                    // otherwise a single space stands in its place.
                    errMsg = "Error converting timestamp " + timestamp + ".  Timestamp must be in the format 'yyyyMMddHHmmssfff'.  " + ex.Message + " " + (ex.InnerException == null ? " " : ex.InnerException.Message);
                    return new DateTime(1900, 1, 1);
                }

            }
        }

        /// <summary>
        /// Same parse order and 14-digit format as the private ConvertTimestampSec, but it reports
        /// failure through errMsg and the 1900-01-01 value instead of throwing.
        /// </summary>
        public static DateTime ConvertTimestampSec(string timestamp, out string errMsg) {
            errMsg = "";
            try {

                if (String.IsNullOrWhiteSpace(timestamp)) {
                    errMsg = "Error converting timestamp. Timestamp is null or empty.  Timestamp must exist and be in the format 'yyyyMMddHHmmss'.  ";
                    return new DateTime(1900, 1, 1);
                }
                DateTime dt;

                if (DateTime.TryParse(timestamp, out dt)) {
                    return dt;
                }


                return DateTime.ParseExact(timestamp, "yyyyMMddHHmmss", System.Globalization.CultureInfo.InvariantCulture, DateTimeStyles.None);
            }
            catch (Exception ex) {
                if (String.IsNullOrWhiteSpace(timestamp)) {
                    errMsg = "Error converting timestamp. Timestamp is null or empty.  Timestamp must exist and be in the format 'yyyyMMddHHmmss'.  " + ex.Message + " " + (ex.InnerException == null ? " " : ex.InnerException.Message);
                    return new DateTime(1900, 1, 1);
                }
                else {
                
                    errMsg = "Error converting timestamp " + timestamp + ".  Timestamp must be in the format 'yyyyMMddHHmmss'.  " + ex.Message + " " + (ex.InnerException == null ? " " : ex.InnerException.Message);
                    return new DateTime(1900, 1, 1);
                }

            }
        }


        /// <summary>
        /// The seconds of the day are rounded to a whole number and not padded, so the string
        /// length varies. At 00:00:05 the suffix is 5; at 23:59:59 it is 86399. A time 10.6 seconds
        /// past midnight rounds up to 11.
        /// </summary>
        public static String GetTimestampS2M(DateTime value) {
            double secondsOfDay = 0f;
            secondsOfDay = TimeSpan.Parse(value.TimeOfDay.ToString()).TotalSeconds;
            //Ver1.09 since we dont use the milliSec, for readability...changed to 0
            string secondsOfDayText = secondsOfDay.ToString("0");
            //Ver1.09 removed addition of milliSec
            return value.ToString("yyyyMMdd") + secondsOfDay.ToString("0");
        }

        public static String GetTimestampMS(DateTime value) {
            double secondsOfDay = 0f;
            secondsOfDay = TimeSpan.Parse(value.TimeOfDay.ToString()).TotalSeconds;
            //Ver 1.09 since we dont use the milliSec, for readability...changed to 0
            string secondsOfDayText = secondsOfDay.ToString("0");
            // The ffff specifier adds four digits below the second, giving an 18-character string.
            return value.ToString("yyyyMMddHHmmssffff");
        }

        public static String GetTimestampSec(DateTime value) {
            double secondsOfDay = 0f;
            secondsOfDay = TimeSpan.Parse(value.TimeOfDay.ToString()).TotalSeconds;
            string secondsOfDayText = secondsOfDay.ToString("0");
            // Gives 14 characters, exactly the layout that the seconds parsers accept with
            // ParseExact.
            return value.ToString("yyyyMMddHHmmss");
        }


        /// <summary>
        /// Date only, as eight digits, with no time part.
        /// </summary>
        public static String GetTimestampDay(DateTime value) {
       
            return value.ToString("yyyyMMdd");
        }


        //convert value (minutes past mudnight) to 24HrTime eg. 120/(60sec*60minutes)= 2hrs, 02:00:00 -- or -- 180=3hrs,  03:00:00
        public static String mpmMinutesPastMidnightTo24HrTime(int value) {

            // Accepts 0 to 1440 inclusive, so 1440 gives 24:00:00. Errors come back as text
            // instead of exceptions, so callers must tell them apart from a time by content. For
            // example, 135 gives 02:15:00.
            if (value > 1440) //more than 24hrs
                return "Error, number greater than 24 hours.";
            else if (value < 0) //negative
                return "Error, number must be positive.";
            else {

                //            hh             mm
                //          hh:mm -> value = (hh * 60) + mm
                //          mm -> value = value % 60
                //          hh -> value = value / 60

                int iMinutes = value % 60;
                // Integer division drops the leftover minutes, which the modulo above keeps: 135
                // gives 2 hours and 15 minutes.
                int iHours = value / 60;

                String strMinutes = iMinutes.ToString().PadLeft(2,'0');
                String strHours = iHours.ToString().PadLeft(2, '0');
                
                return strHours + ":" + strMinutes + ":00";
            }
        }

        //convert value (24HrTime 02:00:00) to mpmMinutesPastMidnight eg. 02:00:00.  --or --  T02:00:00. 
        public static String mpm24HrTimeMinutesPastMidnight(String value) {

            //24 hr time starts with a T sometimes.
            String strValue = value;
            // Blank input is checked before Contains, which would fail on a null string.
            if (String.IsNullOrWhiteSpace(value)) return "Error, invalid time. Expected format: 02:00:00.";

            if (strValue.Contains("T")) {
                // Keeps only the text after the first T, so T02:30:00 becomes 02:30:00.
                int tIndex = strValue.IndexOf("T") + 1;

                strValue = strValue.Substring(tIndex, strValue.Length - tIndex);
            }

            //Validate Format  --Length = 8  && hh:mm:ss
            if (strValue.Length < 8 || strValue.Length > 8) return "Error, invalid time. Expected format: 02:00:00.";

            Int32 hours = 0;

            Int32 minutes = 0;

            // Reads hours from positions 0 and 1 and minutes from positions 3 and 4. Seconds and
            // the separators are not checked, and the values are not range-limited, so 99:99:00
            // gives 6039.
            Boolean success = Int32.TryParse(strValue.Substring(0, 2), out hours);

            Boolean success2 = Int32.TryParse(strValue.Substring(3, 2), out minutes);


            if (!success || !success2) {
                return "Error, invalid time. Expected format: 02:00:00 or T02:00:00.";
            }


            // For example, 02:30:45 gives 150, because seconds are dropped.
            int result = (hours * 60) + minutes;
            return result.ToString();
        }

        /// <summary>
        /// Writes to the fixed path C:\TimeZoneInfo.txt and overwrites any existing file. For each
        /// zone it writes the id, names, daylight saving flag, base UTC offset and adjustment
        /// rules.
        /// </summary>
        public static void SaveListOfTimeZonesOnThisMachine() {


            // Create a list of all time zones in the file "TimeZoneInfo.txt"
            System.Globalization.DateTimeFormatInfo formatInfo = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat;
            ReadOnlyCollection<TimeZoneInfo> zones = TimeZoneInfo.GetSystemTimeZones();

            StreamWriter writer = new StreamWriter(@"C:\TimeZoneInfo.txt", false);

            // Enumerate the collection and display information about each time zone.
            foreach (TimeZoneInfo zone in zones)
            {
                bool supportsDST = zone.SupportsDaylightSavingTime;
                TimeSpan offset = zone.BaseUtcOffset;

                // Display information about the time zone.
                writer.WriteLine("ID: {0}", zone.Id);
                writer.WriteLine("   Display Name: {0, 40}", zone.DisplayName);
                writer.WriteLine("   Standard Name: {0, 39}", zone.StandardName);
                // Write rather than WriteLine keeps the daylight name and the daylight saving
                // phrase on one line.
                writer.Write("   Daylight Name: {0, 39}", zone.DaylightName);
                writer.Write(supportsDST ? "   ***Has " : "   ***Does Not Have ");
                writer.WriteLine("Daylight Saving Time***");
                string offsetStr = string.Format("{0} hours, {1} minutes",
                                                 offset.Hours, offset.Minutes);
                writer.WriteLine("   Offset from UTC: {0, 40}", offsetStr);

                // Retrieve and display Daylight Saving Time information for the time zone.
                TimeZoneInfo.AdjustmentRule[] rules;

                rules = zone.GetAdjustmentRules();
                writer.WriteLine("   Number of adjustment rules: {0, 26}", rules.Length);

                if (rules.Length > 0)
                {
                    writer.WriteLine("   Adjustment Rules:");
                    foreach (TimeZoneInfo.AdjustmentRule rule in rules)
                    {
                        TimeZoneInfo.TransitionTime transitionStart = rule.DaylightTransitionStart;
                        TimeZoneInfo.TransitionTime transitionEnd = rule.DaylightTransitionEnd;

                        writer.WriteLine("      From {0} to {1}", rule.DateStart, rule.DateEnd);
                        writer.WriteLine("      Delta: {0}", rule.DaylightDelta);

                        // Floating rules are described by week number and weekday, and fixed rules
                        // by day of month. Month is 1-based, but MonthNames is indexed from 0,
                        // hence the subtraction.
                        if (!transitionStart.IsFixedDateRule)
                        {
                            writer.WriteLine("      Begins at {0:t} on {1} of week {2} of {3}",

                                transitionStart.TimeOfDay, transitionStart.DayOfWeek,
                                transitionStart.Week, formatInfo.MonthNames[transitionStart.Month - 1]);
                            writer.WriteLine("      Ends at {0:t} on {1} of week {2} of {3}",
                                transitionEnd.TimeOfDay, transitionEnd.DayOfWeek,
                                transitionEnd.Week, formatInfo.MonthNames[transitionEnd.Month - 1]);
                        }
                        else
                        {
                            writer.WriteLine("      Begins at {0:t} on {1} {2}",
                                transitionStart.TimeOfDay, transitionStart.Day,
                                formatInfo.MonthNames[transitionStart.Month - 1]);
                            writer.WriteLine("      Ends at {0:t} on {1} {2}",
                                transitionEnd.TimeOfDay, transitionEnd.Day,
                                formatInfo.MonthNames[transitionEnd.Month - 1]);
                        }
                    }
                }
            }

            // Closing flushes the buffered text to the file.
            writer.Close();




        }


        /// <summary>
        /// Returns the legacy TimeZone object for the local zone of the machine running the code.
        /// </summary>
        public static TimeZone  getServerTimeZone() {
            return TimeZone.CurrentTimeZone;
        }



    }

}
