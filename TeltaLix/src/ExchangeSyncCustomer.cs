/*
 * Runs one full Exchange sync pass for a single customer database. It connects through
 * TeltaLixAds, checks the SyncExch365 settings in lawsysini against PMConfigGUID, then loads the
 * CLASS codes once and hands each user with syncmode 2 to a new ExchangeSyncUser, adding up their
 * throttle counts and times. An exception is logged and appended to the failure file, the reader,
 * connection and Npgsql pools are released in finally, and a summary is logged afterwards whatever
 * the outcome. LogLine writes to the per-customer CustomLogger and forwards to the log callback.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using Npgsql;
using Postgres.Data.Provider;
using System.Runtime.InteropServices;
using System.Threading;

namespace TeltaLix
{
    // One instance per AbacusPM customer to be configured for Exchange sync.
    // Uses a new worker instance for each user to sync
    internal class ExchangeSyncCustomer
    {        
        /// <summary>
        /// Callback that gets every line LogLine writes, in addition to the file logger; null means
        /// file logging only.
        /// </summary>
        public Action<string> log = null;

        /// <summary>
        /// Created at the start of ExFullSync from LogName and BaseLogPath, so before that call
        /// LogLine reaches only the callback.
        /// </summary>
        CustomLogger logger;

        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        public static extern void OutputDebugString(string message);

        /// <summary>
        /// Folder for this customer's logs; user logs go to its "users" subfolder, and the failure
        /// file goes here when pmDataDir is blank.
        /// </summary>
        public string BaseLogPath;
        public string LogName;
        /// <summary>
        /// Must equal the first '|' separated part of the ServerIDs setting, or the sync is refused
        /// and the customer disabled.
        /// </summary>
        public string PMConfigGUID = "";

        public string connStr { get; set; }     // aux connection string
        public string connFTStr { get; set; }        // connfile
        public string connSchema { get; set; } // 'connx' schema
        public string pmDataDir { get; set; } // Alternate DataDir directory

        /// <summary>
        /// disableCustomer becomes true only when the configuration check fails; an exception
        /// leaves it false. The token is checked before each user, so a cancel stops the loop
        /// between users.
        /// </summary>
        public void ExFullSync(CancellationToken? cancelToken, out bool disableCustomer)
        {
            logger = new CustomLogger(LogName, BaseLogPath);
            disableCustomer = false;
            DateTime dtmStart = DateTime.Now;
            DateTime dtmEnd = DateTime.Now;
            TeltaLixAds m_ads = null;
            NpgsqlDataReader ADSRec = null;
            AbacusPM pm = new AbacusPM((string l) => LogLine(l));
            // dataDir is derived from connFTStr and is passed to Connect and to every user sync,
            // and it heads the error text.
            string dataDir = pm.PathFromConnStr(connFTStr);
            // The failure file sits in pmDataDir when one is set, otherwise in this customer's log
            // folder (a PostgreSQL connection string names a host, not a data directory).
            string ESlogfile = Path.Combine(string.IsNullOrWhiteSpace(this.pmDataDir) ?
                BaseLogPath.Replace('\\', Path.DirectorySeparatorChar) : this.pmDataDir, "ExchangeSyncFailed.txt");

            // Throttle time is summed in milliseconds and divided by 1000.0 in the summary, so
            // 2500 is reported as 2.5 seconds.
            int totThrottleCount = 0;
            int totalThrottleTime = 0;

            try
            {
                LogLine("Connecting to PG database in " + dataDir);
                // Connect to the ADS database
                m_ads = new TeltaLixAds(connStr, connFTStr, connSchema, (string l) => LogLine(l));
                m_ads.Connect(dataDir, ESlogfile);

                bool ok = true;

                // Determine if exchangesync is configured for this customer database 
                var servers = m_ads.GetSysIniValue("SyncExch365", "ServerIDs", "");
                var mode = m_ads.GetSysIniValue("SyncExch365", "Enabled", "");
                // A value such as "abc|xyz" gives two parts; an empty value still gives one empty
                // element, so srvrs[0] can always be read below.
                var srvrs = servers.Split('|');
                // validate this configuration is still in sync
                if ((mode != "1" || string.IsNullOrWhiteSpace(PMConfigGUID) || (srvrs.Length != 2)) || srvrs[0] != PMConfigGUID)
                {
                    // Set when Enabled is not "1", the GUID is blank, ServerIDs lacks exactly two
                    // parts, or its first part differs from PMConfigGUID.
                    disableCustomer = true;
                    LogLine("Configuration doesn't match database, cannot run. Disabling ExchangeSync.");
                    // Clears the Enabled flag in the customer database as well, so the mismatch
                    // shows on that side too, unless another configuration's server id is stored there.
                    if (string.IsNullOrWhiteSpace(srvrs[0]) || srvrs[0] == PMConfigGUID)
                    {
                        int nrows = AdsPGHelper.ExecuteNonQuery(m_ads.dbFTCon, CommandType.Text,
                            "update lawsysini set value = '0' where section = 'SyncExch365' and key = 'Enabled'");
                    }
                    ok = false;
                }

                    if (ok)
                    {
                        // Get a list of all valid attendance codes
                        List<string> vaCodes = GetListOfCodes(m_ads, "CLASS");

                        // Only users with syncmode 2 are synced, in operator order, so the log
                        // follows that order.
                        ADSRec = m_ads.ExecuteSQLReader("select pk, operator from lawusers where syncmode = 2 order by operator", null);

                        while (ADSRec.Read())
                        {
                            // Breaking here still runs finally, which closes the reader and
                            // disconnects.
                            if (cancelToken?.IsCancellationRequested == true)
                                break;

                            pm.mOperator = (string)ADSRec["Operator"];      // we want the UserName for log messages
                            int PK = ADSRec.FieldGet<int>("PK");

                            // Each user gets its own worker but shares the same code list; LogName
                            // "srv.5432" and operator "JDOE" give the log name "srv.5432_JDOE".
                            var syncUser = new ExchangeSyncUser() { 
                                log = (string l) => LogLine(l), 
                                cancelToken = cancelToken, 
                                ClassList = vaCodes,
                                BaseLogPath = BaseLogPath + "\\users",
                                LogName = LogName + "_" + pm.mOperator
                            };
                            syncUser.SyncUser(PK, connStr, connFTStr, dataDir, ESlogfile, connSchema);
                            totThrottleCount += syncUser.nThrottleCount;
                            totalThrottleTime += syncUser.nThrottleTime;
                        }
                    }
            }
            catch (Exception e)
            {
                // The same text goes to the log and to the failure file.
                string s = "DataDir: " + dataDir + "\r\n" + pm.ErrorMsg(e);                  
                LogLine("Error synchronizing Customer: " + s);
                WriteTextFile(pm, dataDir, ESlogfile, s);
            }
            finally
            {
                if (ADSRec != null)
                    ADSRec.Close();
                m_ads?.Disconnect();
                // Fix Unpooled connection bug
                NpgsqlConnection.ClearAllPools();
            }

            // The summary is written after success, failure and cancellation alike.
            dtmEnd = DateTime.Now;
            LogLine("\r\n" + "".PadRight(80, '-') + "\r\nAllSync done.");
            LogLine("Overall Elapsed time: " + pm.ElapsedToText(dtmEnd.Subtract(dtmStart).TotalSeconds, 121, false));
            LogLine("Exchange Sync Finished  " + dtmEnd.ToLongDateString() + " " + dtmEnd.ToLongTimeString());
            // The count picks "time" or "times"; 1 gives "1 time".
            LogLine(string.Format(@"Sync was throttled by Exchange {0} {1} for {2}.", totThrottleCount,
                totThrottleCount == 1 ? "time" : "times", pm.ElapsedToText(totalThrottleTime/1000.0, 121, false)));
            LogLine("".PadRight(80, '=') + "\r\n");
        }

        #region Private Methods

        private static List<string> GetListOfCodes(TeltaLixAds ads, string codeType /* CLASS or FACCODE */)
        {
            List<string> codes = new List<string>();
            // Single quotes are doubled before the value is placed in the SQL text, so O'X becomes
            // O''X; null becomes an empty code type.
            string safeCodeType = (codeType ?? "").Replace("'", "''");
            NpgsqlDataReader ADSRec = ads.ExecuteSQLReader("select code from lawcodes where codetype='" + safeCodeType + "'", null);
            try
            {
                while (ADSRec.Read())
                {
                    // Codes are trimmed and upper-cased, so " ab " is stored as "AB"; blank codes
                    // are dropped.
                    string codeStr = ADSRec.FieldGet<string>("code").Trim().ToUpper();
                    // Blank values are considered a match for attendance & faccode
                    if (!string.IsNullOrWhiteSpace(codeStr))
                    {
                        codes.Add(codeStr);
                    }
                }
            }
            finally
            {
                if (ADSRec != null)
                    ADSRec.Close();
            }
            return codes;
        }

        /// <summary>
        /// Appends by reading the whole file and writing it back with a timestamped block. Nothing
        /// is written when pathLocation is empty. The read is outside the try, so only write
        /// failures are caught and logged here.
        /// </summary>
        private void WriteTextFile(AbacusPM pm, string pathLocation, string ESlogfile, string errorMsg)
        {
            // Function writes a text file in the lawtalk folder (on ADS Database server)
            if (!string.IsNullOrEmpty(pathLocation))
            {
                string strExceptCheck = "";
                if (File.Exists(ESlogfile))
                {
                    strExceptCheck = System.IO.File.ReadAllText(ESlogfile);
                }
                strExceptCheck += "\r\n" + DateTime.Now.ToString() + "\r\n" +
                    "====================\r\n" + errorMsg + "\r\n";

                try
                {
                    File.WriteAllText(ESlogfile, strExceptCheck);
                }
                catch (Exception e)
                {
                    LogLine("Unable to create " + ESlogfile + " " + pm.ErrorMsg(e));
                }
            }
        }

        private void LogLine(string line)
        {
            // logger is null until ExFullSync has run, hence the null-conditional call.
            logger?.LogInfo(line, LogName);
            if(log != null)
                log(line);
        }

        #endregion
    }
}
