/*
 * Keeps the customer sync configurations read from string values under a registry key and runs
 * ExchangeSyncCustomer for those that are due. ReadConfig rebuilds the dictionary keyed by value
 * name, decoding each value through Connx and carrying over nextRun for names already known, so it
 * must run before Run. Run is meant to be called repeatedly: each call walks the customers, skips
 * disabled or not-yet-due ones and syncs the rest. A customer whose configuration no longer
 * matches has its registry value removed by DeleteConfig, but it stays in the dictionary until the
 * next ReadConfig.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Security.Permissions;
using System.Threading;
using System.Timers;
using TeltaLix;

namespace TeltaLix
{
    public class ExchangeSyncScheduler
    {
        public class CustomerConfig
        {
            public string id;
            public int interval;
            public string connStr;
            public string connFTStr;
            /// <summary>
            /// A new entry starts at the read time, so it is due on the first Run after it appears.
            /// </summary>
            public DateTime nextRun;
            public string guid;
            public string schema;
            public string pmDataDir;
        }

        /// <summary>
        /// Null until ReadConfig has run; Run enumerates it directly.
        /// </summary>
        Dictionary<string, CustomerConfig> datadirs;
        public Action<string> log = null;

        public void ReadConfig()
        {
            // The old dictionary is kept only to copy schedules across, so rereading the registry
            // does not make every customer run at once.
            Dictionary<string, CustomerConfig> previous = datadirs;
            datadirs = new Dictionary<string, CustomerConfig>();
            // On a 64-bit OS the WOW6432Node path reaches the 32-bit registry view.
            string REGKEY = Environment.Is64BitOperatingSystem ? 
                "SOFTWARE\\WOW6432Node\\Abacus Data Systems\\v23\\ExchangePG" : 
                "SOFTWARE\\Abacus Data Systems\\v23\\ExchangePG";

            RegistryKey regAbDateInfo = null;
            try
            {
                regAbDateInfo = Registry.LocalMachine.OpenSubKey(REGKEY);

                foreach (string s in regAbDateInfo.GetValueNames())
                {
                    RegistryValueKind valueKind = regAbDateInfo.GetValueKind(s);
                    // Values of any other kind are ignored.
                    if (valueKind == RegistryValueKind.String)
                    {
                        // The per-value try means one bad value is logged and skipped while the
                        // rest still load.
                        try
                        {
                            string rawvalue = regAbDateInfo.GetValue(s).ToString();
                            Console.WriteLine($"\tValue: {s} - {valueKind}");

                            // Parse the registry value string which is JSON
                            DateTime now = DateTime.Now;
                            Connx config = new Connx();
                            config.DeserializeConnxData(rawvalue);
                            // The password is derived from Prefix, Username and the PasswordKey
                            // setting instead of being read from the stored value.
                            config.Password = StringExtensions.pwdConv(config.Prefix, config.Username, Properties.Settings.Default.PasswordKey);
                            string connStr = config.GetConnxStr();
                            string connFTStr = config.GetConnxStr(); // connection string for connfile on customer server
                            // A non-numeric Interval throws here, and the value is skipped by the
                            // catch below.
                            int interval = int.Parse(config.Interval);
                            string guid = config.Guid;
                            string schema = config.Schema;
                            string pmDataDir = config.PMDataDir;

                            // create the config object
                            var customer = new CustomerConfig()
                            {
                                id = s,
                                interval = interval,
                                connStr = connStr,
                                connFTStr = connFTStr,
                                nextRun = now,
                                guid = guid,
                                schema = schema,
                                pmDataDir = pmDataDir
                            };
                            datadirs.Add(s, customer); // add it to the collection
                            // For example, a customer already scheduled for 10:30 keeps 10:30
                            // instead of being reset to now; this works after Add because the
                            // dictionary holds the same object.
                            if (previous?.ContainsKey(s) == true)
                            {
                                customer.nextRun = previous[s].nextRun;
                            }
                        }
                        catch(Exception ex)
                        {
                            log("Exception while procesing registry: " + ex.Message);
                        }
                    }
                }
            }
            finally
            {
                regAbDateInfo?.Close();
            }
        }

        /// <summary>
        /// Opens the key writable; any failure, including a missing key or value, is logged and not
        /// thrown.
        /// </summary>
        public void DeleteConfig(string configName)
        {
            string REGKEY = Environment.Is64BitOperatingSystem ?
                "SOFTWARE\\WOW6432Node\\Abacus Data Systems\\v23\\ExchangePG" :
                "SOFTWARE\\Abacus Data Systems\\v23\\ExchangePG";

            RegistryKey regAbDateInfo = null;
            try
            {
                regAbDateInfo = Registry.LocalMachine.OpenSubKey(REGKEY, true);
                regAbDateInfo.DeleteValue(configName);
                LogLine("Synchronization disabled in registry for " + configName);
            }
            catch(Exception ex)
            {
                LogLine("Error disabling synch in registry: " + ex.Message);
            }
            finally
            {
                regAbDateInfo?.Close();
            }
        }

        public void Run(CancellationToken? cancelToken)
        {
            // iterate through each customer that has been inicluded
            foreach(var kvp in datadirs)
            {
                if (cancelToken?.IsCancellationRequested == true)
                    break;

                DateTime now = DateTime.Now;
                // An interval of 0 or below disables the customer without removing it.
                if (kvp.Value.interval < 1)
                {
                    log("synch disabled for " + kvp.Key);
                }
                else if (kvp.Value.nextRun > now)
                {
                    log($"Sync will run for {kvp.Key} at {kvp.Value.nextRun}");
                }
                else
                {
                    LogLine("running synch for " + kvp.Key);
                    // The next run is set before the sync starts, so with interval 15 a start at
                    // 10:00 gives 10:15; a sync lasting 20 minutes is then due again on the next
                    // Run.
                    kvp.Value.nextRun = now.AddMinutes(kvp.Value.interval);
                    // Colons become dots for the log folder and name, so "srv:5432" becomes
                    // "srv.5432".
                    string cleanedval = kvp.Key.Replace(':', '.');
                    ExchangeSyncCustomer xcust = new ExchangeSyncCustomer() {
                        log = (string l) => LogLine(l),
                        connStr = kvp.Value.connStr,
                        connFTStr = kvp.Value.connFTStr,
                        PMConfigGUID = kvp.Value.guid,
                        BaseLogPath = this.BaseLogPath + "\\" + cleanedval,
                        LogName = cleanedval,
                        connSchema = kvp.Value.schema,
                        pmDataDir = kvp.Value.pmDataDir
                    };
                    // The sync runs synchronously, so customers are processed one after another.
                    xcust.ExFullSync(cancelToken, out bool disableCustomer);
                    if(disableCustomer)
                    {
                        // Removes the registry value, so the customer drops out at the next
                        // ReadConfig.
                        this.DeleteConfig(kvp.Value.id);
                    }
                }
            }
        }

        /// <summary>
        /// Root log folder; each customer gets a subfolder named after its cleaned key.
        /// </summary>
        public string BaseLogPath = "";

        private void LogLine(string line)
        {
            if(log != null)
                log(line);
        }
    }
}
