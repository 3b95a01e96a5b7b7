using log4net;
using log4net.Appender;
using NavigationApp.Infrastructure.Interfaces;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace ModuleA.Utilities
{
    /// <summary>
    /// Log writer for this module (and for the document-assembly library it calls); entries get the
    /// "HDI:" prefix and are written at Info level.
    /// </summary>
    public class Log : LorraTia.HotDocsAdvance.Library.ILog, ILog_IntApp
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public void Write(string message)
        {
            log.Info("HDI: " + message);
        }

        public void Write(string message, Object obj)
        {
            log.Info("HDI: " + message);
            log.Info("HDI Obj:" + JsonConvert.SerializeObject(obj));
        }

        /// <summary>
        /// Points every file appender in the default log4net repository at logDirectory\HotDocsForms.log.
        /// </summary>
        public static void Initialize(string logDirectory)
        {
            var fileAppenders = LogManager.GetRepository().GetAppenders().Where(iAppender => iAppender is FileAppender);
            foreach (FileAppender fileAppender in fileAppenders)
            {
                fileAppender.File = Path.Combine(logDirectory, "HotDocsForms.log");
                fileAppender.ActivateOptions();
            }
        }
    }
}
