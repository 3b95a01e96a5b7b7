// Stand-in for the Exchange Web Services managed API: items (contacts, appointments, tasks), their property
// collections, extended properties, schemas and search filters, stored through MailboxStore.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;

namespace Microsoft.Exchange.WebServices.Data
{
    [AttributeUsage(AttributeTargets.Property)]
    internal sealed class StoredAttribute : Attribute { }

    public abstract class Item
    {
        protected Item(ExchangeService service) { Service = service ?? throw new ArgumentNullException(nameof(service)); }

        internal ExchangeService Service { get; }
        internal abstract WellKnownFolderName Folder { get; }
        DateTime lastModifiedUtc;

        public ItemId Id { get; private set; }
        [Stored] public string Subject { get; set; }
        public MessageBody Body { get; set; } = new MessageBody();
        [Stored] public Sensitivity Sensitivity { get; set; }
        [Stored] public Importance Importance { get; set; } = Importance.Normal;
        public StringList Categories { get; private set; } = new StringList();
        public ExtendedPropertyCollection ExtendedProperties { get; private set; } = new ExtendedPropertyCollection();
        public DateTime LastModifiedTime => TimeZoneInfo.ConvertTimeFromUtc(DateTime.SpecifyKind(lastModifiedUtc, DateTimeKind.Utc), Service.TimeZone);

        public void SetExtendedProperty(ExtendedPropertyDefinition extendedPropertyDefinition, object value)
            => ExtendedProperties.Set(extendedPropertyDefinition, value);

        /// <summary>
        /// The propertySet argument is ignored and every stored property is reloaded, whereas the
        /// library's Load fetches only the properties the set names.
        /// </summary>
        public void Load(PropertySet propertySet)
        {
            if (Id == null)
                throw new ServiceLocalException("This operation can't be performed because this service object doesn't have an Id.");
            var stored = Service.Mailbox().Find(Id.UniqueId)
                ?? throw new ServiceResponseException(ServiceError.ErrorItemNotFound, "The specified object was not found in the store.");
            LoadFrom(stored);
        }

        /// <summary>
        /// This writes to the in-process MailboxStore instead of sending a CreateItem request. It
        /// also assigns a 32-character hex GUID as the id, unlike the base64 ids Exchange issues.
        /// </summary>
        protected void InternalCreate()
        {
            if (Id != null)
                throw new ServiceLocalException("This operation can't be performed because this service object already has an ID.");
            var box = Service.Mailbox();
            var stored = new StoredItem { Id = Guid.NewGuid().ToString("N"), Folder = Folder };
            OnCreating();
            SaveTo(stored);
            box.Write(stored, true);
            LoadFrom(stored);
        }

        public void Update(ConflictResolutionMode conflictResolutionMode)
        {
            if (Id == null)
                throw new ServiceLocalException("This operation can't be performed because this service object doesn't have an Id.");
            var box = Service.Mailbox();
            var stored = box.Find(Id.UniqueId)
                ?? throw new ServiceResponseException(ServiceError.ErrorItemNotFound, "The specified object was not found in the store.");
            // Only NeverOverwrite checks the change key. A stale key raises
            // ErrorPropertyValidationFailure here, whereas Exchange reports
            // ErrorIrresolvableConflict, and AutoResolve and AlwaysOverwrite both overwrite
            // without any check.
            if (conflictResolutionMode == ConflictResolutionMode.NeverOverwrite && stored.ChangeKey != changeKey)
                throw new ServiceResponseException(ServiceError.ErrorPropertyValidationFailure, "The item was changed on the server since it was loaded.");
            SaveTo(stored);
            box.Write(stored, false);
            LoadFrom(stored);
        }

        public void Delete(DeleteMode deleteMode) => Delete(deleteMode, false);

        /// <summary>
        /// Both arguments are ignored, so MoveToDeletedItems removes the item from the store just
        /// as HardDelete does, where Exchange would move it to the Deleted Items folder.
        /// </summary>
        public void Delete(DeleteMode deleteMode, bool suppressReadReceipts)
        {
            if (Id == null)
                throw new ServiceLocalException("This operation can't be performed because this service object doesn't have an Id.");
            Service.Mailbox().Delete(Id.UniqueId);
        }

        protected virtual void OnCreating() { }

        string changeKey;

