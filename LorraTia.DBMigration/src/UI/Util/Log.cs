using System;
using System.Collections.Generic;
using System.IO;
using LorraTia.DBMigration.BL;

namespace LorraTia.DBMigration.UI.Util
{
    /// <summary>
    /// The migration log: a file &lt;yyyyMMdd_HHmmss&gt;_AL-DataMigration_&lt;tag&gt;.log in the folder
    /// given to ConfigureLogPaths (the source database's Sync/Logs/DataMigration). Lines written
    /// before that are kept and written first. Safe to call from the migration thread.
    /// </summary>
    public class Log : ILog
    {
        private readonly object sync = new object();
        private readonly List<string> pending = new List<string>();

        public string LogFile { get; private set; }

        public void ConfigureLogPaths(string logDirectory, string tag)
        {
            lock (sync)
            {
                Directory.CreateDirectory(logDirectory);
                string file = Path.Combine(logDirectory, DateTime.Now.ToString("yyyyMMdd_HHmmss") + "_AL-DataMigration_" + tag + ".log");
                if (file == LogFile) return;
                LogFile = file;
                File.AppendAllLines(LogFile, pending);
                pending.Clear();
            }
        }

        public void Write(string message)
        {
            string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + message;
            lock (sync)
            {
                if (LogFile == null)
                    pending.Add(line);
                else
                    File.AppendAllText(LogFile, line + System.Environment.NewLine);
            }
        }
    }
}
