/*
 * Reads service settings from a fixed key under HKEY_LOCAL_MACHINE. Each RegistrySetting maps to a
 * value name and to a flag saying whether the stored value is encrypted, and encrypted values are
 * decrypted before being returned. Every failure, including a missing key or value, is rethrown as
 * a RegistryException carrying the setting and the original message.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;
using TelbeFen.Common;

namespace APX_Service.Utils
{
    public class RegistryUtils
    {
        public static class RegistrySettings
        {
            public const string DataDir = "DataDir";
            public const string Key = "Key";
            public const string Name = "Name";
            public const string CID = "CID";
        }

        public class RegistryException : Exception
        {
            public RegistrySetting RegistrySetting { get; set; }

            public RegistryException(RegistrySetting registrySetting, string message) : base(message)
            {
                RegistrySetting = registrySetting;
            }
        }

        /// <summary>
        /// On a 64-bit OS the path goes through WOW6432Node, where the 32-bit view of the key is
        /// kept.
        /// </summary>
        static readonly string subkey = Environment.Is64BitOperatingSystem
            ? @"SOFTWARE\WOW6432Node\MelveRex\v23\APXService"
            : @"SOFTWARE\MelveRex\v23\APXService";

        private static readonly Dictionary<RegistrySetting, string> AppSettings_Map = new Dictionary<RegistrySetting, string>()
        {
            { RegistrySetting.DataDir, RegistrySettings.DataDir },
            { RegistrySetting.Key, RegistrySettings.Key },
            { RegistrySetting.Name, RegistrySettings.Name },
            { RegistrySetting.CID, RegistrySettings.CID }
        };

        private const string _key = "ENCRYPTION_KEY_PLACEHOLDER";

        /// <summary>
        /// Key and Name are decrypted after reading; DataDir and CID are returned as stored.
        /// </summary>
        private static readonly Dictionary<RegistrySetting, bool> AppSettings_EncryptMap = new Dictionary<RegistrySetting, bool>()
        {
            { RegistrySetting.DataDir, false },
            { RegistrySetting.Key, true },
            { RegistrySetting.Name, true },
            { RegistrySetting.CID, false }
        };

        public enum RegistrySetting
        {
            DataDir = 1,
            Key = 2,
            Name = 3,
            /// <summary>
            /// It has no explicit value, so CID is 4, following Name = 3.
            /// </summary>
            CID
        }

        public static string ReadRegistrySetting(RegistrySetting regSetting)
        {
            var setting = AppSettings_Map[regSetting];

            try
            {
                // A missing subkey makes OpenSubKey return null, and a missing value makes
                // GetValue return null. Either way this line throws, and the catch turns that into
                // a RegistryException.
                var registryValue = Registry.LocalMachine.OpenSubKey(subkey).GetValue(setting).ToString();

                var value = AppSettings_EncryptMap[regSetting]
                    ? CryptAES.Decrypt(registryValue, _key)
                    : registryValue;

                if (value == null)
                {
                    throw new Exception("Value is null.");
                }

                return value;
            }
            catch (Exception e)
            {
                throw new RegistryException(regSetting,
                    $@"Failed to read {setting} from registry. Check that there is a key and value for {setting} in the registry. {e.Message}");
            }
        }
    }
}
