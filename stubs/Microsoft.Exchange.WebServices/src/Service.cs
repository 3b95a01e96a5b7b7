// Stand-in for the Exchange Web Services managed API: the service object, credentials, views, results,
// sync and exceptions the sync service calls. The mailbox is a folder of JSON files (see MailboxStore).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Microsoft.Exchange.WebServices.Data
{
    public abstract class ExchangeCredentials { }

    public sealed class WebCredentials : ExchangeCredentials
    {
        public WebCredentials(string username, string password) { Username = username; Password = password; }
        internal string Username { get; }
        internal string Password { get; }
    }

    public sealed class OAuthCredentials : ExchangeCredentials
    {
        public OAuthCredentials(string token) { Token = token; }
        internal string Token { get; }
    }

    public sealed class ServerVersionInfo
    {
        /// <summary>
        /// Both values are fixed in this stub; the real ServerVersionInfo holds the version numbers
        /// the server reports.
        /// </summary>
        public string VersionString { get; internal set; } = "V2017_07_11";
        public override string ToString() => "15.20.0.0";
    }

    public class ExchangeService
    {
        public ExchangeService(ExchangeVersion requestedServerVersion) : this(requestedServerVersion, TimeZoneInfo.Local) { }

        /// <summary>
        /// requestedServerVersion is dropped here; the real class keeps it as
        /// RequestedServerVersion and sends it with each request.
        /// </summary>
        public ExchangeService(ExchangeVersion requestedServerVersion, TimeZoneInfo timeZone)
        {
            TimeZone = timeZone ?? TimeZoneInfo.Local;
        }

        internal TimeZoneInfo TimeZone { get; }
        public ExchangeCredentials Credentials { get; set; }
        /// <summary>
        /// This has no effect in this stub: without WebCredentials or OAuthCredentials every call
        /// fails as 401, where the real service sends the default network credentials.
        /// </summary>
        public bool UseDefaultCredentials { get; set; }
        public Uri Url { get; set; }
        public ServerVersionInfo ServerInfo { get; private set; }

        /// <summary>Opens the caller's mailbox: checks the credentials, then the store under the service URL.</summary>
        internal MailboxStore Mailbox()
        {
            if (Url == null)
                throw new ServiceLocalException("The Url property on the ExchangeService object must be set.");
            string account;
            if (Credentials is OAuthCredentials oauth)
            {
                if (string.IsNullOrEmpty(oauth.Token))
                    throw Unauthorized();
                account = MailboxStore.AccountForToken(Url, oauth.Token);
                if (account == null)
                    throw Unauthorized();
            }
            else if (Credentials is WebCredentials web)
            {
                if (string.IsNullOrEmpty(web.Username) || !MailboxStore.CheckPassword(Url, web.Username, web.Password))
                    throw Unauthorized();
                account = web.Username;
            }
            else
                throw Unauthorized();
            ServerInfo = new ServerVersionInfo();
            return MailboxStore.Open(Url, account);
        }

        static ServiceRequestException Unauthorized() =>
            new ServiceRequestException("The request failed. The remote server returned an error: (401) Unauthorized.",
                new System.Net.WebException("The remote server returned an error: (401) Unauthorized.", System.Net.WebExceptionStatus.ProtocolError));

        /// <summary>
        /// parentFolderName and view are ignored: each WellKnownFolderName value comes back with
        /// its item count, while the real call lists the parent's subfolders, paged by the view.
        /// </summary>
        public FindFoldersResults FindFolders(WellKnownFolderName parentFolderName, SearchFilter searchFilter, FolderView view)
        {
            var box = Mailbox();
            var results = new FindFoldersResults();
            foreach (WellKnownFolderName name in Enum.GetValues(typeof(WellKnownFolderName)))
            {
                var folder = new Folder(name.ToString(), box.Items(name).Count());
                if (searchFilter == null || searchFilter.Matches(folder))
                    results.Folders.Add(folder);
            }
            return results;
        }

        public FindItemsResults<Item> FindItems(WellKnownFolderName parentFolderName, SearchFilter searchFilter, ItemView view)
        {
            var box = Mailbox();
            var all = box.Items(parentFolderName).Select(i => i.Bound(this))
                .Where(i => searchFilter == null || searchFilter.Matches(i))
                .OrderBy(i => i.Id.UniqueId, StringComparer.Ordinal).ToList();
            var results = new FindItemsResults<Item> { TotalCount = all.Count };
            foreach (var item in all.Skip(view.Offset).Take(view.PageSize))
                results.Items.Add(item);
            results.MoreAvailable = view.Offset + results.Items.Count < all.Count;
            return results;
        }

        /// <summary>
        /// Items are loaded one at a time and nothing is returned, unlike the real method, which
        /// sends one batched request and returns the per-item responses.
        /// </summary>
        public void LoadPropertiesForItems(IEnumerable<Item> items, PropertySet propertySet)
        {
            if (items == null)
                throw new ArgumentNullException(nameof(items));
            foreach (var item in items.ToList())
                item.Load(propertySet);
        }

        /// <summary>
        /// Changes in the folder since syncState (null: from the start), oldest first, at most maxChangesReturned.
        /// The sync state is the position in the mailbox's change log.
        /// </summary>
        public ChangeCollection<ItemChange> SyncFolderItems(FolderId syncFolderId, PropertySet propertySet,
            IEnumerable<ItemId> ignoredItemIds, int maxChangesReturned, SyncFolderItemsScope syncScope, string syncState)
        {
            // propertySet and syncScope are ignored, and maxChangesReturned is not held to the 1
            // to 512 range the real call enforces; the sync state is a base64 sequence number, not
            // an opaque value from the server.
            var box = Mailbox();
            long since = 0;
            if (!string.IsNullOrEmpty(syncState) && !MailboxStore.TryParseSyncState(syncState, out since))
                throw new ServiceResponseException(ServiceError.ErrorInvalidSyncStateData, "Synchronization state data is corrupt or otherwise invalid.");
            var ignored = new HashSet<string>((ignoredItemIds ?? Enumerable.Empty<ItemId>()).Select(i => i.UniqueId));

            // One change per item: the newest kind wins; created-then-deleted items drop out.
            var perItem = new Dictionary<string, MailboxStore.Change>();
            var order = new List<string>();
            foreach (var change in box.ChangesSince(syncState == null ? 0 : since, syncFolderId.FolderName))
            {
                if (ignored.Contains(change.ItemId)) continue;
                if (perItem.TryGetValue(change.ItemId, out var first))
                {
                    order.Remove(change.ItemId);
                    if (first.Kind == ChangeType.Create && change.Kind == ChangeType.Delete) { perItem.Remove(change.ItemId); continue; }
                    if (first.Kind == ChangeType.Create) change.Kind = ChangeType.Create;
                }
                perItem[change.ItemId] = change;
                order.Add(change.ItemId);
            }

            var result = new ChangeCollection<ItemChange>();
            long last = since;
            foreach (var id in order)
            {
                if (result.Count >= maxChangesReturned) { result.MoreChangesAvailable = true; break; }
                var change = perItem[id];
                Item item = change.Kind == ChangeType.Delete ? box.Tombstone(change.ItemId)?.Bound(this) : box.Find(change.ItemId)?.Bound(this);
                result.Add(new ItemChange(change.Kind, item, new ItemId(change.ItemId)));
                last = Math.Max(last, change.Sequence);
            }
            if (!result.MoreChangesAvailable)
                last = Math.Max(last, box.LastSequence);
            result.SyncState = MailboxStore.FormatSyncState(last);
            return result;
        }
    }

    public sealed class FolderId
    {
        public FolderId(WellKnownFolderName folderName) { FolderName = folderName; }
        public WellKnownFolderName FolderName { get; }
    }

    public sealed class ItemId
    {
        public ItemId(string uniqueId) { UniqueId = uniqueId; }
        public string UniqueId { get; }
        public override string ToString() => UniqueId;
    }

    public sealed class Folder
    {
        internal Folder(string displayName, int totalCount) { DisplayName = displayName; TotalCount = totalCount; }
        public string DisplayName { get; }
        public int TotalCount { get; }
    }

    public sealed class FindFoldersResults : IEnumerable<Folder>
    {
        public Collection<Folder> Folders { get; } = new Collection<Folder>();
        public int TotalCount => Folders.Count;
        public IEnumerator<Folder> GetEnumerator() => Folders.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public sealed class FindItemsResults<TItem> : IEnumerable<TItem> where TItem : Item
    {
        public Collection<TItem> Items { get; } = new Collection<TItem>();
        public int TotalCount { get; internal set; }
        public bool MoreAvailable { get; internal set; }
        public IEnumerator<TItem> GetEnumerator() => Items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public abstract class ViewBase
    {
        public PropertySet PropertySet { get; set; }
    }

    public sealed class FolderView : ViewBase
    {
        /// <summary>
        /// The page size is not checked here; the real view rejects zero or less.
        /// </summary>
        public FolderView(int pageSize) { PageSize = pageSize; }
        public int PageSize { get; }
    }

    public sealed class ItemView : ViewBase
    {
        public ItemView(int pageSize, int offset)
        {
            if (pageSize <= 0) throw new ArgumentException("The page size must be greater than 0.", nameof(pageSize));
            // A negative offset is kept here, where the real view throws.
            PageSize = pageSize; Offset = offset;
        }
        public int PageSize { get; }
        public int Offset { get; }
    }

    public sealed class PropertySet : IEnumerable<PropertyDefinitionBase>
    {
        readonly List<PropertyDefinitionBase> additional = new List<PropertyDefinitionBase>();
        public PropertySet(BasePropertySet basePropertySet) { BasePropertySet = basePropertySet; }
        public static PropertySet IdOnly => new PropertySet(BasePropertySet.IdOnly);
        public BasePropertySet BasePropertySet { get; }
        public BodyType? RequestedBodyType { get; set; }
        public void Add(PropertyDefinitionBase property) => additional.Add(property);
        public IEnumerator<PropertyDefinitionBase> GetEnumerator() => additional.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public sealed class ItemChange
    {
        internal ItemChange(ChangeType changeType, Item item, ItemId itemId) { ChangeType = changeType; Item = item; ItemId = itemId; }
        public ChangeType ChangeType { get; }
        /// <summary>The item as stored (for a delete: as it was last stored).</summary>
        public Item Item { get; }
        public ItemId ItemId { get; }
    }

    public sealed class ChangeCollection<TChange> : IEnumerable<TChange>
    {
        readonly List<TChange> changes = new List<TChange>();
        internal void Add(TChange change) => changes.Add(change);
        public int Count => changes.Count;
        public TChange this[int index] => changes[index];
        public string SyncState { get; internal set; }
        public bool MoreChangesAvailable { get; internal set; }
        public IEnumerator<TChange> GetEnumerator() => changes.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class ServiceLocalException : Exception
    {
        public ServiceLocalException(string message) : base(message) { }
    }

    public class ServiceRemoteException : Exception
    {
        public ServiceRemoteException(string message) : base(message) { }
        public ServiceRemoteException(string message, Exception inner) : base(message, inner) { }
    }

    public class ServiceRequestException : ServiceRemoteException
    {
        public ServiceRequestException(string message) : base(message) { }
        public ServiceRequestException(string message, Exception inner) : base(message, inner) { }
    }

    public sealed class ServiceResponse
    {
        internal ServiceResponse(ServiceError errorCode, string message) { ErrorCode = errorCode; ErrorMessage = message; }
        public ServiceError ErrorCode { get; }
        public string ErrorMessage { get; }
        public Collection<PropertyDefinitionBase> ErrorProperties { get; } = new Collection<PropertyDefinitionBase>();
    }

    public class ServiceResponseException : ServiceRemoteException
    {
        public ServiceResponseException(ServiceError errorCode, string message) : base(message)
        {
            Response = new ServiceResponse(errorCode, message);
        }
        public ServiceResponse Response { get; }
        public ServiceError ErrorCode => Response.ErrorCode;
    }

    public class ServerBusyException : ServiceResponseException
    {
        public ServerBusyException(string message, int backOffMilliseconds) : base(ServiceError.ErrorServerBusy, message)
        {
            BackOffMilliseconds = backOffMilliseconds;
        }
        public int BackOffMilliseconds { get; }
    }
}
