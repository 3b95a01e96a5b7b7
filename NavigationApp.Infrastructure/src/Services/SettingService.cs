/*
 * Stores and reads string settings as values under one fixed key in the current user's registry
 * hive, either raw or as JSON through Json.NET. The write methods create the key if it is missing
 * and turn any exception into a false result. The read methods return null or default(T) when the
 * key or the value is absent.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using System;

namespace NavigationApp.Infrastructure.Services
{
    public class SettingService : ISettingService
    {
        public class DefaultFavoriteModel
        {
            public Guid Id { get; set; }
        }

        public bool AddToRegistry(string settingName, string settingValue)
        {
            try
            {
                // CreateSubKey opens the key for writing and creates it first if it is missing, so
                // the first save needs no setup.
                RegistryKey key = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Abacus Data Systems\HotDocsAdvance\Settings"); key.SetValue(settingName, settingValue);
                key.Close();
                return true;
            }
            catch
            {
                return false;
            }
        }

        public string GetFromRegistry(string settingName)
        {
            // OpenSubKey opens a subKey as read-only    
            RegistryKey key = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Abacus Data Systems\HotDocsAdvance\Settings");
            if (key != null)
            {
                //If the RegistryKey exists I get its value 
                //or null is returned.
                string regValue = key.GetValue(settingName)?.ToString();
                key.Close();
                return regValue;
            }
            else
            {
                return null;
            }
        }

        public bool AddToRegistrySerialize<T>(string settingName, T settingValue)
        {
            try
            {
                RegistryKey key = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Abacus Data Systems\HotDocsAdvance\Settings");
                // The value is stored as JSON text, so an int 5 becomes 5 and a string abc becomes
                // "abc" with quotes. Values written raw by AddToRegistry are not JSON in general,
                // so they should be read with GetFromRegistry.
                string settingStr = JsonConvert.SerializeObject(settingValue);
                key.SetValue(settingName, settingStr);
                key.Close();
                return true;
            }
            catch
            {
                return false;
            }
        }

        public T GetFromRegistryDeserialize<T>(string settingName)
        {
            // OpenSubKey opens a subKey as read-only    
            RegistryKey key = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Abacus Data Systems\HotDocsAdvance\Settings");
            if (key != null)
            {
                //If the RegistryKey exists I get its value 
                //or null is returned.
                string regValue = key.GetValue(settingName)?.ToString();
                key.Close();
                // Deserialization is outside any try block, so malformed JSON throws to the
                // caller, while a missing value gives default(T).
                return regValue == null ? default(T) : JsonConvert.DeserializeObject<T>(regValue);
            }
            else
            {
                return default(T);
            }
        }
    }
}
