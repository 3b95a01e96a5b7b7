// Stand-in for the mail client's interop assembly (the mail client can't be had here): a small
// in-memory mail client with the members the add-in calls. Items live in folders of one session;
// the host-side calls (CreateItem, Send, Deliver, Inspectors.Open, Inspector.Close, Save) raise the
// events that the add-in hooks: ItemSend, NewMailEx, NewInspector, Items.ItemAdd, Write, Close.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Office.Interop.Outlook
{
    public enum OlDefaultFolders { olFolderDeletedItems = 3, olFolderOutbox = 4, olFolderSentMail = 5, olFolderInbox = 6, olFolderCalendar = 9, olFolderContacts = 10, olFolderTasks = 13 }
    public enum OlObjectClass { olAppointment = 26, olContact = 40, olMail = 43, olTask = 48 }
    public enum OlItemType { olMailItem = 0, olAppointmentItem = 1, olContactItem = 2, olTaskItem = 3 }
    public enum OlColor { olColorBlue = 6 }

    public delegate void ApplicationEvents_11_ItemSendEventHandler(object Item, ref bool Cancel);
    public delegate void ApplicationEvents_11_NewMailExEventHandler(string EntryIDCollection);
    public delegate void InspectorsEvents_NewInspectorEventHandler(Inspector Inspector);
    public delegate void InspectorEvents_10_CloseEventHandler();
    public delegate void ItemsEvents_ItemAddEventHandler(object Item);
    public delegate void ItemEvents_10_WriteEventHandler(ref bool Cancel);
    public delegate void ItemEvents_10_CloseEventHandler(ref bool Cancel);

    public interface ItemEvents_10_Event
    {
        event ItemEvents_10_WriteEventHandler Write;
        event ItemEvents_10_CloseEventHandler Close;
    }

    public interface InspectorEvents_10_Event
    {
        event InspectorEvents_10_CloseEventHandler Close;
    }

    public class Application
    {
        public Application()
        {
            Session = new NameSpace();
            Inspectors = new Inspectors();
        }

        public string Version { get; set; } = "16.0.0.0";
        public NameSpace Session { get; }
        public Inspectors Inspectors { get; }
        private readonly Explorer explorer = new Explorer();

        public event ApplicationEvents_11_ItemSendEventHandler ItemSend;
        public event ApplicationEvents_11_NewMailExEventHandler NewMailEx;

        public NameSpace GetNamespace(string type) { return Session; }
        public Explorer ActiveExplorer() { return explorer; }
        public Inspector ActiveInspector() { return Inspectors.LastOrDefault(); }

        public object CreateItem(OlItemType type)
        {
            switch (type)
            {
                case OlItemType.olAppointmentItem: return new AppointmentItem(Session, OlDefaultFolders.olFolderCalendar);
                case OlItemType.olContactItem: return new ContactItem(Session, OlDefaultFolders.olFolderContacts);
                case OlItemType.olTaskItem: return new TaskItem(Session, OlDefaultFolders.olFolderTasks);
                // A new mail saved here is filed in the Outbox, whereas Outlook keeps a saved,
                // unsent mail in Drafts. Any type not listed above also gives a mail.
                default: return new MailItem(Session, OlDefaultFolders.olFolderOutbox);
            }
        }

        /// <summary>The user sends the mail: ItemSend, then (unless cancelled) the copy lands in its sent folder.</summary>
        public bool Send(MailItem item)
        {
            bool cancel = false;
            ItemSend?.Invoke(item, ref cancel);
            if (cancel)
                return false;
            item.MoveTo(item.SaveSentMessageFolder);
            return true;
        }

        /// <summary>A mail arrives in the inbox: NewMailEx with its entry id.</summary>
        public void Deliver(MailItem item)
        {
            item.MoveTo(Session.GetDefaultFolder(OlDefaultFolders.olFolderInbox));
            NewMailEx?.Invoke(item.EntryID);
        }
    }

    public class NameSpace
    {
        private readonly Dictionary<OlDefaultFolders, MAPIFolder> folders = new Dictionary<OlDefaultFolders, MAPIFolder>();
        private int lastId;

        /// <summary>Exchange directory of this stand-in: sender address to primary SMTP address.</summary>
        public Dictionary<string, string> ExchangeUsers { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public MAPIFolder GetDefaultFolder(OlDefaultFolders folder)
        {
            MAPIFolder f;
            if (!folders.TryGetValue(folder, out f))
                folders[folder] = f = new MAPIFolder(folder.ToString());
            return f;
        }

        public object GetItemFromID(string EntryIDItem, object EntryIDStore)
        {
            // Only folders already made through GetDefaultFolder are searched, and EntryIDStore is
            // ignored. An unknown id throws ArgumentException here, where Outlook raises a
            // COMException.
            object item = folders.Values.SelectMany(f => f.Items.All).OfType<OutlookItem>().FirstOrDefault(i => i.EntryID == EntryIDItem);
            if (item == null)
                throw new ArgumentException("The item " + EntryIDItem + " could not be found.");
            return item;
        }

        public Recipient CreateRecipient(string RecipientName) { return new Recipient(this, RecipientName); }

        /// <summary>
        /// Ids run EID000001, EID000002 and on through the session, far shorter than Outlook's
        /// hexadecimal entry ids.
        /// </summary>
        internal string NewEntryId() { return "EID" + (++lastId).ToString("D6"); }
    }

    public class MAPIFolder
    {
        public MAPIFolder(string name) { Name = name; Items = new Items(); }
        public string Name { get; }
        public Items Items { get; }
    }

    public class Items
    {
        private readonly List<object> items = new List<object>();

        public event ItemsEvents_ItemAddEventHandler ItemAdd;

        public int Count { get { return items.Count; } }
        internal IEnumerable<object> All { get { return items; } }

        public object GetFirst() { return items.FirstOrDefault(); }

        internal void Add(object item)
        {
            items.Add(item);
            ItemAdd?.Invoke(item);
        }

        internal void Remove(object item) { items.Remove(item); }
    }

    public class Recipient
    {
        internal Recipient(NameSpace session, string name)
        {
            Name = name;
            string smtp;
            AddressEntry = new AddressEntry(name, session.ExchangeUsers.TryGetValue(name, out smtp) ? smtp : name);
        }
        public string Name { get; }
        public AddressEntry AddressEntry { get; }
    }

    public class AddressEntry
    {
        private readonly ExchangeUser user;
        /// <summary>
        /// GetExchangeUser never gives null here: a name missing from ExchangeUsers yields a user
        /// whose PrimarySmtpAddress is the name itself, whereas Outlook returns null for an entry
        /// that is not an Exchange user.
        /// </summary>
        internal AddressEntry(string address, string smtp) { Address = address; user = new ExchangeUser { PrimarySmtpAddress = smtp }; }
        public string Address { get; }
        public ExchangeUser GetExchangeUser() { return user; }
    }

    public class ExchangeUser
    {
        public string PrimarySmtpAddress { get; set; }
    }

    public class Account
    {
        public string SmtpAddress { get; set; }
    }

    public abstract class OutlookItem : ItemEvents_10_Event
    {
        private readonly NameSpace session;
        private MAPIFolder folder;
        private readonly OlDefaultFolders home;

        protected OutlookItem(NameSpace session, OlDefaultFolders home)
        {
            this.session = session;
            this.home = home;
        }

        public abstract OlObjectClass Class { get; }
        public string EntryID { get; private set; }
        public string Subject { get; set; }
        public bool IsConflict { get; set; }
        /// <summary>False when the last Save was cancelled by a Write handler.</summary>
        public bool Saved { get; private set; }

        private ItemEvents_10_WriteEventHandler write;
        private ItemEvents_10_CloseEventHandler close;
        event ItemEvents_10_WriteEventHandler ItemEvents_10_Event.Write { add { write += value; } remove { write -= value; } }
        event ItemEvents_10_CloseEventHandler ItemEvents_10_Event.Close { add { close += value; } remove { close -= value; } }

        /// <summary>Saves the item: Write first, and a cancel keeps it unsaved.</summary>
        public void Save()
        {
            bool cancel = false;
            write?.Invoke(ref cancel);
            // Saved changes only here, so setting Subject or another property leaves it as it was,
            // whereas Outlook makes Saved false on any change.
            Saved = !cancel;
            if (cancel)
                return;
            if (EntryID == null)
                EntryID = session.NewEntryId();
            if (folder == null)
                MoveTo(session.GetDefaultFolder(home));
        }

        internal void RaiseClose()
        {
            bool cancel = false;
            // A handler that sets Cancel has no effect here and the window closes anyway, while in
            // Outlook cancelling Close keeps the item open.
            close?.Invoke(ref cancel);
        }

        internal void MoveTo(MAPIFolder target)
        {
            if (EntryID == null)
                EntryID = session.NewEntryId();
            folder?.Items.Remove(this);
            folder = target;
            target.Items.Add(this);
        }
    }

    public class MailItem : OutlookItem
    {
        internal MailItem(NameSpace session, OlDefaultFolders home) : base(session, home)
        {
            SaveSentMessageFolder = session.GetDefaultFolder(OlDefaultFolders.olFolderSentMail);
        }
        public override OlObjectClass Class { get { return OlObjectClass.olMail; } }
        public string Mileage { get; set; } = "";
        public string BillingInformation { get; set; } = "";
        public string SenderEmailType { get; set; }
        public string SenderEmailAddress { get; set; }
        public Account SendUsingAccount { get; set; }
        public MAPIFolder SaveSentMessageFolder { get; set; }
    }

    public class ContactItem : OutlookItem
    {
        internal ContactItem(NameSpace session, OlDefaultFolders home) : base(session, home) { }
        public override OlObjectClass Class { get { return OlObjectClass.olContact; } }
        public string FullName { get; set; }
    }

    public class AppointmentItem : OutlookItem
    {
        internal AppointmentItem(NameSpace session, OlDefaultFolders home) : base(session, home) { }
        public override OlObjectClass Class { get { return OlObjectClass.olAppointment; } }
    }

    public class TaskItem : OutlookItem
    {
        internal TaskItem(NameSpace session, OlDefaultFolders home) : base(session, home) { }
        public override OlObjectClass Class { get { return OlObjectClass.olTask; } }
    }

    public class Inspectors : List<Inspector>
    {
        public event InspectorsEvents_NewInspectorEventHandler NewInspector;

        /// <summary>The user opens an item in its own window.</summary>
        public Inspector Open(object item)
        {
            var inspector = new Inspector(this, item);
            Add(inspector);
            NewInspector?.Invoke(inspector);
            return inspector;
        }
    }

    public class Inspector : InspectorEvents_10_Event
    {
        private readonly Inspectors owner;
        internal Inspector(Inspectors owner, object item) { this.owner = owner; CurrentItem = item; }

        public object CurrentItem { get; }

        private InspectorEvents_10_CloseEventHandler close;
        event InspectorEvents_10_CloseEventHandler InspectorEvents_10_Event.Close { add { close += value; } remove { close -= value; } }

        /// <summary>The user closes the window.</summary>
        public void Close()
        {
            (CurrentItem as OutlookItem)?.RaiseClose();
            // This Close takes no save mode and writes nothing, unlike Outlook's
            // Inspector.Close(SaveMode).
            close?.Invoke();
            owner.Remove(this);
        }
    }

    public class Explorer
    {
        public Selection Selection { get; } = new Selection();
        public object CurrentView { get; set; } = new TableView();
    }

    /// <summary>The selected items, 1-based as in the mail client.</summary>
    public class Selection : List<object>
    {
        public new object this[int index] { get { return base[index - 1]; } }
    }

    public class TableView
    {
        public int ViewType { get { return 0; } }
        public AutoFormatRules AutoFormatRules { get; } = new AutoFormatRules();
        /// <summary>
        /// Save and Apply do nothing here, so a changed view is neither stored nor redrawn as in
        /// Outlook, and AutoFormatRules.Save below is empty too.
        /// </summary>
        public void Save() { }
        public void Apply() { }
    }

    public class AutoFormatRules
    {
        private readonly List<AutoFormatRule> rules = new List<AutoFormatRule>();
        public int Count { get { return rules.Count; } }
        public AutoFormatRule this[int index] { get { return rules[index - 1]; } }
        public void Remove(int index) { rules.RemoveAt(index - 1); }
        public AutoFormatRule Add(string name)
        {
            var rule = new AutoFormatRule { Name = name };
            rules.Add(rule);
            return rule;
        }
        public void Save() { }
    }

    public class AutoFormatRule
    {
        public string Name { get; set; }
        public string Filter { get; set; }
        public bool Enabled { get; set; } = true;
        public ViewFont Font { get; } = new ViewFont();
    }

    public class ViewFont
    {
        public string Name { get; set; }
        public int Size { get; set; }
        public bool Bold { get; set; }
        public OlColor Color { get; set; }
    }
}
