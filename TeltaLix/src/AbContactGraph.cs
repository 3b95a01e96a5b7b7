/*
 * Adapts a Microsoft Graph Contact to the AbContact surface, so callers can read and edit it the
 * same way as other contact sources. Plain fields map straight onto Contact properties. Values
 * with no direct Graph property (sensitivity, mileage, customer ID, e-mail slots, phone numbers)
 * are kept as single-value legacy extended properties, found by their id string. The two
 * extended-property helpers are the shared path for these values: the reader returns null when a
 * value is absent, and the writer creates the collection and the entry on demand. Every change
 * lands on the in-memory Contact held in the contact field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;

using Microsoft.Graph;
using Microsoft.Graph.Models;

namespace TeltaLix;
class AbContactGraph : AbContact {
    /// <summary>
    /// Each constant is a legacy extended property id in the form Graph expects: a type, then
    /// either a property tag or a property-set GUID with an Id. Lookups compare these ids ignoring
    /// case.
    /// </summary>
    internal const string epSensitivityDef         = "Integer 0x36";
    internal const string epMileageDef             = "String {00062008-0000-0000-c000-000000000046} Id 0x8534";
    internal const string epCustomerIdDef          = "String 0x3a4a";
    internal const string epEmail1DisplayNameDef   = "String {00062004-0000-0000-C000-000000000046} Id 0x8080";
    internal const string epEmail1AddrTypeDef      = "String {00062004-0000-0000-C000-000000000046} Id 0x8082";
    internal const string epEmail1AddrDef          = "String {00062004-0000-0000-C000-000000000046} Id 0x8083";
    internal const string epEmail1OriginalDisplayNameDef = "String {00062004-0000-0000-C000-000000000046} Id 0x8084";
    internal const string epEmail2DisplayNameDef   = "String {00062004-0000-0000-C000-000000000046} Id 0x8090";
    internal const string epEmail2AddrTypeDef      = "String {00062004-0000-0000-C000-000000000046} Id 0x8092";
    internal const string epEmail2AddrDef          = "String {00062004-0000-0000-C000-000000000046} Id 0x8093";
    internal const string epEmail2OriginalDisplayNameDef = "String {00062004-0000-0000-C000-000000000046} Id 0x8094";
    internal const string epEmail3DisplayNameDef   = "String {00062004-0000-0000-C000-000000000046} Id 0x80a0";
    internal const string epEmail3AddrTypeDef      = "String {00062004-0000-0000-C000-000000000046} Id 0x80a2";
    internal const string epEmail3AddrDef          = "String {00062004-0000-0000-C000-000000000046} Id 0x80a3";
    internal const string epEmail3OriginalDisplayNameDef = "String {00062004-0000-0000-C000-000000000046} Id 0x80a4";
    internal const string epHomeAddressCity        = "String 0x3a59";
    internal const string epHomeAddressCountry     = "String 0x3a5a";
    internal const string epHomeAddressPostalCode  = "String 0x3a5b";
    internal const string epHomeAddressState       = "String 0x3a5c";
    internal const string epHomeAddressStreet      = "String 0x3a5d";
    internal const string epBusinessAddressCity     = "String 0x3a27";
    internal const string epBusinessAddressCountry  = "String 0x3a26";
    internal const string epBusinessAddressPostalCode = "String 0x3a2a";
    internal const string epBusinessAddressState    = "String 0x3a28";
    internal const string epBusinessAddressStreet   = "String 0x3a29";
    internal const string epOtherAddressCity       = "String 0x3a5f";
    internal const string epOtherAddressCountry    = "String 0x3a60";
    internal const string epOtherAddressPostalCode = "String 0x3a61";
    internal const string epOtherAddressState      = "String 0x3a62";
    internal const string epOtherAddressStreet     = "String 0x3a63";
    internal const string epHomePhoneDef           = "String 0x3a09";
    internal const string epBusinessPhoneDef       = "String 0x3a08";
    internal const string epMobilePhoneDef         = "String 0x3a1c";
    internal const string epOtherPhoneDef          = "String 0x3a1f";
    internal const string epHomeFaxDef             = "String 0x3a25";
    internal const string epBusinessFaxDef         = "String 0x3a24";
    /// <summary>
    /// Holds the same id string as epHomePhone2Def; the phone table in PhoneNumbersXLate refers to
    /// epHomePhone2Def.
    /// </summary>
    internal const string epHome2PhoneDef          = "String 0x3a2f";
    internal const string epHomePhone2Def          = "String 0x3a2f";
    internal const string epCarPhoneDef            = "String 0x3a1e";
    internal const string epCompanyMainPhoneDef    = "String 0x3a57";
    internal const string epBusiness2PhoneDef      = "String 0x3a1b";
    internal const string epAssistantPhoneDef      = "String 0x3a2e";
    internal const string epPagerDef               = "String 0x3a21";
    internal const string epPrimaryFaxDef          = "String 0x3a23";

    /// <summary>
    /// The wrapped Graph object; every property of this class reads or writes it directly.
    /// </summary>
    public Microsoft.Graph.Models.Contact contact;

    /// <summary>
    /// Keeps a reference to c, not a copy, so edits made through this wrapper show on the caller's
    /// Contact.
    /// </summary>
    public AbContactGraph(Microsoft.Graph.Models.Contact c) {
        contact = c;
        EmailAddresses = new AbEmailAddressDictionary(this);
    }

    /// <summary>
    /// Returns the value of the first extended property whose id equals ep ignoring case. Returns
    /// null when the contact has no extended properties or none matches, and callers treat null as
    /// "not set".
    /// </summary>
    string getSVExtendedProperty(string ep) {
        // Single Value Private string Property Name is key
        if (contact.SingleValueExtendedProperties == null) return null;
        var sel = contact.SingleValueExtendedProperties.Where(o => o.Id.ToLower() == ep.ToLower());
        if (sel.Count() == 0) return null;
        return sel.First().Value;
    }

    /// <summary>
    /// Writes value under ep, creating the property list on first use. Returns the previous value
    /// of an existing entry, or null when a new entry was appended. Only the first case-insensitive
    /// match is changed, so "string 0x3a4a" updates an entry stored as "String 0x3A4A" instead of
    /// adding a second one.
    /// </summary>
    string setSVExtendedProperty(string ep, string value) { // EP keys are case-insensitive
        if (contact.SingleValueExtendedProperties == null) {
            contact.SingleValueExtendedProperties = new System.Collections.Generic.List<Microsoft.Graph.Models.SingleValueLegacyExtendedProperty>();
        }
        var sel = contact.SingleValueExtendedProperties.Where(o => o.Id.ToLower() == ep.ToLower());
        if (sel.Count() == 0) {
            var svep = new Microsoft.Graph.Models.SingleValueLegacyExtendedProperty {
                Id = ep,
                Value = value
            };
            contact.SingleValueExtendedProperties.Add(svep);
            return null;
        }
        var c = sel.First();
        var retval = c.Value;
        c.Value = value;
        return retval;
    }

    /// <summary>
    /// An absent property gives null. Text that does not parse as an Int32 gives 0, because
    /// TryParse leaves i at 0: "abc" reads as 0, and "2" reads as 2.
    /// </summary>
    int? getSVExtendedPropertyInt(string ep) {
        var value = getSVExtendedProperty(ep);
        if (value == null) return null;
        var i = 0;
        Int32.TryParse(value, out i);
        return i;
    }

    internal override AbSensitivity Sensitivity {
        // A missing property reads as 0 via GetValueOrDefault, then casts to the AbSensitivity
        // member with that number.
        get { return (AbSensitivity) getSVExtendedPropertyInt(epSensitivityDef).GetValueOrDefault(); }
        set {
            var sval = value.ToString();
            // Stored as the enum's numeric value in decimal text so the getter can parse it back;
            // an enum value of 2 is stored as "2".
            sval = ((Int32)value).ToString();
            setSVExtendedProperty(epSensitivityDef, sval);
        }
    }
    internal override string Id {
        get {
            return contact.Id;
        }
    }

    internal override string DisplayName {
        get { return contact.DisplayName; }
        set { contact.DisplayName = value; }
    }
    internal override string GivenName {
        get { return contact.GivenName ; }
        set { contact.GivenName = value; }
    }
    internal override string Surname {
        get { return contact.Surname; }
        set { contact.Surname = value; }
    }
    internal override string Body {
        // Body is kept in PersonalNotes, the contact's notes text.
        get { return contact.PersonalNotes; }
        set { contact.PersonalNotes = value; }
    }
    internal override string CompanyName {
        get { return contact.CompanyName; }
        set { contact.CompanyName = value; }
    }
    internal override string Mileage {
        get {
            return getSVExtendedProperty(epMileageDef);
        }
        set {
            setSVExtendedProperty(epMileageDef, value);
        }
    }
    internal override string FileAs {
        get { return contact.FileAs; }
        set { contact.FileAs = value; }
    }
    internal override string MiddleName {
        get { return contact.MiddleName; }
        set { contact.MiddleName = value; }
    }
    internal override string JobTitle {
        get { return contact.JobTitle; }
        set { contact.JobTitle = value; }
    }
    internal override string CompleteName {
        // Read-only and returns DisplayName unchanged.
        get { return contact.DisplayName; }
    }

    internal override DateTime LastModifiedTime {
        get {
            var tso = contact.LastModifiedDateTime;
            // Converts the stored timestamp to local time. A contact without one yields the
            // default DateTime (DateTime.MinValue), which sorts before any real date.
            return tso?.LocalDateTime ?? new DateTime();
        }
    }
    internal override void SetCustomerID(string value) {
        // The previous value returned by the helper is not used.
        var oldval = setSVExtendedProperty(epCustomerIdDef, value);
    }
    internal override string GetCustomerID() {
        return getSVExtendedProperty(epCustomerIdDef);
    }

    internal override bool EmailAddressesContains(AbEmailAddressKey key) {
        // A slot counts as present only when its Address is non-empty; a name or routing type
        // alone does not count.
        return !string.IsNullOrEmpty(EmailAddressesGetProperty(key, "Address"));
    }
    /// <summary>
    /// property is one of "Address", "Name" or "RoutingType". Any other name, or a key other than
    /// the three slots, falls out of the switches to the NotImplementedException.
    /// </summary>
    internal override string EmailAddressesGetProperty(AbEmailAddressKey key, string property) {
        switch (key) {
        case AbEmailAddressKey.EmailAddress1:
            switch (property) {
            case "Address": return getSVExtendedProperty(epEmail1AddrDef);
            case "Name": return getSVExtendedProperty(epEmail1DisplayNameDef);
            case "RoutingType": return getSVExtendedProperty(epEmail1AddrTypeDef);
            }
            break;
        case AbEmailAddressKey.EmailAddress2:
            switch (property) {
            case "Address": return getSVExtendedProperty(epEmail2AddrDef);
            case "Name": return getSVExtendedProperty(epEmail2DisplayNameDef);
            case "RoutingType": return getSVExtendedProperty(epEmail2AddrTypeDef);
            }
            break;
        case AbEmailAddressKey.EmailAddress3:
            switch (property) {
            case "Address": return getSVExtendedProperty(epEmail3AddrDef);
            case "Name": return getSVExtendedProperty(epEmail3DisplayNameDef);
            case "RoutingType": return getSVExtendedProperty(epEmail3AddrTypeDef);
            }
            break;
        }
        throw new NotImplementedException();
    }

    /// <summary>
    /// Writes only the address and routing type; the slot's display name is left as it was. The
    /// routing type is set to SMTP even when emailAddr is null or empty, so clearing an address
    /// still leaves a type behind.
    /// </summary>
    internal override void EmailAddressesSet(AbEmailAddressKey key, string emailAddr) {
        switch (key) {
        case AbEmailAddressKey.EmailAddress1:
            setSVExtendedProperty(epEmail1AddrDef, emailAddr);
            setSVExtendedProperty(epEmail1AddrTypeDef, "SMTP");
            break;
        case AbEmailAddressKey.EmailAddress2:
            setSVExtendedProperty(epEmail2AddrDef, emailAddr);
            setSVExtendedProperty(epEmail2AddrTypeDef, "SMTP");
            break;
        case AbEmailAddressKey.EmailAddress3:
            setSVExtendedProperty(epEmail3AddrDef, emailAddr);
            setSVExtendedProperty(epEmail3AddrTypeDef, "SMTP");
            break;
        default:
            throw new NotImplementedException($"Email property {key}");
        }
    }
    /// <summary>
    /// Counts every category, whether or not it is one of the PM categories.
    /// </summary>
    internal override int CategoriesCount => contact.Categories.Count;

    internal override string GetPMCategory(List<string> PMCategories) {
        var cats = contact.Categories;
        // A contact without categories has no PM category, reported as an empty string.
        if (cats == null) return "";
        // Matching trims each category but returns it untrimmed: categories [" Gold", "X"] with
        // PMCategories ["Gold"] give " Gold".
        var pmcats = cats.Where(c => PMCategories.Contains(c.Trim()));
        return pmcats.FirstOrDefault() ?? "";
    }

    /// <summary>
    /// Removes every category whose trimmed text is in PMCategories unless it trims to newClass. It
    /// then adds newClass if it is not already present and is listed in PMCategories. Example:
    /// ["X", "Silver"] with PMCategories ["Gold", "Silver"] and newClass "Gold" becomes ["X",
    /// "Gold"]. A blank newClass just removes "Silver", and a newClass outside PMCategories removes
    /// "Silver" and adds nothing.
    /// </summary>
    internal override void SetPMCategory(List<string> PMCategories, string newClass) {
        if (contact.Categories == null) {
            contact.Categories = new List<string>();
        }
        var cats = contact.Categories!;
        var pmcats = cats.Where(c => PMCategories.Contains(c.Trim()));
        // Copied to a list first, because removing from cats while the lazy Where is still
        // enumerating it would throw InvalidOperationException.
        var removectgs = pmcats.ToList();
        foreach (var ctg in removectgs) {
            var trimmed = ctg.Trim();
            if (String.IsNullOrWhiteSpace(newClass) || trimmed != newClass) {
                cats.Remove(ctg);
            }
        }
        if (!String.IsNullOrWhiteSpace(newClass)) {
            if (!cats.Contains(newClass) && PMCategories.Contains(newClass)) {
                cats.Add(newClass);
            }
        }
    }
    /// <summary>
    /// Because this is always true, callers go straight to PhysicalAddressesGetProperty for any
    /// key.
    /// </summary>
    internal override bool PhysicalAddressesContains(AbPhysicalAddressKey key) { 
        return true; // there are no null case, although some of the fields may be null
    }
    internal override string PhysicalAddressesGetProperty(AbPhysicalAddressKey key, string property) {
        Microsoft.Graph.Models.PhysicalAddress pa;
        switch (key) {
        case AbPhysicalAddressKey.Business:
            // The ! only silences nullable warnings. If the contact has no such address, reading
            // pa below throws NullReferenceException.
            pa = contact.BusinessAddress!;
            break;
        case AbPhysicalAddressKey.Home:
            pa = contact.HomeAddress!;
            break;
        case AbPhysicalAddressKey.Other:
            pa = contact.OtherAddress!;
            break;
        default:
            throw new NotImplementedException();
        }
        // Supports Street, City, PostalCode and State. Country and any other name throw, even
        // though country constants are declared above.
        switch (property) {
        case "Street": return pa.Street!;
        case "City": return pa.City!;
        case "PostalCode": return pa.PostalCode!;
        case "State": return pa.State!;
        default: throw new NotImplementedException();
        }
    }

    internal override void PhysicalAddressesSetProperty(AbPhysicalAddressKey key, string property, string newval) {
        Microsoft.Graph.Models.PhysicalAddress pa; // create sub-record if needed
        switch (key) {
        case AbPhysicalAddressKey.Business:
            if (contact.BusinessAddress == null) {
                contact.BusinessAddress = new Microsoft.Graph.Models.PhysicalAddress();
            }
            pa = contact.BusinessAddress!;
            break;
        case AbPhysicalAddressKey.Home:
            if (contact.HomeAddress == null) {
                contact.HomeAddress = new Microsoft.Graph.Models.PhysicalAddress();
            }
            pa = contact.HomeAddress!;
            break;
        case AbPhysicalAddressKey.Other:
            if (contact.OtherAddress == null) {
                contact.OtherAddress = new Microsoft.Graph.Models.PhysicalAddress();
            }
            pa = contact.OtherAddress!;
            break;
        default:
            throw new NotImplementedException();
        }
        // Unknown property names are ignored here rather than thrown, but the address sub-record
        // has already been created by this point.
        switch (property) {
        case "Street": pa.Street = newval; break;
        case "City": pa.City = newval; break;
        case "PostalCode": pa.PostalCode = newval; break;
        case "State": pa.State = newval; break;
        }
    }
    internal override bool PhoneNumbersContains(AbPhoneNumberKey key) {
        // True only when the mapped extended property holds a non-empty string.
        return !string.IsNullOrEmpty(PhoneNumbersGetProperty(key));
    }
    internal override string PhoneNumbersGetProperty(AbPhoneNumberKey key) {
        // The "" start is overwritten, so an unset phone comes back as null rather than empty.
        // Keys without a mapping throw.
        string value = "";
        var phone_type = PhoneNumbersXLate(key);
        if (phone_type != null) {
            value = getSVExtendedProperty(phone_type)!;
        } else {
            throw new NotImplementedException("Phone Key: "+key);
        }
        return value;
    }

    /// <summary>
    /// Translates a phone key to its extended property id, or returns null for keys not in the
    /// table; the table is rebuilt on every call. OtherFax maps to epPrimaryFaxDef, and
    /// OtherTelephone maps to epOtherPhoneDef.
    /// </summary>
    string? PhoneNumbersXLate(AbPhoneNumberKey key) {
        var bimap = new Dictionary<AbPhoneNumberKey, string> {
            {AbPhoneNumberKey.BusinessPhone, epBusinessPhoneDef},
            {AbPhoneNumberKey.HomePhone,     epHomePhoneDef},
            {AbPhoneNumberKey.BusinessFax,   epBusinessFaxDef},
            {AbPhoneNumberKey.MobilePhone,   epMobilePhoneDef},
            {AbPhoneNumberKey.BusinessPhone2,epBusiness2PhoneDef},
            {AbPhoneNumberKey.HomePhone2,    epHomePhone2Def},
            {AbPhoneNumberKey.CarPhone,      epCarPhoneDef},
            {AbPhoneNumberKey.CompanyMainPhone, epCompanyMainPhoneDef},
            {AbPhoneNumberKey.HomeFax,       epHomeFaxDef},
            {AbPhoneNumberKey.AssistantPhone,epAssistantPhoneDef},
            {AbPhoneNumberKey.Pager,         epPagerDef},
            {AbPhoneNumberKey.OtherFax,      epPrimaryFaxDef},
            {AbPhoneNumberKey.OtherTelephone, epOtherPhoneDef}
        };
        string? phone_type = null;
        if (bimap.ContainsKey(key)) {
            phone_type = bimap[key];
        }
        return phone_type;
    }

    internal override void PhoneNumbersSet(AbPhoneNumberKey key, string newval) {
        var phone_type = PhoneNumbersXLate(key);
        if (phone_type != null) {
            // Empty input is stored as a null value rather than removed. An existing entry gets
            // null, and a missing one is added with a null value.
            if (string.IsNullOrEmpty(newval)) {
                setSVExtendedProperty(phone_type, null!);
            } else {
                setSVExtendedProperty(phone_type, newval);
            }
        } else {
            throw new NotImplementedException("Phone Key: " + key);
        }
    }
}