        internal void LoadFrom(StoredItem stored)
        {
            Id = new ItemId(stored.Id);
            changeKey = stored.ChangeKey;
            lastModifiedUtc = stored.LastModifiedTime;
            var p = stored.Properties;
            foreach (var prop in StoredProperties(GetType()))
            {
                var token = p[prop.Name];
                if (token == null || token.Type == JTokenType.Null)
                    prop.SetValue(this, prop.PropertyType.IsValueType && Nullable.GetUnderlyingType(prop.PropertyType) == null ? Activator.CreateInstance(prop.PropertyType) : null);
                else if (prop.PropertyType == typeof(TimeZoneInfo))
                    prop.SetValue(this, FindZone((string)token));
                else
                    prop.SetValue(this, token.ToObject(prop.PropertyType));
            }
            Body = p["Body"] is JObject b ? new MessageBody((BodyType)(int)b["BodyType"], (string)b["Text"]) : new MessageBody();
            Categories = new StringList((p["Categories"] as JArray)?.Select(t => (string)t) ?? Enumerable.Empty<string>());
            ExtendedProperties = new ExtendedPropertyCollection(stored.Extended);
            LoadMore(p);
        }

        internal void SaveTo(StoredItem stored)
        {
            var p = new JObject();
            foreach (var prop in StoredProperties(GetType()))
            {
                object v = prop.GetValue(this);
                p[prop.Name] = v == null ? JValue.CreateNull() : v is TimeZoneInfo tz ? new JValue(tz.Id) : JToken.FromObject(v);
            }
            p["Body"] = Body == null ? (JToken)JValue.CreateNull() : new JObject { ["BodyType"] = (int)Body.BodyType, ["Text"] = Body.Text };
            p["Categories"] = new JArray(Categories.ToArray());
            SaveMore(p);
            stored.Properties = p;
            stored.Extended = ExtendedProperties.ToStored();
        }

        internal virtual void LoadMore(JObject p) { }
        internal virtual void SaveMore(JObject p) { }

        static IEnumerable<PropertyInfo> StoredProperties(Type t) =>
            t.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.GetCustomAttribute<StoredAttribute>() != null);

