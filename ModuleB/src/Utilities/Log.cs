/*
 * Writes module messages through log4net at Info level with a "RAP:" prefix, optionally followed
 * by the JSON form of an object on a second entry. Initialize points the configured file appenders
 * at a chosen file and should run before any messages meant for that file are written.
 */
using log4net;
using log4net.Appender;
using NavigationApp.Infrastructure.Interfaces;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace ModuleB.Utilities
{
    public class Log : ILog_IntApp
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public void Write(string message)
        {
            string logmessage = "RAP: " + message;
            log.Info(logmessage);
        }
        public void Write(string message, Object obj)
        {
            string logmessage = "RAP:  " + message;
            log.Info(logmessage);
            string objContent = JsonConvert.SerializeObject(obj);
            log.Info("HDAL Obj:" + objContent);
        }
        public static void Initialize(string logDirectory, string fileName)
        {

            var fileAppenders = log4net.LogManager.GetRepository().GetAppenders().Where(iAppender => iAppender is FileAppender);
            foreach (FileAppender fileAppender in fileAppenders)
            {
                // ActivateOptions makes the appender reopen at the new path; setting File alone
                // does not take effect.
                fileAppender.File = Path.Combine(logDirectory, fileName);
                fileAppender.ActivateOptions();
            }
        }
    }
}
