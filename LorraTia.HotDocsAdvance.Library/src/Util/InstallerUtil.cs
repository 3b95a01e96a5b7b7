/*
 * Helpers for installing and configuring the Author add-on. They check the Windows uninstall
 * registry and running processes, keep license keys in an encrypted Config\Keys.txt under
 * settings.Dir_Base, and fetch the setup executable into that same Config folder if it is absent.
 * They then run the setup silently with elevation and copy the variable dictionary into the answer
 * templates folder. Callers combine them in this order: CheckForSetupFiles or DownloadSetupFiles
 * for the installer path, then RunSilentInstall and CopyVariableDictionary, with WriteLicencekey
 * and CheckLicensekey sharing one file format of one "name:encryptedValue" line per key.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using Microsoft.Win32;
using System.Text;

namespace LorraTia.HotDocsAdvance.Library.Util
{
    public static class InstallerUtil
    {

        /// <summary>
        /// Key handed to IEnc for both AddEnc and RemoveEnc, so values written by WriteLicencekey
        /// can only be read back by CheckLicensekey while it stays the same.
        /// </summary>
        private static readonly string EncKey = "ENCRYPTION_KEY_PLACEHOLDER";

        /// <summary>
        /// Returns true as soon as one uninstall entry's DisplayName equals p_name, ignoring case:
        /// first under the current user, then under the local machine, then under the Wow6432Node
        /// view of the local machine.
        /// </summary>
        public static bool IsApplicationInstalled(string p_name)
        {
            //32bit
            var registry_key = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
            if (ExistsInSubKey(Microsoft.Win32.Registry.CurrentUser, registry_key, "DisplayName", p_name))
                return true;

            registry_key = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
            if (ExistsInSubKey(Microsoft.Win32.Registry.LocalMachine, registry_key, "DisplayName", p_name))
                return true;

            //64bit  
            registry_key = @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall";
            if (ExistsInSubKey(Microsoft.Win32.Registry.LocalMachine, registry_key, "DisplayName", p_name))
                return true;

            return false;
        }

        /// <summary>
        /// Scans each child key of p_root\p_subKeyName and compares its p_attributeName value as a
        /// string; a missing root key or a value that is not a string counts as no match.
        /// </summary>
        private static bool ExistsInSubKey(RegistryKey p_root, string p_subKeyName, string p_attributeName, string p_name)
        {
            using (RegistryKey subkey = p_root.OpenSubKey(p_subKeyName))
            {
                if (subkey != null)
                {
                    foreach (string subkey_name in subkey.GetSubKeyNames())
                    {
                        using (RegistryKey key = subkey.OpenSubKey(subkey_name))
                        {
                            var displayName = key.GetValue(p_attributeName) as string;
                            // String.Equals with a null argument returns false, so entries without
                            // the attribute are skipped rather than failing.
                            if (p_name.Equals(displayName, StringComparison.OrdinalIgnoreCase))
                                return true;
                        }
                    }
                }
            }
            return false;
        }


        internal static bool IsWordOpen()
        {
            // Counts any running process named winword on the local machine, so a single open Word
            // instance makes this true.
            if (Process.GetProcessesByName("winword").Length > 0)
                return true;
            return false;
        }

        /// <summary>
        /// Looks up KeyName in Config\Keys.txt and, on a hit, replaces KeyValue with the decrypted
        /// value; when nothing is found, KeyValue stays as passed, with null or whitespace turned
        /// into "".
        /// </summary>
        public static bool CheckLicensekey(Settings settings, IEnc enc, string KeyName, ref string KeyValue, ILog log)
        {
            KeyValue = string.IsNullOrWhiteSpace(KeyValue) ? "" : KeyValue;

            string directoryPath;
            directoryPath = Path.Combine(settings.Dir_Base, @"Config");

            string filePath = Path.Combine(directoryPath, @"Keys.txt");

            // Creates the Config folder even when only reading, so it exists after the first call
            // whether or not the key file does.
            Directory.CreateDirectory(directoryPath);
            if (!File.Exists(filePath))
                return false;

            foreach (var line in File.ReadAllLines(filePath))
            {
                // The first line containing KeyName anywhere wins. With the line "Author:xyz" and
                // KeyName "Author", Split gives ["Author","xyz"] and "xyz" is what gets decrypted.
                if (line.Contains(KeyName))
                {
                    var keyvalue = line.Split(':');

                    KeyValue = enc.RemoveEnc(keyvalue[1], EncKey);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Creates, updates or appends the "name:encryptedValue" line for KeyName. Any I/O or
        /// encryption exception is turned into a false return with the reason in msg and the log.
        /// </summary>
        public static bool WriteLicencekey(Settings settings, IEnc enc, string KeyName, string KeyValue, ILog log, out string msg)
        {
            string directoryPath;

            directoryPath = Path.Combine(settings.Dir_Base, @"Config");
            string filePath = Path.Combine(directoryPath, @"Keys.txt");
            msg = "";
            try
            {
                Directory.CreateDirectory(directoryPath);
                if (!File.Exists(filePath))
                {
                    string encKeyValue = enc.AddEnc(KeyValue, EncKey);
                    string[] writeText = { KeyName + ":" + encKeyValue };

                    File.WriteAllLines(filePath, writeText, Encoding.UTF8);
                }
                else
                {
                    //We have a file, now see if we have the keyname and update it; otherwise append it.

                    string encKeyValue = enc.AddEnc(KeyValue, EncKey);

                    // Encryption happens before this call because the lookup overwrites KeyValue
                    // through ref with the value already stored; it is only used here to know
                    // whether the key exists.
                    if (CheckLicensekey(settings, enc, KeyName, ref KeyValue, log))
                    {

                        //To update the existing one.
                        var readText = File.ReadAllLines(filePath);

                        List<string> writeText = new List<string>();

                        foreach (var line in readText)
                        {
                            // Every line containing KeyName is replaced, and all other lines are
                            // kept in their original order.
                            if (line.Contains(KeyName))
                            {
                                writeText.Add(KeyName + ":" + encKeyValue);
                                continue;
                            }
                            writeText.Add(line);
                        }

                        File.WriteAllLines(filePath, writeText, Encoding.UTF8);
                    }
                    else
                    {
                        //Just append it
                        string[] writeText = { KeyName + ":" + encKeyValue };
                        File.AppendAllLines(filePath, writeText, Encoding.UTF8);

                    }
                }
            }
            catch (Exception ex)
            {
                msg = $"Failed to write license key to config file.  {ex.Message}";
                log.Write("Failed to write license key to config file.  " + ex.Message);
                return false;
            }
            return true;

        }

        /// <summary>
        /// Picks setup64.exe or setup.exe inside Config. fileNamePath is set even when the file is
        /// missing, so callers can use it as the download target.
        /// </summary>
        public static bool CheckForSetupFiles(Settings settings, bool is64Bit, out string fileNamePath)
        {
            string directoryPath;

            directoryPath = Path.Combine(settings.Dir_Base, @"Config");

            string filePath = "";

            if (is64Bit)
            {
                filePath = Path.Combine(directoryPath, @"setup64.exe");
            }
            else
            {
                filePath = Path.Combine(directoryPath, @"setup.exe");
            }
            Directory.CreateDirectory(directoryPath);

            bool result = File.Exists(filePath);
            fileNamePath = filePath;
            return result;
        }

        /// <summary>
        /// Downloads the matching setup executable into Config only when it is not there yet. It
        /// returns "" when the file already exists and otherwise whatever GetContentFilesAsync
        /// returns.
        /// </summary>
        public static async System.Threading.Tasks.Task<string> DownloadSetupFiles(Settings settings, bool is64Bit, ILog log)
        {
            string directoryPath;

            directoryPath = Path.Combine(settings.Dir_Base, @"Config");
            string targetUrlFileName = "";
            string DownloadPath = "";

            string ConfigFilePath = "";
            string result = "";


            if (is64Bit)
            {
                targetUrlFileName = "setup64.exe";
                ConfigFilePath = Path.Combine(directoryPath, targetUrlFileName);

                // The file name is appended straight onto InstallHD_DownloadUrl, so that URL must
                // already end with its path separator.
                DownloadPath = settings.InstallHD_DownloadUrl + targetUrlFileName;
            }
            else
            {
                targetUrlFileName = "setup.exe";
                ConfigFilePath = Path.Combine(directoryPath, targetUrlFileName);
                DownloadPath = settings.InstallHD_DownloadUrl + targetUrlFileName;
            }

            Directory.CreateDirectory(directoryPath);



            if (!File.Exists(ConfigFilePath))
            {
                // A bearer token is requested only when a download is actually needed.
                string bearerToken = await AuthorizationService.GetTokenIfNotFound(settings, log);

                var repositoryCRUD = new RepositoryCRUD();

                result = await repositoryCRUD.GetContentFilesAsync(Guid.NewGuid(), DownloadPath, settings, ConfigFilePath, bearerToken, log);
            }





            return result;
        }




        /// <summary>
        /// Runs the InstallShield setup elevated and waits for it. It returns true once the process
        /// exits, whatever its exit code, which is only logged; a start failure, such as the
        /// elevation prompt being declined, returns false with msg set.
        /// </summary>
        public static bool RunSilentInstall(Settings settings, string licenseKey, string filePath, ILog log, out string msg)
        {
            msg = "";
            bool isUncDir = FileUtil.IsUnc(settings.InstallHD_Dir);
            log?.Write(string.Format("Is the install dir a UNC Path? {0}  {1}", isUncDir, settings.InstallHD_Dir));
            // "setup.exe" and "setup64.exe" is provided by HD Author
            string varDictionary = System.IO.Path.Combine(settings.InstallHD_VariableDictionary, @"HotDocsAdv.hdv");

            // GetDirectoryName yields the parent folder: "C:\A\B" gives "C:\A", while "C:\A\B\"
            // gives "C:\A\B".
            string defaultSaveDir = System.IO.Path.GetDirectoryName(settings.InstallHD_Dir);
            string logOut = System.IO.Path.Combine(settings.Dir_Base, @"Config", @"HDAuthorsetupexe.log");

            ProcessStartInfo processInfo = new ProcessStartInfo();
            processInfo.CreateNoWindow = false;
            // Shell execution is needed for the "runas" verb to take effect.
            processInfo.UseShellExecute = true;
            processInfo.FileName = filePath;
            processInfo.WindowStyle = ProcessWindowStyle.Hidden;
            processInfo.Verb = "runas"; //Must request permission - shows a permissions pop-up.

            // Quotes and backslashes are stripped so the key cannot break out of the escaped
            // \"...\" quoting nested inside the /v argument.
            string safeLicenseKey = (licenseKey ?? "").Replace("\"", "").Replace("\\", "");

            string compiledArguments = "";

            // With key ABC the result is /s /v"LICENSEKEY=\"ABC\"
            // VARIABLEDICTIONARYLOCATION=\"...\HotDocsAdv.hdv\" DEFAULTWORKSPACEDIR=\"...\" /qn"
            // /debuglog. Everything inside /v"..." is passed on to the MSI installer, and /qn runs
            // it with no UI.
            compiledArguments += "/s" + " " + @"/v" + "\"";
            compiledArguments = compiledArguments + "LICENSEKEY" + "=" + "\\\"" + safeLicenseKey + "\\\"" + " ";
            compiledArguments = compiledArguments + "VARIABLEDICTIONARYLOCATION" + "=" + "\\\"" + varDictionary + "\\\"" + " ";
            compiledArguments = compiledArguments + "DEFAULTWORKSPACEDIR" + "=" + "\\\"" + defaultSaveDir + "\\\"" + " ";

            compiledArguments = compiledArguments + @"/qn";
            compiledArguments = compiledArguments + "\" ";
            compiledArguments = compiledArguments + @"/debuglog";

            processInfo.Arguments = compiledArguments;

            log?.Write("Silent Installer Command File." + processInfo.FileName);
            // The license key is masked in the logged arguments; an empty key leaves nothing to
            // mask.
            log?.Write("Silent Installer Command Args." + (string.IsNullOrEmpty(safeLicenseKey) ? compiledArguments : compiledArguments.Replace(safeLicenseKey, "********")));

            try
            {
                // Start the process with the info we specified.
                // Call WaitForExit and then the using statement will close.
                using (Process exeProcess = Process.Start(processInfo))
                {
                    exeProcess.WaitForExit();
                    log?.Write(string.Format("InstallShield Process Exit Code: {0}", exeProcess.ExitCode));

                    return true;
                }
            }
            catch (Exception ex)
            {
                msg = "Silent Installer failed." + ex.Message;
                log?.Write("Silent Installer failed." + ex.Message);
                return false;
            }
        }





        /// <summary>
        /// Copies HotDocsAdv.hdv from InstallHD_VariableDictionary to variabledictionary.hvd in
        /// Dir_AnswerTemplates, overwriting any existing copy. A missing source, a target reported
        /// as open, or any exception returns false with msg set.
        /// </summary>
        public static bool CopyVariableDictionary(Settings settings, ILog log, out string msg)
        {
            string varDictionarySource = Path.Combine(settings.InstallHD_VariableDictionary, "HotDocsAdv.hdv");

            string varDictSource = settings.Dir_AnswerTemplates;

            string varDictTarget = Path.Combine(varDictSource, "variabledictionary.hvd");

            msg = "";
            try
            {
                var directory = new DirectoryInfo(varDictSource);

                if (!File.Exists(varDictionarySource))
                {
                    msg = $"Variable Dictonary file not found. Expected it here: {varDictionarySource}";
                    log?.Write($"Variable Dictonary file not found. Expected it here: {varDictionarySource}");
                    return false;
                }

                MSWordUtil mSWordUtil = new MSWordUtil();
                string message;
                // The copy is skipped when this check reports the target as open, so an open file
                // produces a message instead of an overwrite attempt.
                bool isOpen = mSWordUtil.IsFileOpen(varDictTarget, out message);
                log?.Write($"IsFileOpen check returned: {isOpen}. File: {varDictTarget}. {message}");

                if (isOpen)
                {
                    msg = $"Copying Variable Dictionary failed.  File may be in use.  Author installed, but custom dictionary fields will not be available. ";
                    log?.Write($"Copying Variable Dictionary failed. File may be in use.  Author installed, but custom dictionary fields will not be available. ");
                    return false;
                }
                else
                {

                    FileInfo f = new FileInfo(varDictionarySource);
                    f.CopyTo(varDictTarget, true);
                }





                return true;
            }
            catch (Exception ex)
            {
                msg = $"Copying Variable Dictionary failed. Author installed, but custom dictionary fields will not be available. {ex.Message}";
                log?.Write($"Copying Variable Dictionary failed. Author installed, but custom dictionary fields will not be available. {ex.Message}");
                return false;
            }


        }




    }
}
