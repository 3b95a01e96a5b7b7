using System.Collections.Concurrent;

namespace LorraTia.Common
{
    /// <summary>The process-wide settings, filled by the services from their app.config at start.</summary>
    public sealed class AppSettingsStore
    {
        private static readonly AppSettingsStore instance = new AppSettingsStore();
        private readonly ConcurrentDictionary<string, string> settings = new ConcurrentDictionary<string, string>();

        private AppSettingsStore() { }

        public static AppSettingsStore Instance { get { return instance; } }

        /// <summary>The value stored under key, or null where none is.</summary>
        public string GetSetting(string key)
        {
            string value;
            return key != null && settings.TryGetValue(key, out value) ? value : null;
        }

        public void AddSetting(string key, string value)
        {
            settings[key] = value;
        }
    }
}
