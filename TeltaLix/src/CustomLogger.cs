using System;
using System.IO;

namespace TeltaLix
{
    /// <summary>
    /// Log levels passed as the level of ExchangeClientBase.LogLine; a line is written when its
    /// level is no higher than the client's LogLevel.
    /// </summary>
    public static class Logger
    {
        public static class Severity
        {
            public const int Error = 0;
            public const int Verbose = 5;
        }
    }

    /// <summary>
    /// Daily log file per log name under a base folder: &lt;basePath&gt;/&lt;logName&gt;_yyyyMMdd.log.
    /// Backslashes in the path are taken as folder separators.
    /// </summary>
    public class CustomLogger : IDisposable
    {
        readonly string basePath;
        readonly string defaultLogName;
        readonly object gate = new object();

        public CustomLogger(string logName, string basePath)
        {
            defaultLogName = logName;
            this.basePath = (basePath ?? "").Replace('\\', Path.DirectorySeparatorChar);
        }

        public void LogInfo(string message, string logName) => Write("INFO", message, logName);

        public void LogDebug(string message, string logName) => Write("DEBUG", message, logName);

        void Write(string level, string message, string logName)
        {
            try
            {
                lock (gate)
                {
                    Directory.CreateDirectory(basePath);
                    string file = Path.Combine(basePath, (logName ?? defaultLogName) + "_" + DateTime.Now.ToString("yyyyMMdd") + ".log");
                    File.AppendAllText(file, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ") + level + " " + message + Environment.NewLine);
                }
            }
            catch (IOException) { }
            catch (UnauthorizedAccessException) { }
        }

        public void Dispose() { }
    }
}
