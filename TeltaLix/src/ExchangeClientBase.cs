/*
 * Holds the state and operations shared by the Exchange client implementations. It keeps
 * credentials or OAuth2 data, logging callbacks, throttling counters and a single HttpClient
 * shared by all instances. Subclasses implement access checks, item creation, change tracking,
 * searches, save-or-update and delete for contacts, appointments and tasks. The save-or-update
 * overloads without an out parameter forward to the abstract versions and discard their
 * PropertyError result.
 */
using System;
using System.Net.Http.Headers;
using System.Security.Policy;
using Newtonsoft.Json;
using static TeltaLix.ExchangeClient;

namespace TeltaLix
{
    public abstract class ExchangeClientBase
    {
        /// <summary>
        /// Defaults to 100; nothing in this class reads it.
        /// </summary>
        public int MaxItems { get; set; } = 100;

        protected string user;
        protected string pass;

        public ExchangeClientAccessError accessValid = ExchangeClientAccessError.ok;

        public string ServerVersion { get; protected set; } = "";
        public string ServerVersionString { get; protected set; } = "";

        public string pmOperator = "";
        public string pmEmailAddress = "";

        protected readonly int MaxRetries = 3;

        public int nThrottleCount = 0;
        public int nThrottleTime = 0;
        public int nThrottleThreshold = 501;

        protected int ServerType;
        public bool bOAuth2;
        protected dynamic OAuth2;
        protected OAuth2TokenInfo oOAuth2;

        public TimeZoneInfo timeZoneInfo = null;
        public TimeZoneInfo TimeZoneInfo { get; set; }

        protected string ExchServer;
        protected string url;
        /// <summary>
        /// Static, so every client instance and subclass sends requests through the same HttpClient
        /// and shares its default headers.
        /// </summary>
        protected static System.Net.Http.HttpClient httpClient;
        public int LogLevel = 0;

        static ExchangeClientBase()
        {
            // Runs once per process, before any instance is created. Every request therefore
            // carries an Accept header for application/json unless a request overrides it.
            httpClient = new System.Net.Http.HttpClient();
            httpClient.DefaultRequestHeaders.Accept.Clear();
            httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
        }


        /// <summary>
        /// Optional callbacks; a null logLine or logError makes the logging helpers do nothing.
        /// </summary>
        public System.Action<object> UpdateOAuth2;
        public System.Action<string> logLine;
        public System.Action<string> logError;

        public ExchangeClientBase() { }

        public ExchangeClientBase(string user, object OAuth2, int serverType=3)
        {
            // Both OAuth2 constructors store empty user and password strings; the user argument is
            // not kept.
            this.user = "";
            this.pass = "";
            this.ServerType = serverType;
            this.OAuth2 = OAuth2;
        }

        public ExchangeClientBase(string user, OAuth2TokenInfo oOAuth2, int serverType = 3)
        {
            this.user = "";
            this.pass = "";
            this.ServerType = serverType;
            this.oOAuth2 = oOAuth2;
            // Serialising and then deserialising without a target type gives Newtonsoft a JSON
            // object, not the typed instance. So OAuth2 is a separate dynamic copy, and later
            // changes to oOAuth2 do not appear in it.
            this.OAuth2 = JsonConvert.DeserializeObject(JsonConvert.SerializeObject(oOAuth2));
        }

        public ExchangeClientBase(string user, string pwd, int serverType = 1, string exchServer = "")
        {
            this.user = user;
            this.pass = pwd;
            this.ServerType = serverType;
            this.ExchServer = exchServer;
        }

        /// <summary>
        /// A message is passed on only when its level is at most LogLevel. With the default
        /// LogLevel 0 only level-0 lines appear; with LogLevel 1 a level-2 line is dropped.
        /// </summary>
        private protected void LogLine(string l, int level = 0)
        {
            if (level <= LogLevel) logLine?.Invoke(l);
        }

        private protected void LogError(string l)
        {
            logError?.Invoke(l);
        }

        public abstract bool ValidateAccess();

        internal abstract AbContact NewContact();
        internal abstract AbAppointment NewAppointment();
        internal abstract AbTask NewTask();

        /// <summary>
        /// Convenience overload for callers that do not need to know whether a property failed; the
        /// out flag from the abstract overload is dropped.
        /// </summary>
        internal AbTask TaskSaveOrUpdate(AbTask t, AbConflictResolutionMode mode, bool IsNew = false, bool ReloadProperties = false)
        {
            bool PropertyError;
            return TaskSaveOrUpdate(t, mode, IsNew, ReloadProperties, out PropertyError);
        }

        internal AbContact ContactSaveOrUpdate(AbContact c, AbConflictResolutionMode mode, bool IsNew = false, bool ReloadProperties = false)
        {
            bool PropertyError;
            return ContactSaveOrUpdate(c, mode, IsNew, ReloadProperties, out PropertyError);
        }

        internal AbAppointment AppointmentSaveOrUpdate(AbAppointment a, AbConflictResolutionMode mode, bool IsNew = false, bool ReloadProperties = false)
        {
            bool PropertyError;
            return AppointmentSaveOrUpdate(a, mode, IsNew, ReloadProperties, out PropertyError);
        }

        public abstract AbChangeCollection GetContactUpdates(string cSyncState);
        internal abstract AbChangeCollection GetAppointmentUpdates(string cSyncState);
        internal abstract AbChangeCollection GetTaskUpdates(string cSyncState);

        /// <summary>
        /// Returns null unless a subclass overrides it, so callers must handle a null result.
        /// </summary>
        internal virtual AbFindItemsResults FindAppointmentByExId(string exchId)
        {
            return null;
        }

        internal abstract AbFindItemsResults FindContactsByCustIdOrMileage(string custID, string mileage, int offset = 0, int pageSize = 0);
        internal abstract AbFindItemsResults FindAppointmentsByBillingInfoOrMileage(string billingInformation,
            string mileage, int offset = 0, int pageSize = 0, bool loadProperties = true);
        internal abstract AbFindItemsResults FindAppointmentsByDate(DateTime apptStart, DateTime apptEnd,
            int offset = 0, int pageSize = 0, bool loadProperties = true);
        internal abstract AbFindItemsResults FindAppointmentsByGlobalID(string globalID, int offset = 0, int pageSize = 0, bool loadProperties = true);
        internal abstract AbFindItemsResults FindTasksByBillingInfoOrMileage(string billingInformation, string mileage, int offset = 0, int pageSize = 0, bool loadProperties = true);

        internal abstract AbTask TaskSaveOrUpdate(AbTask t, AbConflictResolutionMode mode, bool IsNew, bool ReloadProperties, out bool PropertyError);
        internal abstract AbContact ContactSaveOrUpdate(AbContact c, AbConflictResolutionMode mode, bool IsNew, bool ReloadProperties, out bool PropertyError);
        internal abstract AbAppointment AppointmentSaveOrUpdate(AbAppointment a, AbConflictResolutionMode mode, bool IsNew, bool ReloadProperties, out bool PropertyError);

        internal abstract void DeleteItem(AbItem item, bool MoveToTrash = false);
        internal abstract AbTask FindTasksByExID(string id);

    }
}
