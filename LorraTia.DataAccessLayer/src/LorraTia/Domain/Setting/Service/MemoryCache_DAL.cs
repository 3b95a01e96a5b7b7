/*
 * Keeps one shared, in-process cache of ConnectionInfo objects keyed by web user and company, so a
 * connection is built through ConnectionUtils only on a cache miss or when the caller asks for a
 * reset. Each call to getConnectionInfoByWebUserId first runs purgeCheck, which scans for entries
 * whose 60-minute expiry has passed at most once per 120-minute window. Every read or write of the
 * dictionary happens under cacheLock. getConnectionInfoByWebUserId_updateConnx only reads the
 * cache and never builds, stores or purges anything.
 */
using LorraTia.Common;
using LorraTia.Common.Models;
using LorraTia.DataAccessLayer.Commands;
using LorraTia.DataAccessLayer.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LorraTia.Domain.Setting.Service
{
    public sealed class MemoryCache_DAL
    {
        private static readonly MemoryCache_DAL instance;

        /// <summary>
        /// The static constructor creates the single instance before first use, and the private
        /// constructor below stops other code from creating more.
        /// </summary>
        static MemoryCache_DAL()
        {
            instance = new MemoryCache_DAL();
        }

        private Logger log = Logger.Instance;
        /// <summary>
        /// The first purge cannot run until 120 minutes after the instance is created, because this
        /// date is set when the instance is built.
        /// </summary>
        private DateTime purgeVariablesDate = System.DateTime.Now.AddMinutes(purgeTimeInterval);
        private const int purgeTimeInterval = 120;
        //called by getConnectionInfoByWebUserID
        private Dictionary<string, SavedItem<ConnectionInfo>> connectionInfoByWebUserId = new Dictionary<string, SavedItem<ConnectionInfo>>();
        /// <summary>
        /// Guards the dictionary for the lookup in both public methods and for the scan in
        /// purgeCheck.
        /// </summary>
        private readonly object cacheLock = new object();

        MemoryCache_DAL()
        {
        }

        public static MemoryCache_DAL Instance
        {
            get
            {
                return instance;
            }
        }

        //Get a ConnectionInfo model for a webUserId, companyId 
        public ConnectionInfo getConnectionInfoByWebUserId(string webUserID, string companyId, string companyName, string connxString, int timeout, string connxSchema, bool resetCache = false)
        {
            // The purge runs before the lookup, so an entry it removes is rebuilt in the branch
            // below.
            purgeCheck(webUserID);

            log.Log(new LogValue() { logLevelOfMsg = LogLevel.VERBOSE, message = "ConnectionInfoByWebUserId called from MemoryCache_DAL", username = webUserID });
            // The lock covers the whole if/else, so checking and building happen as one step. Keys
            // look like "ConnectionInfoByWebUserId|u1|7" for user "u1" and company "7".
            lock (cacheLock)
            if (connectionInfoByWebUserId == null || !connectionInfoByWebUserId.ContainsKey("ConnectionInfoByWebUserId|" + webUserID + "|" + companyId) || resetCache)
            {
                log.Log(new LogValue() { logLevelOfMsg = LogLevel.VERBOSE, message = "ConnectionInfoByWebUserId being pulled from DB" });
                ConnectionUtils cu = new ConnectionUtils();
                // CreateConnection runs while the lock is held, so every other cache caller waits
                // until it returns.
                ConnectionInfo uvm = cu.CreateConnection(webUserID, companyId, companyName, connxString, timeout, connxSchema);
                // Reads never check this expiry; only purgeCheck removes stale entries. An entry
                // stored at 10:00 expires at 11:00, but if the next purge is due at 11:30, reads
                // between those times still return it.
                DateTime expiry = System.DateTime.Now.AddMinutes(60);
                // The indexer overwrites any existing entry, which is how resetCache = true
                // replaces a cached connection.
                connectionInfoByWebUserId["ConnectionInfoByWebUserId|" + webUserID + "|" + companyId] = new SavedItem<ConnectionInfo> { model = uvm, expiry = expiry };

                return connectionInfoByWebUserId["ConnectionInfoByWebUserId|" + webUserID + "|" + companyId].model;
            }
            else
            {
                log.Log(new LogValue() { logLevelOfMsg = LogLevel.VERBOSE, message = "ConnectionInfoByWebUserId being pulled from Memory", username = webUserID });
                return connectionInfoByWebUserId["ConnectionInfoByWebUserId|" + webUserID + "|" + companyId].model;
            }


        }


        /// <summary>
        /// Returns the cached ConnectionInfo for uvm's webUserId and companyId when one exists.
        /// Otherwise it returns uvm itself unchanged.
        /// </summary>
        public ConnectionInfo getConnectionInfoByWebUserId_updateConnx(ConnectionInfo uvm)
        {
            string webUserID = uvm.webUserId;
            string companyId = uvm.companyId;
            log.Log(new LogValue() { logLevelOfMsg = LogLevel.VERBOSE, message = "getConnectionInfoByWebUserId_updateConnx called from MemoryCache_DAL", username = webUserID });
            lock (cacheLock)
            if (connectionInfoByWebUserId == null || !connectionInfoByWebUserId.ContainsKey("ConnectionInfoByWebUserId|" + webUserID + "|" + companyId))
            {
                log.Log(new LogValue() { logLevelOfMsg = LogLevel.VERBOSE, message = "Error: getConnectionInfoByWebUserId_updateConnx: UVM record not found in memory cache." });
                return uvm;
            }
            else // dont update it, user may have switched companies mid session
            {
                log.Log(new LogValue() { logLevelOfMsg = LogLevel.VERBOSE, message = "getConnectionInfoByWebUserId_updateConnx being updated from Memory", username = webUserID });
                return connectionInfoByWebUserId["ConnectionInfoByWebUserId|" + webUserID + "|" + companyId].model;
            }
        }


        //make sure to check and purge expired items from the memory every 120 minutes
        private void purgeCheck(string webUserID)
        {
            log.Log(new LogValue() { logLevelOfMsg = LogLevel.VERBOSE, message = string.Format("Checking if its time to DAL Purge Memory Cache.  Next purge: {0}", purgeVariablesDate), username = webUserID });

            DateTime rightNow = System.DateTime.Now;
            lock (cacheLock)
            if (DateTime.Compare(rightNow, purgeVariablesDate) > 0)
            {
                // ToArray collects the expired pairs first, because removing keys from a
                // Dictionary while enumerating it throws InvalidOperationException.
                var purge_connectionInfoByWebUserID = connectionInfoByWebUserId.Where(f => (DateTime.Compare(rightNow, f.Value.expiry) > 0)).ToArray();
                foreach (var purge in purge_connectionInfoByWebUserID)
                {
                    connectionInfoByWebUserId.Remove(purge.Key);
                }

                log.Log(new LogValue() { logLevelOfMsg = LogLevel.VERBOSE, message = "Purging DAL Memory Cache", username = webUserID });

                // The next purge is timed from now, not from the previous due date.
                purgeVariablesDate = System.DateTime.Now.AddMinutes(purgeTimeInterval);
            }

        }

    }

    class SavedItems<T>
    {
        public Dictionary<string, SavedItem<T>> savedItems = new Dictionary<string, SavedItem<T>>();
    }

    /// <summary>
    /// Pairs a cached model with an absolute local expiry time. In this file, only purgeCheck reads
    /// expiry.
    /// </summary>
    class SavedItem<T>
    {
        public T model;
        public System.DateTime expiry;
    }


}
