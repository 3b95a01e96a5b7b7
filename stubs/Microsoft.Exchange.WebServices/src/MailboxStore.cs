// Stand-in for the Exchange Web Services managed API: the mailbox behind it, kept in files.
// Layout under the root (environment variable EWS_STANDIN_ROOT, default <temp>/ews-standin):
//   <host>/<account>/account.json          {"password": "...", "tokens": ["..."]}  (made by whoever sets up the mailbox)
//   <host>/<account>/items/<id>.json        one stored item
//   <host>/<account>/deleted/<id>.json      last state of a deleted item
//   <host>/<account>/changes.log            "<sequence> <folder> <Create|Update|Delete> <id>" per line
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Microsoft.Exchange.WebServices.Data
{
    /// <summary>
    /// The real API keeps no local mailbox: each call is a SOAP request to the server at the
    /// service URL, so the accounts, tokens, item files and change log here exist only in this
    /// stub.
    /// </summary>
    internal sealed class MailboxStore
    {
        internal sealed class Change
        {
            public long Sequence;
            public WellKnownFolderName Folder;
            public ChangeType Kind;
            public string ItemId;
        }

        static readonly object gate = new object();
        readonly string dir;

        MailboxStore(string dir) { this.dir = dir; }

        static string Root =>
            Environment.GetEnvironmentVariable("EWS_STANDIN_ROOT") is string r && r.Length > 0 ? r : Path.Combine(Path.GetTempPath(), "ews-standin");

        static string HostDir(Uri url) => Path.Combine(Root, Safe(url.Host));

        static string Safe(string s)
        {
            var sb = new StringBuilder();
            foreach (char c in s.ToLowerInvariant())
                sb.Append(char.IsLetterOrDigit(c) || c == '.' || c == '-' || c == '_' || c == '@' ? c : '_');
            return sb.ToString();
        }

        static JObject Account(string accountDir)
        {
            string file = Path.Combine(accountDir, "account.json");
            return File.Exists(file) ? JObject.Parse(File.ReadAllText(file)) : null;
        }

        internal static bool CheckPassword(Uri url, string user, string password)
        {
            var account = Account(Path.Combine(HostDir(url), Safe(user)));
            if (account == null)
                throw new ServiceResponseException(ServiceError.ErrorNonExistentMailbox, "The SMTP address has no mailbox associated with it.");
            return (string)account["password"] == password;
        }

        internal static string AccountForToken(Uri url, string token)
        {
            string host = HostDir(url);
            if (!Directory.Exists(host)) return null;
            foreach (var accountDir in Directory.GetDirectories(host))
            {
                var tokens = Account(accountDir)?["tokens"] as JArray;
                if (tokens != null && tokens.Any(t => (string)t == token))
                    return Path.GetFileName(accountDir);
            }
            return null;
        }

        internal static MailboxStore Open(Uri url, string account)
        {
            var store = new MailboxStore(Path.Combine(HostDir(url), Safe(account)));
            Directory.CreateDirectory(Path.Combine(store.dir, "items"));
            Directory.CreateDirectory(Path.Combine(store.dir, "deleted"));
            return store;
        }

        internal static string FormatSyncState(long sequence) => Convert.ToBase64String(Encoding.ASCII.GetBytes("seq:" + sequence));

        internal static bool TryParseSyncState(string state, out long sequence)
        {
            sequence = 0;
            try
            {
                string s = Encoding.ASCII.GetString(Convert.FromBase64String(state));
                return s.StartsWith("seq:") && long.TryParse(s.Substring(4), out sequence);
            }
            catch (FormatException) { return false; }
        }

        string ItemFile(string id) => Path.Combine(dir, "items", id + ".json");
        string TombFile(string id) => Path.Combine(dir, "deleted", id + ".json");
        string LogFile => Path.Combine(dir, "changes.log");

        internal IEnumerable<StoredItem> Items(WellKnownFolderName folder)
        {
            lock (gate)
                return Directory.GetFiles(Path.Combine(dir, "items"), "*.json")
                    .Select(f => StoredItem.Parse(File.ReadAllText(f)))
                    .Where(i => i.Folder == folder).ToList();
        }

        internal StoredItem Find(string id)
        {
            if (string.IsNullOrEmpty(id) || id.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0) return null;
            lock (gate)
                return File.Exists(ItemFile(id)) ? StoredItem.Parse(File.ReadAllText(ItemFile(id))) : null;
        }

        internal StoredItem Tombstone(string id)
        {
            lock (gate)
                return File.Exists(TombFile(id)) ? StoredItem.Parse(File.ReadAllText(TombFile(id))) : null;
        }

        internal long LastSequence
        {
            get
            {
                lock (gate)
                    return ReadLog().Select(c => c.Sequence).DefaultIfEmpty(0).Max();
            }
        }

        internal IEnumerable<Change> ChangesSince(long sequence, WellKnownFolderName folder)
        {
            lock (gate)
                return ReadLog().Where(c => c.Sequence > sequence && c.Folder == folder).ToList();
        }

        List<Change> ReadLog()
        {
            var list = new List<Change>();
            if (!File.Exists(LogFile)) return list;
            foreach (var line in File.ReadAllLines(LogFile))
            {
                var p = line.Split(' ');
                if (p.Length != 4) continue;
                list.Add(new Change
                {
                    Sequence = long.Parse(p[0]),
                    Folder = (WellKnownFolderName)Enum.Parse(typeof(WellKnownFolderName), p[1]),
                    Kind = (ChangeType)Enum.Parse(typeof(ChangeType), p[2]),
                    ItemId = p[3]
                });
            }
            return list;
        }

        void Log(StoredItem item, ChangeType kind)
        {
            long next = LastSequence + 1;
            File.AppendAllText(LogFile, $"{next} {item.Folder} {kind} {item.Id}\n");
        }

        internal void Write(StoredItem item, bool isNew)
        {
            lock (gate)
            {
                if (!isNew && !File.Exists(ItemFile(item.Id)))
                    throw new ServiceResponseException(ServiceError.ErrorItemNotFound, "The specified object was not found in the store.");
                item.LastModifiedTime = DateTime.UtcNow;
                // The change key here is a new random GUID on each write; the real one is issued
                // by the server.
                item.ChangeKey = Guid.NewGuid().ToString("N");
                File.WriteAllText(ItemFile(item.Id), item.ToJson());
                Log(item, isNew ? ChangeType.Create : ChangeType.Update);
            }
        }

        internal void Delete(string id)
        {
            lock (gate)
            {
                var item = Find(id);
                if (item == null)
                    throw new ServiceResponseException(ServiceError.ErrorItemNotFound, "The specified object was not found in the store.");
                File.WriteAllText(TombFile(id), item.ToJson());
                File.Delete(ItemFile(id));
                Log(item, ChangeType.Delete);
            }
        }
    }

    /// <summary>An item as kept in the mailbox file: its folder, id, and property values by name.</summary>
    internal sealed class StoredItem
    {
        public string Id;
        public string ChangeKey;
        public WellKnownFolderName Folder;
        public DateTime LastModifiedTime;
        public JObject Properties = new JObject();
        public List<StoredExtendedProperty> Extended = new List<StoredExtendedProperty>();

        internal sealed class StoredExtendedProperty
        {
            public int? Tag;
            public int? Id;
            public DefaultExtendedPropertySet? Set;
            public MapiPropertyType Type;
            public string Value;
        }

        internal string ToJson() => JsonConvert.SerializeObject(this, Formatting.Indented);
        internal static StoredItem Parse(string json) => JsonConvert.DeserializeObject<StoredItem>(json);

        internal Item Bound(ExchangeService service)
        {
            Item item;
            switch (Folder)
            {
                case WellKnownFolderName.Contacts: item = new Contact(service); break;
                case WellKnownFolderName.Calendar: item = new Appointment(service); break;
                default: item = new Task(service); break;
            }
            item.LoadFrom(this);
            return item;
        }
    }
}
