/*
 * Derives the folders the app uses from the configuration exposed by IStdComm. Each method returns
 * an empty string when communication is not initialized, so callers can fall back to their own
 * defaults. Three of the methods also create their folder, which does nothing if it already
 * exists.
 */
using System.IO;
using LorraTia.PM.StdComm;

namespace ModuleA.ZalsaLix
{
    public static class GetALSettings
    {
        public static string GetALTemplateDirectory(IStdComm stdComm)
        {
            if (stdComm.Initialized)
            {
                ZalsaLixConfig config = stdComm.ALConfig;
                // Path.Combine with one argument returns the folder unchanged.
                return Path.Combine(config.HDTemplatesFolder);
            }
            return "";
        }
        public static string GetHDWorkspaceDirectory(IStdComm stdComm)
        {
            if (stdComm.Initialized)
            {
                // Only the path is built here; this folder is not created, unlike the temporary,
                // working-file and log folders.
                return Path.Combine(stdComm.ALConfig.HDTemplatesFolder, "Author Templates");
            }
            return "";
        }
        public static string GetALTemporaryDirectory(IStdComm stdComm)
        {
            if (stdComm.Initialized)
            {
                string path = Path.Combine(stdComm.ALConfig.TempFolder, "hotdocsint");
                Directory.CreateDirectory(path);
                return path;
            }
            return "";
        }   
        public static string GetHDWorkingFileDirectory(IStdComm stdComm)
        {
            if (stdComm.Initialized)
            {
                string path = Path.Combine(stdComm.ALConfig.HDInstallerFolder, "HotDocsConfig");
                Directory.CreateDirectory(path);
                return path;
            }
            return "";
        }
        public static string GetALLogDirectory(IStdComm stdComm)
        {
            if (stdComm.Initialized)
            {
                ZalsaLixConfig config = stdComm.ALConfig;
                string path = Path.Combine(config.LogsFolder);
                Directory.CreateDirectory(path);
                return path;
            }
            return "";
        }
    }
}
