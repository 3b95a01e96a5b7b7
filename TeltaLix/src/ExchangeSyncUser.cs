/*
 * Runs one operator's Exchange synchronisation against the practice database: SyncUser loads
 * system settings, the user row and the operator's persisted JSON settings, builds an Exchange
 * client, checks mailbox access, and then syncs names, events and to-dos in that order. Non-fatal
 * setup problems are collected in syncError and stored in the sync status once that status has
 * been read. Fields set here, such as pm, ads, cfg, syncStatus, logger and the counters, are
 * shared with the sync methods. UpdatePersistJson writes renewed tokens back into the stored
 * settings row.
 */
using System;
using Npgsql;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml;
using Newtonsoft.Json;


namespace TeltaLix
{
    public partial class ExchangeSyncUser
    {
        /// <summary>
        /// Query helper over the connection string and schema given to SyncUser. It is also passed
        /// to UpdatePersistJson when tokens are renewed.
        /// </summary>
        public PostgresDML                        postgresDML;
        public PostgresDML_Schema                 postgresDML_Schema;
        /// <summary>
        /// Logging callback assigned by the caller.
        /// </summary>
        public Action<string>                     log;
        /// <summary>
        /// Created in SyncUser only when a log file is wanted, and disposed in SyncUser's finally
        /// block.
        /// </summary>
        private CustomLogger                      logger;
        public string                             BaseLogPath;
        public string                             LogName;
        TeltaLixAds                                ads;
        /// <summary>
        /// Deserialized from the SYNCEXCH365 lawpersist JSON. It stays null when the operator has
        /// no such row.
        /// </summary>
        public SyncExch365Cfg                     cfg;
        /// <summary>
        /// Read from the SYNCEXCH365STATUS row. It is saved back after error, credential and
        /// end-of-run changes.
        /// </summary>
        SyncExch365Status                         syncStatus;
        EthicalWallConfig                         ews;
        List<LawDict>                             lawdict;
        /// <summary>
        /// Defaults to the local zone. It is replaced by the PM TimeZone id only when that id
        /// resolves.
        /// </summary>
        TimeZoneInfo                              timeZoneInfo;

        public string connxString { get; set; }
        /// <summary>
        /// Checked between sync phases. A cancellation throws, and the outer catch in SyncUser logs
        /// it.
        /// </summary>
        public CancellationToken? cancelToken = null;
        public List<string> ClassList = null;

        /// <summary>
        /// These three values serve both as LogActivity levels and as per-type sync settings. A
        /// setting below OLSync_None means that type is synced.
        /// </summary>
        const int                                 OLSync_TwoWay = 1;
        const int                                 OLSync_OneWay = 2;
        const int                                 OLSync_None = 3;

        const int                                 ES_WHO = 0, ES_WHAT = 1, ES_LastFirst = 2, ES_Matter = 3, ES_Note = 4;


        /// <summary>
        /// True only when cfg exists, the server type is Exchange365 and cExchApi equals "graph" in
        /// any letter case. Otherwise EWS is used.
        /// </summary>
        internal bool IsGraph => cfg == null ? false : cfg.nServerType == (int)ExchangeClient.ExchangeServerType.Exchange365 && !string.IsNullOrEmpty(cfg.cExchApi) && cfg.cExchApi.ToLower() == "graph";

        /// <summary>
        /// Windows API call that sends text to an attached debugger.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("kernel32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        public static extern void OutputDebugString(string message);

