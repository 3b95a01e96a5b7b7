/*
 * Appends timestamped error entries to TelbeFen.Dll.log in the temporary folder, creating the file
 * on first use. Each entry has three lines: a dash with the local date and time, the error text,
 * and the exception details.
 */
using System;
using System.IO;

namespace TelbeFen.Common
{
    public class Log
    {
        public static void RecordError(string rootFolder, string error, string exception)
        {
            string tempPath = Path.GetTempPath() + "TelbeFen.Dll.log";
            // Short date and time formats follow the current culture, so timestamps look different
            // across machines.
            string dateTime = DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString();
            if (!File.Exists(tempPath))
            {
                using (StreamWriter sw = File.CreateText(tempPath))
                {
                    WriteError(sw, dateTime, error, exception);
                }
            }
            else
            {
                using (StreamWriter sw = File.AppendText(tempPath))
                {
                    WriteError(sw, dateTime, error, exception);
                }
            }
        }

        private static void WriteError(StreamWriter sw, string dateTime, string error, string exception)
        {
            sw.WriteLine("- " + dateTime + System.Environment.NewLine + "Error: " + error + System.Environment.NewLine + "Details: " + exception);
        }
    }
}
