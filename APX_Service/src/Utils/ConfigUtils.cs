/*
 * Reads and writes encrypted values in APX_Service.config, which sits beside the running
 * executable. Each AppSetting enum value maps to an appSettings key. Reading decrypts the stored
 * value, and saving encrypts the new value before writing it back. Any failure inside either
 * operation is reported as a ConfigException naming the setting.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using TelbeFen.Common;
using APX_Service.Core.Constants;

namespace APX_Service.Utils
{
    public static class ConfigUtils
    {
        public static class AppSettings
        {
            public const string Salt = "salt";
        }

        public class ConfigException : Exception
        {
            public AppSetting AppSetting { get; set; }

            public ConfigException(AppSetting appSetting, string message) : base(message)
            {
                AppSetting = appSetting;
            }
        }

        /// <summary>
        /// Every AppSetting needs an entry here. The lookup sits outside the try blocks, so a
        /// missing entry throws KeyNotFoundException rather than ConfigException.
        /// </summary>
        private static readonly Dictionary<AppSetting, string> AppSettings_Map = new Dictionary<AppSetting, string>()
        {
            {AppSetting.Salt, AppSettings.Salt},
        };

        private const string _key = "ENCRYPTION_KEY_PLACEHOLDER";

        public enum AppSetting
        {
            Salt = 0
        }

        public static string ReadApplicationSetting(AppSetting appSetting)
        {
            var setting = AppSettings_Map[appSetting];

            try
            {
                // A missing file or key leaves Settings[setting] null, so this line throws and
                // becomes the ConfigException below; a failed decrypt does the same.
                return CryptAES.Decrypt(GetConfiguration().AppSettings.Settings[setting].Value, _key);
            }
            catch (Exception e)
            {
                throw new ConfigException(appSetting, $@"Failed to read {setting}. Check that the config file is present and that there is a value for {setting}.");
            }
        }

        public static void SaveApplicationSetting(AppSetting appSetting, string value)
        {
            var setting = AppSettings_Map[appSetting];

            try
            {
                var config = GetConfiguration();
                var cryptValue = Crypt.Encrypt(value, _key);
                
                // The key is added when absent and overwritten otherwise, so saving twice keeps a
                // single entry.
                if (config.AppSettings.Settings[setting] == null)
                {
                    config.AppSettings.Settings.Add(setting, cryptValue);
                }
                else
                {
                    config.AppSettings.Settings[setting].Value = cryptValue;
                }

                // Modified mode writes only changed settings. RefreshSection drops the cached
                // appSettings section, so later ConfigurationManager reads see the new value.
                config.Save(ConfigurationSaveMode.Modified);
                ConfigurationManager.RefreshSection("appSettings");
            }
            catch (Exception e)
            {
                throw new ConfigException(appSetting, $@"Failed to save {setting}. Check that the config file is present.");
            }
        }

        static Configuration GetConfiguration()
        {
            // This uses the executable's folder rather than the working directory, which for a
            // Windows service is normally System32.
            var configDirPath = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);

            var configFileMap = new ExeConfigurationFileMap()
            {
                ExeConfigFilename = configDirPath + @"\" + @"APX_Service.config"
            };

            return ConfigurationManager.OpenMappedExeConfiguration(configFileMap, ConfigurationUserLevel.None);
        }
    }
}