        /// <summary>
        /// Runs the full sync for the lawusers row with primary key userPK. Errors are caught,
        /// logged and appended to ESlogfile under pathLocation rather than thrown to the caller.
        /// </summary>
        public void SyncUser(int userPK, string connStr, string connFTStr, string pathLocation, string ESlogfile, string schema)
        {
            // The query ids are defaults that cfg overwrites. The expression strings stay empty
            // unless a lawquery row supplies SQL text.
            string        cTime, cNameQryID = "ACTIVE", cNameExpression = "", cEventQryID = "SYN_EVNT", cEventExpression = "";
            string        cToDoQryID = "SYN_TODO", cToDoExpression = "";
            string        cDateFormat, cVersion = "";
            NpgsqlCommand dbcmd;
            NpgsqlParameter parm;
            object objValue;
            ExchangeClientBase exEW;
            int logLevel = 1;
            // The end time is set just before the closing log lines. It is used to compute elapsed
            // time from dtStart.
            DateTime tLawexOLEnd = DateTime.Now;
            DateTime dtStart;
            Assembly assembly = Assembly.GetExecutingAssembly();
            FileVersionInfo versInfo = FileVersionInfo.GetVersionInfo(assembly.Location);
            string syncError = "";

            // Both helpers share the same connection string and schema.
            postgresDML = new PostgresDML(new ConnectionInfo("", "", "", connStr, 0, schema));
            postgresDML_Schema = new PostgresDML_Schema(new ConnectionInfo("", "", "", connStr, 0, schema));
            connxString = connStr;

            try
            {
                // pm is created first so the catch block can format later exceptions with
                // pm.ErrorMsg.
                pm = new AbacusPM(l => LogLine(l));
                ads = new TeltaLixAds(connStr, connFTStr, schema, l => LogLine(l));
                ads.Connect();
                // One command object is reused for the three lawquery lookups. Parameters are
                // cleared after each lookup so the names do not pile up.
                dbcmd = ads.dbCon.CreateCommand();
                dbcmd.CommandType = System.Data.CommandType.Text;

                cTime = pm.Time4Stamps(postgresDML);

                try
                {
                    // A failure here is not fatal. The message is added to syncError and the sync
                    // carries on.
                    lawsysini = postgresDML.Query<LawSysIni>("Select * from lawsysini;");
                }
                catch (NpgsqlException ex)
                {
                    syncError += (String.IsNullOrWhiteSpace(syncError) ? "" : "\r\n") + ads.AdsErrorMsg(ex, "ExchangeSyncUser.SyncUser()");
                }
                catch (Exception ex)
                {
                    var msg = "Unable to open LawSysIni.adt; using default values.\r\n" + pm.ErrorMsg(ex);
                    LogLine(msg);
                    syncError += (String.IsNullOrWhiteSpace(syncError) ? "" : "\r\n") + msg;
                }

                // A separate connection is opened only to read LogActivity, then closed. If the
                // setting is missing, 1 is used.
                var lawads = new TeltaLixAds(connStr, connFTStr, schema, l => LogLine(l));
                lawads.Connect();
                logLevel = lawads.GetSysIniValue("OLSync", "LogActivity", OLSync_TwoWay);
                lawads.Disconnect();
                // A level of 2 always gets a log file. Level 1 may get one later, depending on
                // needFullSync.
                if (logLevel == OLSync_OneWay) logger = new CustomLogger(LogName, BaseLogPath);

                var lawsys = postgresDML.Query<LawSys>("Select * from lawsys;").FirstOrDefault();
                cVersion = lawsys.Version;
                // The stored format is widened for .NET. For example, "mm/dd/yy" becomes
                // "mm/dd/yyyy" and then "MM/dd/yyyy".
                cDateFormat = lawsys.DateFormat.Replace("yy", "yyyy").Replace("mm", "MM");
                var cTimeZone = lawsys.TimeZone?.Trim();
                // The zone is assigned before the lookup. An empty or unknown zone id therefore
                // leaves the local zone in place, and only the unknown id is logged as an error.
                timeZoneInfo = TimeZoneInfo.Local;
                if (cTimeZone != null && cTimeZone.Length > 0)
                {
                    try
                    {
                        timeZoneInfo = TimeZoneInfo.FindSystemTimeZoneById(cTimeZone);
                    }
                    catch (Exception ex)
                    {
                        var msg = "TimeZone field from PM not valid: \"" + cTimeZone + "\"\r\n" + pm.ErrorMsg(ex);
                        LogLine(msg);
                        syncError += (String.IsNullOrWhiteSpace(syncError) ? "" : "\r\n") + msg;
                    }
                }
                lawdict = postgresDML.Query<LawDict>("Select * from lawdict;");

                var sysParms = new Parameters();
                sysParms.parameter.Add(new Parameters.Parameter { parameterName = "pk", parameterValue = userPK });
                // The user row is looked up by the userPK parameter. Its Operator value,
                // upper-cased, keys every lawpersist lookup below.
                var lawuser = postgresDML.Query<LawUsers>("Select * from lawusers where pk = @pk;", sysParms).FirstOrDefault();

                lawews = postgresDML.Query<LawEws>("Select * from lawews;").FirstOrDefault();
                dtStart = DateTime.Now;

                // Counters are cleared before any phase adds to them.
                ResetStats();

                pm.mOperator = lawuser.Operator.ToUpper();

                var sysParms2 = new Parameters();
                sysParms2.parameter.Add(new Parameters.Parameter { parameterName = "operator", parameterValue = pm.mOperator });
                // The match ignores case and surrounding spaces, so " jdoe" finds the row for
                // JDOE.
                lawpersist = postgresDML.Query<LawPersist>("Select * from lawpersist where trim(upper(operator)) = trim(upper(@operator));", sysParms2);
                LoadUserEW(userPK);

                LogLine("\r\n" + "".PadRight(80, '-'));
                LogLine("Exchange Sync Started  " + dtStart.ToLongDateString() + " " + dtStart.ToLongTimeString() + " for " + pm.mOperator);

                cancelToken?.ThrowIfCancellationRequested();

                // Without a settings row or JSON text there is nothing to sync. Pending setup
                // errors are only logged, because no status record exists to hold them.
                lawpersist_SYNCEXCH365 = lawpersist.Where(x => x.Operator.ToUpper().Trim() == pm.mOperator.ToUpper().Trim() && x.Name.ToUpper().Trim() == "SYNCEXCH365").FirstOrDefault();
                if (lawpersist_SYNCEXCH365 == null || string.IsNullOrEmpty(lawpersist_SYNCEXCH365.Json))
                {
                    LogLine("Operator not found or no settings found for: >>>" + pm.mOperator + "<<<");
                    if(!String.IsNullOrWhiteSpace(syncError))
                    {
                        LogLine(syncError);
                        syncError = "";
                    }
                }
                else
                {
                    var jsonStr = lawpersist_SYNCEXCH365.Json.Trim();
                    cfg = JsonConvert.DeserializeObject<SyncExch365Cfg>(jsonStr);

                    cNameQryID = cfg.cNameQryID.ToUpper();
                    cEventQryID = cfg.cEventQryID.ToUpper();
                    cToDoQryID = cfg.cToDoQryID.ToUpper();
                    // The address type read at start is kept in nPrevAddressType for comparison by
                    // the name sync.
                    nPrevAddressType = cfg.nAddressType;

                    pm.cEmailAddress = cfg.cExchEmail.ToLower();
                    lawpersist_SYNCEXCH365STATUS = lawpersist.Where(x => x.Operator.ToUpper().Trim() == pm.mOperator.ToUpper().Trim() && x.Name.ToUpper().Trim() == "SYNCEXCH365STATUS").FirstOrDefault();
                    syncStatus = ads.ReadSyncStatus(lawpersist_SYNCEXCH365STATUS);

                    // Error tracking needs a version of 24 or later, or 23 with a minor part of at
                    // least 32. For example, "23.32" gives 23 and 32, which is true; "23.31" is
                    // false; "24.01" is true. Strings of four characters or fewer are false.
                    syncStatus.TrackSyncErrors = cVersion.Length > 4 && (Convert.ToInt32(cVersion.Substring(0, 2)) >= 24 || (Convert.ToInt32(cVersion.Substring(0, 2)) >= 23 && !(Convert.ToInt32(cVersion.Substring(3, 2)) < 32)));
                    // Setup errors collected so far are stored in the status and saved. syncError
                    // is then cleared so the same text is not recorded twice.
                    if (!String.IsNullOrWhiteSpace(syncError))
                    {
                        syncStatus.SetLastSyncError(syncError);
                        ads.SaveSyncStatus(pm.mOperator, syncStatus);
                        syncError = "";
                    }

                    // This only logs. Access is still validated below, and a successful validation
                    // clears the flag.
                    if (syncStatus.invalidCredentials) LogLine("Operator flagged with invalid credentials: >>>" + pm.mOperator + " " + cfg.cExchEmail + "<<<");

                    // A full sync is needed when any of the three last-processed timestamps is
                    // blank, so a new operator starts with one.
                    var needFullSync = string.IsNullOrWhiteSpace(syncStatus.ContactsLastTSProcessed) || string.IsNullOrWhiteSpace(syncStatus.CalendarsLastTSProcessed) || string.IsNullOrWhiteSpace(syncStatus.TasksLastTSProcessed);

                    bWantLogFile = (needFullSync && logLevel <= OLSync_OneWay) || (!needFullSync && logLevel == OLSync_OneWay);
                    // A logger already exists only when LogActivity is 2, so that one is kept.
                    // When LogActivity is 1, a logger is created here if a log file is wanted.
                    if (bWantLogFile && logger == null) logger = new CustomLogger(LogName, BaseLogPath);

                    var cToken = "";
                    // If the password cannot be decrypted, cToken stays empty and no error is
                    // reported.
                    try
                    {
                        cToken = LorraTia.Common.HBCrypt.HB_DecryptBase64(cfg.cExchPasswc, "Exchange");   //passcode
                    }
                    catch (Exception) { }

                    var oToken = "";
                    object oauth = null;
                    OAuth2TokenInfo oauth2 = null;
                    // The token blob is decrypted and parsed as OAuth2TokenInfo. Any failure
                    // leaves oauth2 null.
                    try {
                        if (!String.IsNullOrWhiteSpace(cfg.cExchTokens))
                        {
                            oToken = LorraTia.Common.HBCrypt.HB_DecryptBase64(cfg.cExchTokens, "Exchange");   //passcode
                            oauth = JsonConvert.DeserializeObject(oToken);
                            oauth2 = JsonConvert.DeserializeObject<OAuth2TokenInfo>(oToken);
                        }
                    }
                    catch (Exception) { }


                    // Exchange365 clients authenticate with the OAuth2 tokens. Every other server
                    // type uses EWS with the decrypted password and the configured server address.
                    if (cfg.nServerType == (int)ExchangeClient.ExchangeServerType.Exchange365)   //MS Cloud
                    {
                        if (IsGraph)
                            exEW = new ExchangeClientGraph(cfg.cExchEmail, oauth2, cfg.nServerType);
                        else 
                            exEW = new ExchangeClientEWS(cfg.cExchEmail, oauth2, cfg.nServerType);
                    }
                    else
                    {
                        exEW = new ExchangeClientEWS(cfg.cExchEmail, cToken, cfg.nServerType, cfg.cExchServer);
                    }
                    exEW.TimeZoneInfo = timeZoneInfo;
                    // Runs when the client renews tokens. The tokens are serialized, encrypted and
                    // written into the cExchTokens field of the JSON loaded at the start of this
                    // run.
                    exEW.UpdateOAuth2 = (newOAuth2) =>
                    {
                        string newToken = JsonConvert.SerializeObject(newOAuth2);
                        if (String.IsNullOrWhiteSpace(newToken)) LogLine("Token renewal for " + pm.mOperator + " failed.");
                        newToken = LorraTia.Common.HBCrypt.HB_CryptBase64(newToken, "Exchange");
                        UpdatePersistJson("cExchTokens", newToken, lawpersist_SYNCEXCH365.Json, lawpersist_SYNCEXCH365.Pk, postgresDML);
                    };
                    exEW.logLine = l => LogLine(l);
                    // Errors go to the normal log and are also appended to ESlogfile under
                    // pathLocation.
                    exEW.logError = l => {
                        LogError(l);
                        WriteTextFile(pm, pathLocation, ESlogfile, l);
                    };
                    // LogLevel is read from the ExSync section of lawsysini, with 1 as the
                    // default.
                    exEW.LogLevel = LawSysIniManager.GetSysIniValue<int>(lawsysini, "ExSync", "LogLevel", 1);

                    // check that valid update and the mailbox can be accessed

                    exEW.pmOperator = pm.mOperator;
                    exEW.pmEmailAddress = cfg.cExchEmail;
                    exEW.MaxItems = 50;

                    // No sync phase runs unless access succeeds. Only an authorization failure
                    // flags the credentials as invalid; other failures leave the status unchanged.
                    var valid = exEW.ValidateAccess();
                    if(!valid)
                    {
                        if(exEW.accessValid == ExchangeClientAccessError.authorization)
                        {
                            LogLine("Error accessing mailbox "+cfg.cExchEmail);
                            syncStatus.invalidCredentials = true;
                            ads.SaveSyncStatus(pm.mOperator, syncStatus);
                        }
                    }
                    else
                    {
                        // After a successful validation, a stale invalid-credentials flag is
                        // cleared and saved so it is not logged again next run.
                        if (syncStatus.invalidCredentials)
                        {
                            syncStatus.invalidCredentials = false;
                            ads.SaveSyncStatus(pm.mOperator, syncStatus);
                        }

                        cancelToken?.ThrowIfCancellationRequested();

                        // The name filter SQL is fetched only when name sync is on, its direction
                        // is below OLSync_None and a query id is set. ExecuteScalar returns null
                        // when no lawquery row matches, which leaves the expression empty.
                        if (cfg.lNameSync && cfg.nNameSync < OLSync_None && (cNameQryID != null) && (cNameQryID != ""))
                        {
                            dbcmd.CommandText = "select sqlstring from lawquery where upper(dbf_alias) = 'NAMES' and upper(ID) = :NameQryID";
                            parm = new NpgsqlParameter();
                            parm.ParameterName = "NameQryID";
                            parm.Value = cNameQryID;
                            dbcmd.Parameters.Add(parm);
                            objValue = dbcmd.ExecuteScalar();
                            dbcmd.Parameters.Clear();
                            if (objValue == null)
                            {
                                cNameExpression = "";
                            }
                            else
                            {
                                cNameExpression = objValue.ToString();
                                // The table prefix is stripped so the text can be used without it.
                                // For example, "NAMES.STATUS = 'A'" becomes "STATUS = 'A'". A
                                // query id containing ":INVALID:" forces an empty expression.
                                if (cNameExpression == null || cNameQryID.Contains(":INVALID:")) cNameExpression = ""; else cNameExpression = cNameExpression.Replace("NAMES.", "").Trim();
                            }
                        }

                        if (cfg.lEventSync && cfg.nEventSync < OLSync_None && (cEventQryID != null) && (cEventQryID != ""))
                        {
                            dbcmd.CommandText = "select sqlstring from lawquery where upper(dbf_alias) = 'EVENTS' and upper(ID) = :EventQryID";
                            parm = new NpgsqlParameter();
                            parm.ParameterName = "EventQryID";
                            parm.Value = cEventQryID;
                            dbcmd.Parameters.Add(parm);
                            objValue = dbcmd.ExecuteScalar();
                            dbcmd.Parameters.Clear();
                            if (objValue == null)
                            {
                                cEventExpression = "";
                            }
                            else
                            {
                                cEventExpression = objValue.ToString();
                                if (cEventExpression == null || cEventQryID.Contains(":INVALID:")) cEventExpression = ""; else cEventExpression = cEventExpression.Replace("EVENTS.", "").Trim();
                            }
                        }

                        // To-do filters also come from EVENTS queries. This lookup is gated on the
                        // event sync switch together with nToDoSync.
                        if (cfg.lEventSync && cfg.nToDoSync < OLSync_None && (cToDoQryID != null) && (cToDoQryID != ""))
                        {
                            dbcmd.CommandText = "select sqlstring from lawquery where upper(dbf_alias) = 'EVENTS' and upper(ID) = :ToDoQryID";
                            parm = new NpgsqlParameter();
                            parm.ParameterName = "ToDoQryID";
                            parm.Value = cToDoQryID;
                            dbcmd.Parameters.Add(parm);
                            objValue = dbcmd.ExecuteScalar();
                            dbcmd.Parameters.Clear();
                            if (objValue == null)
                            {
                                cToDoExpression = "";
                            }
                            else
                            {
                                cToDoExpression = objValue.ToString();
                                // Same prefix stripping as for events. For example, "EVENTS.DONE =
                                // false" becomes "DONE = false".
                                if (cToDoExpression == null || cToDoQryID.Contains(":INVALID:")) cToDoExpression = ""; else cToDoExpression = cToDoExpression.Replace("EVENTS.", "").Trim();
                            }
                        }

                        LogLine("Email address " + cfg.cExchEmail);
                        LogLine("Lexaro Version " + cVersion);
                        LogLine("Lexaro Exchange Service Version " + versInfo.FileVersion);
                        if(cfg.nServerType == (int)ExchangeClient.ExchangeServerType.Exchange365 && !string.IsNullOrEmpty(cfg.cExchApi))
                        {
                            LogLine("Exchange protocol " + cfg.cExchApi);
                        }
                        // The timezone name comes from the zone resolved above, which the client
                        // also received.
                        LogLine("Microsoft Exchange Version " + exEW.ServerVersion + " / " + exEW.ServerVersionString + "  " + ((timeZoneInfo == null) ? "Unknown" : timeZoneInfo.DisplayName));

                        cancelToken?.ThrowIfCancellationRequested();

                        // Every phase receives the same cTime stamp, taken from pm.Time4Stamps at
                        // the start of the run. Cancellation is checked between phases, so a
                        // cancel request only stops a run at these points.
                        SyncUserNames(cTime, cNameQryID??"", cNameExpression, cDateFormat, exEW);

                        cancelToken?.ThrowIfCancellationRequested();

                        SyncUserEvents(cTime, cEventQryID??"", cEventExpression, exEW);

                        cancelToken?.ThrowIfCancellationRequested();

                        // To-dos are synced only when both event sync and lSyncToDos are on.
                        if (cfg.lEventSync && cfg.lSyncToDos)
                        {
                            SyncUserToDos(cTime, cToDoQryID??"", cToDoExpression, exEW);
                        }

                        // Each total is the sum of its two per-direction counters, filled in by
                        // the sync phases.
                        nTotNamesSynced = nO2ANamesSynced + nA2ONamesSynced;
                        nTotNamesIgnored = nO2ANamesIgnored + nA2ONamesIgnored;
                        nTotNamesAdded = nO2ANamesAdded + nA2ONamesAdded;
                        nTotNamesDeleted = nO2ANamesDeleted + nA2ONamesDeleted;
                        nTotEventsSynced = nO2AEventsSynced + nA2OEventsSynced;
                        nTotEventsIgnored = nO2AEventsIgnored + nA2OEventsIgnored;
                        nTotEventsAdded = nO2AEventsAdded + nA2OEventsAdded;
                        nTotEventsDeleted = nO2AEventsDeleted + nA2OEventsDeleted;
                        nTotTODOsSynced = nO2ATODOsSynced + nA2OTODOsSynced;
                        nTotTODOsIgnored = nO2ATODOsIgnored + nA2OTODOsIgnored;
                        nTotTODOsAdded = nO2ATODOsAdded + nA2OTODOsAdded;
                        nTotTODOsDeleted = nO2ATODOsDeleted + nA2OTODOsDeleted;

                        LogLine("\r\n-------------");
                        // Totals are logged only for enabled types. To-do totals follow the event
                        // direction setting and lSyncToDos.
                        if (cfg.nNameSync < OLSync_None)
                        {
                            LogLine("\r\nTotals for Names:");
                            LogLine(string.Format("Synced {0}  Ignored {1}  Added {2}  Deleted {3}", nTotNamesSynced, nTotNamesIgnored, nTotNamesAdded, nTotNamesDeleted));
                        }
                        if (cfg.nEventSync < OLSync_None)
                        {
                            LogLine("\r\nTotals for Events:");
                            LogLine(string.Format("Synced {0}  Ignored {1}  Added {2}  Deleted {3}", nTotEventsSynced, nTotEventsIgnored, nTotEventsAdded, nTotEventsDeleted));
                        }
                        if (cfg.nEventSync < OLSync_None && cfg.lSyncToDos)
                        {
                            LogLine("\r\nTotals for TODOS:");
                            LogLine(string.Format("Synced {0}  Ignored {1}  Added {2}  Deleted {3}", nTotTODOsSynced, nTotTODOsIgnored, nTotTODOsAdded, nTotTODOsDeleted));
                        }
                        // nThrottleTime is divided by 1000.0 to print seconds. For example, 2500
                        // prints as 2.5 seconds. The throttle figures are also copied into this
                        // object's fields.
                        LogLine(string.Format("Sync was throttled by Exchange {0} {1} for {2} seconds.", exEW.nThrottleCount, exEW.nThrottleCount == 1 ? "time" : "times", exEW.nThrottleTime / 1000.0));
                        nThrottleCount = exEW.nThrottleCount;
                        nThrottleTime = exEW.nThrottleTime;

                        ads.SaveSyncStatus(pm.mOperator, syncStatus);       //  one more time in case nothing happened above (unlikely)
                    }
                }

                // When any phase has set bCriticalSyncError, the log ends with a reminder about
                // the entries marked '(!)'.
                if (bCriticalSyncError)
                {
                    LogLine("\r\nIMPORTANT:  All duplicates/potential duplicates that require your attention have been marked with '(!)' in this log file.");
                }

                tLawexOLEnd = DateTime.Now;
                LogLine("\r\n");
                // ElapsedToText is given the elapsed seconds from dtStart to tLawexOLEnd.
                LogLine("Elapsed time: " + pm.ElapsedToText(tLawexOLEnd.Subtract(dtStart).TotalSeconds, 121, false));
                LogLine("Exchange Sync Finished  " + tLawexOLEnd.ToLongDateString() + " " + tLawexOLEnd.ToLongTimeString() + " for " + pm.mOperator);

                exEW = null;
            }
            catch (Exception ex)
            {
                // Catches every failure, including cancellation. The data directory is added to
                // the text-file entry, while the log gets only the error text.
                var msg = "DataDir: "+pathLocation+"\r\n" + pm.ErrorMsg(ex);
                LogLine("Error synchronizing user: " + pm.ErrorMsg(ex));
                WriteTextFile(pm, pathLocation, ESlogfile, msg);
            }
            finally
            {
                // Runs on success, failure or cancellation. It closes the main database connection
                // and the log file, if they were opened.
                ads?.Disconnect();
                logger?.Dispose();
            }
        }

