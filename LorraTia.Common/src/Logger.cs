using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LorraTia.Common.Models;

namespace LorraTia.Common
{
    /// <summary>
    /// The process-wide log. A message is written when its level (logLevelOfMsg) reaches the
    /// level of the logger it names (logLevelOfLogger); DisableLogging "NoLog" stops all logging
    /// and "ForceLogging" writes every message whatever its level.
    /// </summary>
    public sealed class Logger
    {
        private static readonly Logger instance = new Logger();
        private static readonly object fileLock = new object();

        public static string LogFileName { get; set; } = "LorraTia_Log.txt";
        public static string LogInitials { get; set; } = LogInitialsTypes.Unknown;
        public static string DisableLogging { get; set; } = "";

        // The levels' own names: LogLevel's aliases share their values, so the enum's text may be an alias.
        private static readonly Dictionary<LogLevel, string> LevelNames = new[] { "ALL", "LOGIN", "SQL", "DEBUG", "INFO", "WARN", "ERROR", "FATAL", "OFF" }
            .ToDictionary(n => (LogLevel)Enum.Parse(typeof(LogLevel), n));

        private Logger() { }

        public static Logger Instance { get { return instance; } }

        /// <summary>Full path of the log file: LogFileName, under the program's folder unless rooted.</summary>
        public static string LogFilePath
        {
            get { return Path.IsPathRooted(LogFileName) ? LogFileName : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, LogFileName); }
        }

        public void Log(LogValue value)
        {
            if (value == null || DisableLogging == "NoLog")
                return;
            if (DisableLogging != "ForceLogging" && value.logLevelOfMsg < value.logLevelOfLogger)
                return;

            string line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1} {2} [{3}] {4}{5}",
                DateTime.Now, LogInitials, LevelNames.TryGetValue(value.logLevelOfMsg, out string name) ? name : value.logLevelOfMsg.ToString(), value.username, value.message,
                value.ex == null ? "" : Environment.NewLine + value.ex);
            try
            {
                lock (fileLock)
                    File.AppendAllText(LogFilePath, line + Environment.NewLine);
            }
            catch (IOException) { }
            catch (UnauthorizedAccessException) { }
        }
    }
}
