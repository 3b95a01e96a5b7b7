/*
 * Reads a named string from the configuration file's appSettings section through
 * ConfigurationManager; a key that is absent there yields null.
 */
using System.Configuration;

namespace OTExchange.Core.Client.AppSettings
{
    public class AppSettings : IAppSettings
    {
        public AppSettings()
        {
            
        }
        public string GetValue(string key)
        {
            return ConfigurationManager.AppSettings[key];
        }
    }
}