        static TimeZoneInfo FindZone(string id)
        {
            try { return TimeZoneInfo.FindSystemTimeZoneById(id); }
            catch (Exception) { return TimeZoneInfo.Local; }
        }
    }

    public class Contact : Item
    {
        public Contact(ExchangeService service) : base(service) { }
        internal override WellKnownFolderName Folder => WellKnownFolderName.Contacts;

        [Stored] public string CompanyName { get; set; }
        [Stored] public string DisplayName { get; set; }
        [Stored] public string FileAs { get; set; }
        [Stored] public string GivenName { get; set; }
        [Stored] public string MiddleName { get; set; }
        [Stored] public string Surname { get; set; }
        [Stored] public string JobTitle { get; set; }
        [Stored] public string Mileage { get; set; }
        public CompleteName CompleteName => new CompleteName(GivenName, MiddleName, Surname);
        public EmailAddressDictionary EmailAddresses { get; private set; } = new EmailAddressDictionary();
        public PhoneNumberDictionary PhoneNumbers { get; private set; } = new PhoneNumberDictionary();
        public PhysicalAddressDictionary PhysicalAddresses { get; private set; } = new PhysicalAddressDictionary();

        public void Save() => InternalCreate();

        protected override void OnCreating()
        {
            if (string.IsNullOrEmpty(DisplayName))
                DisplayName = CompleteName.FullName;
        }

        internal override void SaveMore(JObject p)
        {
            p["EmailAddresses"] = JToken.FromObject(EmailAddresses.Entries);
            p["PhoneNumbers"] = JToken.FromObject(PhoneNumbers.Entries);
            p["PhysicalAddresses"] = JToken.FromObject(PhysicalAddresses.Entries);
        }

        internal override void LoadMore(JObject p)
        {
            EmailAddresses = new EmailAddressDictionary(p["EmailAddresses"]?.ToObject<Dictionary<EmailAddressKey, EmailAddress>>());
            PhoneNumbers = new PhoneNumberDictionary(p["PhoneNumbers"]?.ToObject<Dictionary<PhoneNumberKey, string>>());
            PhysicalAddresses = new PhysicalAddressDictionary(p["PhysicalAddresses"]?.ToObject<Dictionary<PhysicalAddressKey, PhysicalAddressEntry>>());
        }
    }

    public class Appointment : Item
    {
        public Appointment(ExchangeService service) : base(service) { }
        internal override WellKnownFolderName Folder => WellKnownFolderName.Calendar;

        [Stored] public DateTime Start { get; set; }
        [Stored] public DateTime End { get; set; }
        [Stored] public TimeZoneInfo StartTimeZone { get; set; }
        [Stored] public TimeZoneInfo EndTimeZone { get; set; }
        [Stored] public string ICalUid { get; private set; }
        [Stored] public bool IsAllDayEvent { get; set; }
        [Stored] public bool IsFromMe { get; private set; }
        [Stored] public bool IsMeeting { get; private set; }
        [Stored] public bool IsReminderSet { get; set; }
        [Stored] public int ReminderMinutesBeforeStart { get; set; } = 15;
        [Stored] public LegacyFreeBusyStatus LegacyFreeBusyStatus { get; set; } = LegacyFreeBusyStatus.Busy;
        [Stored] public string Location { get; set; }
        [Stored] public MeetingResponseType MyResponseType { get; private set; } = MeetingResponseType.Organizer;
        public TimeSpan Duration => End - Start;
        public string TimeZone => (StartTimeZone ?? Service.TimeZone).DisplayName;

        public void Save(SendInvitationsMode sendInvitationsMode) => InternalCreate();

        public void Update(ConflictResolutionMode conflictResolutionMode, SendInvitationsOrCancellationsMode sendInvitationsOrCancellationsMode)
            => Update(conflictResolutionMode);

        protected override void OnCreating()
        {
            ICalUid = Guid.NewGuid().ToString("N").ToUpperInvariant() + Guid.NewGuid().ToString("N").ToUpperInvariant();
            IsFromMe = true;
        }

        internal DateTime StartUtc => TimeZoneInfo.ConvertTimeToUtc(DateTime.SpecifyKind(Start, DateTimeKind.Unspecified), StartTimeZone ?? Service.TimeZone);
        internal DateTime EndUtc => TimeZoneInfo.ConvertTimeToUtc(DateTime.SpecifyKind(End, DateTimeKind.Unspecified), EndTimeZone ?? StartTimeZone ?? Service.TimeZone);
    }

    public class Task : Item
    {
        public Task(ExchangeService service) : base(service) { }
        internal override WellKnownFolderName Folder => WellKnownFolderName.Tasks;

        [Stored] public string BillingInformation { get; set; }
        [Stored] public DateTime? DueDate { get; set; }
        [Stored] public bool IsComplete { get; set; }
        [Stored] public string Mileage { get; set; }

        public void Save() => InternalCreate();

        /// <summary>
        /// The property set is ignored and the whole item is bound. An id whose item sits in
        /// another folder raises ErrorItemNotFound here, whereas the library throws a
        /// ServiceLocalException about an incompatible item type.
        /// </summary>
        public static Task Bind(ExchangeService service, ItemId id, PropertySet propertySet)
        {
            var stored = service.Mailbox().Find(id.UniqueId);
            if (stored == null || stored.Folder != WellKnownFolderName.Tasks)
                throw new ServiceResponseException(ServiceError.ErrorItemNotFound, "The specified object was not found in the store.");
            return (Task)stored.Bound(service);
        }
    }

    public sealed class MessageBody
    {
        public MessageBody() { BodyType = BodyType.Text; }
        public MessageBody(BodyType bodyType, string text) { BodyType = bodyType; Text = text; }
        public BodyType BodyType { get; set; }
        public string Text { get; set; }
        public override string ToString() => Text ?? string.Empty;
    }

    public sealed class CompleteName
    {
        internal CompleteName(string given, string middle, string surname)
        {
            FullName = string.Join(" ", new[] { given, middle, surname }.Where(s => !string.IsNullOrWhiteSpace(s)));
        }
        public string FullName { get; }
        public override string ToString() => FullName;
    }

    public sealed class StringList : IEnumerable<string>
    {
        readonly List<string> items;
        public StringList() { items = new List<string>(); }
        public StringList(IEnumerable<string> strings) { items = new List<string>(strings); }
        public int Count => items.Count;
        public void Add(string s) => items.Add(s);
        public bool Contains(string s) => items.Contains(s);
        public bool Remove(string s) => items.Remove(s);
        public IEnumerator<string> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public sealed class EmailAddress
    {
        public EmailAddress() { }
        public EmailAddress(string smtpAddress) { Address = smtpAddress; RoutingType = "SMTP"; }
        public string Address { get; set; }
        public string Name { get; set; }
        public string RoutingType { get; set; }
        public static implicit operator EmailAddress(string smtpAddress) => smtpAddress == null ? null : new EmailAddress(smtpAddress);
        public override string ToString() => Address;
    }

    public abstract class DictionaryProperty<TKey, TValue>
    {
        internal Dictionary<TKey, TValue> Entries { get; }
        protected DictionaryProperty(Dictionary<TKey, TValue> entries) { Entries = entries ?? new Dictionary<TKey, TValue>(); }
        public bool Contains(TKey key) => Entries.ContainsKey(key);
        public bool TryGetValue(TKey key, out TValue value) => Entries.TryGetValue(key, out value);
        public TValue this[TKey key]
        {
            get => Entries.TryGetValue(key, out var v) ? v : throw new KeyNotFoundException($"No value for the key {key}.");
            set { if (value == null) Entries.Remove(key); else Entries[key] = value; }
        }
    }

    public sealed class EmailAddressDictionary : DictionaryProperty<EmailAddressKey, EmailAddress>
    {
        internal EmailAddressDictionary(Dictionary<EmailAddressKey, EmailAddress> e = null) : base(e) { }
    }

    public sealed class PhoneNumberDictionary : DictionaryProperty<PhoneNumberKey, string>
    {
        internal PhoneNumberDictionary(Dictionary<PhoneNumberKey, string> e = null) : base(e) { }
    }

    public sealed class PhysicalAddressDictionary : DictionaryProperty<PhysicalAddressKey, PhysicalAddressEntry>
    {
        internal PhysicalAddressDictionary(Dictionary<PhysicalAddressKey, PhysicalAddressEntry> e = null) : base(e) { }
    }

    public sealed class PhysicalAddressEntry
    {
        public string Street { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string PostalCode { get; set; }
    }

    // ---- property definitions, extended properties, schemas ----

    public abstract class PropertyDefinitionBase
    {
        internal abstract object ValueOf(object target);
    }

    public sealed class PropertyDefinition : PropertyDefinitionBase
    {
        readonly Func<object, object> getter;
        internal PropertyDefinition(string name, Func<object, object> getter) { Name = name; this.getter = getter; }
        public string Name { get; }
        internal override object ValueOf(object target) => getter(target);
        public override string ToString() => Name;
    }

    public sealed class ExtendedPropertyDefinition : PropertyDefinitionBase
    {
        public ExtendedPropertyDefinition(int tag, MapiPropertyType mapiType) { Tag = tag; MapiType = mapiType; }
        public ExtendedPropertyDefinition(DefaultExtendedPropertySet propertySet, int id, MapiPropertyType mapiType)
        {
            PropertySet = propertySet; Id = id; MapiType = mapiType;
        }
        public int? Tag { get; }
        public int? Id { get; }
        public DefaultExtendedPropertySet? PropertySet { get; }
        public MapiPropertyType MapiType { get; }

        internal bool SameAs(int? tag, int? id, DefaultExtendedPropertySet? set) => Tag == tag && Id == id && PropertySet == set;

        internal override object ValueOf(object target)
        {
            if (target is Appointment a && PropertySet == DefaultExtendedPropertySet.Appointment)
            {
                // The appointment's start and end as UTC instants (named properties 0x820D / 0x820E).
                if (Id == 0x820D) return a.StartUtc;
                if (Id == 0x820E) return a.EndUtc;
            }
            return (target as Item)?.ExtendedProperties.FirstOrDefault(e => e.PropertyDefinition.SameAs(Tag, Id, PropertySet))?.Value;
        }

        public override string ToString() => Tag != null ? $"Tag 0x{Tag:X4}" : $"{PropertySet} Id 0x{Id:X4}";
    }

    public sealed class ExtendedProperty
    {
        internal ExtendedProperty(ExtendedPropertyDefinition definition, object value) { PropertyDefinition = definition; Value = value; }
        public ExtendedPropertyDefinition PropertyDefinition { get; }
        public object Value { get; internal set; }
    }

    public sealed class ExtendedPropertyCollection : IEnumerable<ExtendedProperty>
    {
        readonly List<ExtendedProperty> items = new List<ExtendedProperty>();

        internal ExtendedPropertyCollection() { }

        internal ExtendedPropertyCollection(IEnumerable<StoredItem.StoredExtendedProperty> stored)
        {
            foreach (var s in stored ?? Enumerable.Empty<StoredItem.StoredExtendedProperty>())
            {
                var def = s.Tag != null ? new ExtendedPropertyDefinition(s.Tag.Value, s.Type) : new ExtendedPropertyDefinition(s.Set.Value, s.Id.Value, s.Type);
                object value = s.Value;
                if (s.Value != null && s.Type == MapiPropertyType.SystemTime) value = DateTime.Parse(s.Value, null, System.Globalization.DateTimeStyles.RoundtripKind);
                else if (s.Value != null && s.Type == MapiPropertyType.Binary) value = Convert.FromBase64String(s.Value);
                items.Add(new ExtendedProperty(def, value));
            }
        }

        public int Count => items.Count;

        internal void Set(ExtendedPropertyDefinition def, object value)
        {
            var existing = items.FirstOrDefault(e => e.PropertyDefinition.SameAs(def.Tag, def.Id, def.PropertySet));
            if (existing != null) existing.Value = value;
            else items.Add(new ExtendedProperty(def, value));
        }

        internal List<StoredItem.StoredExtendedProperty> ToStored() => items.Select(e => new StoredItem.StoredExtendedProperty
        {
            Tag = e.PropertyDefinition.Tag,
            Id = e.PropertyDefinition.Id,
            Set = e.PropertyDefinition.PropertySet,
            Type = e.PropertyDefinition.MapiType,
            Value = e.Value == null ? null
                : e.Value is DateTime d ? d.ToString("o")
                : e.Value is byte[] b ? Convert.ToBase64String(b)
                : Convert.ToString(e.Value, System.Globalization.CultureInfo.InvariantCulture)
        }).ToList();

        public IEnumerator<ExtendedProperty> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public static class ItemSchema
    {
        public static readonly PropertyDefinition Subject = new PropertyDefinition("Subject", t => (t as Item)?.Subject);
        public static readonly PropertyDefinition Body = new PropertyDefinition("Body", t => (t as Item)?.Body?.Text);
    }

    public static class ContactSchema
    {
        public static readonly PropertyDefinition Mileage = new PropertyDefinition("Mileage", t => (t as Contact)?.Mileage);
    }

    public static class TaskSchema
    {
        public static readonly PropertyDefinition Mileage = new PropertyDefinition("Mileage", t => (t as Task)?.Mileage);
        public static readonly PropertyDefinition BillingInformation = new PropertyDefinition("BillingInformation", t => (t as Task)?.BillingInformation);
    }

    public static class FolderSchema
    {
        public static readonly PropertyDefinition TotalCount = new PropertyDefinition("TotalCount", t => (t as Folder)?.TotalCount);
    }

    // ---- search filters ----

    public abstract class SearchFilter
    {
        internal abstract bool Matches(object target);

        static int Compare(object a, object b)
        {
            if (a == null || b == null) return a == null && b == null ? 0 : a == null ? -1 : 1;
            if (a is DateTime da && b is DateTime db) return da.ToUniversalTime().CompareTo(db.ToUniversalTime());
            if (a is IConvertible && b is IConvertible && !(a is string) && !(b is string))
                return Convert.ToDecimal(a).CompareTo(Convert.ToDecimal(b));
            return string.CompareOrdinal(Convert.ToString(a), Convert.ToString(b));
        }

        public sealed class IsEqualTo : SearchFilter
        {
            readonly PropertyDefinitionBase property; readonly object value;
            public IsEqualTo(PropertyDefinitionBase propertyDefinition, object value) { property = propertyDefinition; this.value = value; }
            internal override bool Matches(object target) { var v = property.ValueOf(target); return v != null && Compare(v, value) == 0; }
        }

        public sealed class IsGreaterThan : SearchFilter
        {
            readonly PropertyDefinitionBase property; readonly object value;
            public IsGreaterThan(PropertyDefinitionBase propertyDefinition, object value) { property = propertyDefinition; this.value = value; }
            internal override bool Matches(object target) { var v = property.ValueOf(target); return v != null && Compare(v, value) > 0; }
        }

        public sealed class ContainsSubstring : SearchFilter
        {
            readonly PropertyDefinitionBase property; readonly string value; readonly ContainmentMode containment; readonly ComparisonMode comparison;
            public ContainsSubstring(PropertyDefinitionBase propertyDefinition, string value, ContainmentMode containmentMode, ComparisonMode comparisonMode)
            {
                property = propertyDefinition; this.value = value; containment = containmentMode; comparison = comparisonMode;
            }
            internal override bool Matches(object target)
            {
                object raw = property.ValueOf(target);
                string v = raw is byte[] b ? BitConverter.ToString(b).Replace("-", "") : Convert.ToString(raw);
                if (v == null || value == null) return false;
                return containment == ContainmentMode.FullString ? string.Equals(v, value, StringComparison.Ordinal) : v.IndexOf(value, StringComparison.Ordinal) >= 0;
            }
        }

        public sealed class SearchFilterCollection : SearchFilter
        {
            readonly LogicalOperator op; readonly List<SearchFilter> filters;
            public SearchFilterCollection(LogicalOperator logicalOperator, IEnumerable<SearchFilter> searchFilters)
            {
                op = logicalOperator; filters = searchFilters.ToList();
            }
            internal override bool Matches(object target) =>
                op == LogicalOperator.And ? filters.All(f => f.Matches(target)) : filters.Any(f => f.Matches(target));
        }
    }
}