        /// <summary>
        /// Parses the stored JSON text and replaces the value of an existing top-level field. It
        /// then writes the re-serialized, indented JSON back to the lawpersist row with the given
        /// pk.
        /// </summary>
        public void UpdatePersistJson(string field, string value, string lawpersist_SYNCEXCH365_Json, long lawpersist_SYNCEXCH365_Pk, PostgresDML postgresDML)
        {
            var jsonStr = lawpersist_SYNCEXCH365_Json.Trim();
            dynamic json = JsonConvert.DeserializeObject(jsonStr);
            // The field must already exist with a simple value. The dynamic access then changes
            // only that value and leaves the other settings as they were.
            json[field].Value = value;
            jsonStr = JsonConvert.SerializeObject(json, Newtonsoft.Json.Formatting.Indented);

            var qryParms = new Parameters();
            qryParms.parameter.Add(new Parameters.Parameter { parameterName = "json", parameterValue = jsonStr });
            qryParms.parameter.Add(new Parameters.Parameter { parameterName = "pk", parameterValue = lawpersist_SYNCEXCH365_Pk });

            // The update matches by primary key, so at most the one settings row is rewritten.
            var rowsAffected = postgresDML.ExecuteNonQuery("Update lawpersist SET json = @json where pk = @pk;", qryParms);
        }
    }
}
