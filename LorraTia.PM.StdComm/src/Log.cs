/*
 * Appends timestamped lines to one text log file and creates its folder before every write. One
 * overload also writes a JSON form of an object on the next line.
 */
using Newtonsoft.Json;
using System;
using System.IO;

namespace LorraTia.PM.StdComm
{
    public static class Log
    {
        /// <summary>
        /// On Windows (backslash separator) a fixed folder is used; elsewhere it is the system temp
        /// folder.
        /// </summary>
        private static string _logFileLocation = Path.DirectorySeparatorChar == '\\'
            ? @"C:\temp\servicelog.txt" : Path.Combine(Path.GetTempPath(), "servicelog.txt");

        public static void Write(string message)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_logFileLocation));

            string logmessage = $"[OLMon: {DateTime.Now}] " + message;

            File.AppendAllText(_logFileLocation, logmessage + Environment.NewLine);
        }

        /// <summary>
        /// Writes two lines: the prefixed message, then the object serialized by Newtonsoft.Json.
        /// </summary>
        public static void Write(string message, object obj)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_logFileLocation));
            string logmessage = $"[OLMon: {DateTime.Now}] " + message;
            File.AppendAllText(_logFileLocation, logmessage + Environment.NewLine);
            string json = JsonConvert.SerializeObject(obj);
            File.AppendAllText(_logFileLocation, json + Environment.NewLine);
        }
    }
}
