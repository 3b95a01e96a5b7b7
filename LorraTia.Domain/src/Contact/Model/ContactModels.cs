/*
 * Contact records are carried by three classes stacked by inheritance. ContactInsertUpdateModel
 * holds the editable fields. ContactModel adds server-side fields such as uid, pk and the
 * calc-prefixed name and timestamp values. ContactCustomFieldModel adds a case-insensitive
 * dictionary for members set dynamically. The two copy constructors move the same 23 editable
 * fields in opposite directions, so a round trip through both keeps those fields and leaves the
 * ContactModel-only fields null.
 */
using LorraTia.Domain.User.Model;
using Newtonsoft.Json;
using System;
using System.Dynamic;

namespace LorraTia.Domain.Contact.Model
{
    
    [Serializable]
    public class ContactCustomFieldModel : ContactModel
    {
        /// <summary>
        /// Starts false and becomes true on the first dynamic assignment through TrySetMember.
        /// Nothing here sets it back to false, even if the dictionary is later emptied through
        /// Extra.
        /// </summary>
        public bool ContainsExtra { get; private set; }

        /// <summary>
        /// Returns the live backing dictionary rather than a copy, so entries added through Extra
        /// are visible to TryGetMember but leave ContainsExtra unchanged.
        /// </summary>
        [JsonIgnore]
        public System.Collections.Generic.Dictionary<string, object> Extra
        {
            get { return fields; }
        }

        /// <summary>
        /// Reports the single name "Extra" to anything enumerating dynamic members, not the keys
        /// actually stored in the dictionary.
        /// </summary>
        public override System.Collections.Generic.IEnumerable<string> GetDynamicMemberNames()
        {
            yield return "Extra";
        }

        /// <summary>
        /// DynamicObject binds declared properties such as lastname before calling this, so only
        /// undeclared names arrive here. A name never set returns false with value null, which
        /// makes the dynamic read fail at runtime. Lookups ignore case, so contact.Notes finds a
        /// value stored as notes.
        /// </summary>
        public override bool TryGetMember(GetMemberBinder binder, out object value)
        {
            return fields.TryGetValue(binder.Name, out value);
        }

        /// <summary>
        /// Stores or overwrites the value and always reports success. Setting Notes and then NOTES
        /// replaces the first entry instead of adding a second one.
        /// </summary>
        public override bool TrySetMember(SetMemberBinder binder, object value)
        {
            ContainsExtra = true;
            fields[binder.Name] = value;
            return true;
        }


        /// <summary>
        /// OrdinalIgnoreCase makes keys that differ only in letter case one entry for both the
        /// getter and setter above.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, object> fields = new System.Collections.Generic.Dictionary<string, object>(
            System.StringComparer.OrdinalIgnoreCase
        );
    }

    public class ContactModel : ContactInsertUpdateModel
    {
        [JsonProperty("uid")]
        public string uid { get; set; }
        [JsonProperty("vendorRec")]
        public bool? vendorRec { get; set; }
        [JsonProperty("timeStamp")]
        public string timeStamp { get; set; }
        [JsonProperty("entry")]
        public DateTime? entry { get; set; }
        [JsonProperty("rateLevel")]
        public long? rateLevel { get; set; }
        [JsonProperty("sendReminder")]
        public long? sendReminder { get; set; }
        [JsonProperty("appOperator")]
        public string appOperator { get; set; }
        [JsonProperty("pk")]
        public long? pk { get; set; }
        [JsonProperty("cpShare")]
        public bool? cpShare { get; set; }
        [JsonProperty("calcFirstNameLastName")]
        public string calcFirstNameLastName { get; set; }
        [JsonProperty("calcLastNameFirstName")]
        public string calcLastNameFirstName { get; set; }
        [JsonProperty("calcTimeStampLocal")]
        public DateTime? calcTimeStampLocal { get; set; }
        [JsonProperty("calcTimeStampUTC")]
        public DateTime? calcTimeStampUTC { get; set; }

        public ContactModel()
        {
        }

        /// <summary>
        /// Copies each editable field from the argument, while uid, pk, timeStamp, the
        /// calc-prefixed values and the other fields declared here stay null. Dynamic members held
        /// by a ContactCustomFieldModel source are not copied. A null argument throws
        /// NullReferenceException at the first read.
        /// </summary>
        public ContactModel(ContactInsertUpdateModel contactInsertUpdateModel)
        {
            contactNum = contactInsertUpdateModel.contactNum;
            lastname = contactInsertUpdateModel.lastname;
            firstname = contactInsertUpdateModel.firstname;
            contactClass = contactInsertUpdateModel.contactClass;
            city = contactInsertUpdateModel.city;
            state = contactInsertUpdateModel.state;
            zip = contactInsertUpdateModel.zip;
            email = contactInsertUpdateModel.email;
            dayphone = contactInsertUpdateModel.dayphone;
            evephone = contactInsertUpdateModel.evephone;
            faxphone = contactInsertUpdateModel.faxphone;
            cellphone = contactInsertUpdateModel.cellphone;
            attorney = contactInsertUpdateModel.attorney;
            dear = contactInsertUpdateModel.dear;
            referredBy = contactInsertUpdateModel.referredBy;
            addrLabel1 = contactInsertUpdateModel.addrLabel1;
            addrLabel2 = contactInsertUpdateModel.addrLabel2;
            addrLabel3 = contactInsertUpdateModel.addrLabel3;
            addrLabel4 = contactInsertUpdateModel.addrLabel4;
            access = contactInsertUpdateModel.access;
            privateAccess = contactInsertUpdateModel.privateAccess;
            active = contactInsertUpdateModel.active;
            open = contactInsertUpdateModel.open;
        }
    }

    /// <summary>
    /// Derives from DynamicObject without overriding any of its members, so dynamic access to
    /// undeclared names fails here. Only ContactCustomFieldModel adds storage for such members.
    /// </summary>
    public class ContactInsertUpdateModel : DynamicObject
    {
        [JsonProperty("contactNum")]
        public string contactNum { get; set; }
        [JsonProperty("lastname")]
        public string lastname { get; set; }
        [JsonProperty("firstname")]
        public string firstname { get; set; }
        [JsonProperty("contactClass")]
        public string contactClass { get; set; }
        [JsonProperty("city")]
        public string city { get; set; }
        [JsonProperty("state")]
        public string state { get; set; }
        [JsonProperty("zip")]
        public string zip { get; set; }
        [JsonProperty("email")]
        public string email { get; set; }
        [JsonProperty("dayphone")]
        public string dayphone { get; set; }
        [JsonProperty("evephone")]
        public string evephone { get; set; }
        [JsonProperty("faxphone")]
        public string faxphone { get; set; }
        [JsonProperty("cellphone")]
        public string cellphone { get; set; }
        [JsonProperty("attorney")]
        public string attorney { get; set; }
        [JsonProperty("dear")]
        public string dear { get; set; }
        [JsonProperty("referredBy")]
        public string referredBy { get; set; }
        [JsonProperty("addrLabel1")]
        public string addrLabel1 { get; set; }
        [JsonProperty("addrLabel2")]
        public string addrLabel2 { get; set; }
        [JsonProperty("addrLabel3")]
        public string addrLabel3 { get; set; }
        [JsonProperty("addrLabel4")]
        public string addrLabel4 { get; set; }
        /// <summary>
        /// Without JsonProperty, Newtonsoft.Json uses the property name itself, which follows the
        /// same spelling as the attributed properties.
        /// </summary>
        public string access { get; set; }
        public bool? privateAccess { get; set; }
        public bool? active { get; set; }
        [JsonProperty("open")]
        public DateTime? open { get; set; }

        public ContactInsertUpdateModel()
        {
        }

        /// <summary>
        /// Copies the same 23 fields as the ContactModel constructor in the opposite direction. A
        /// field added to the editable set must appear in both constructors to survive a round
        /// trip.
        /// </summary>
        public ContactInsertUpdateModel(ContactModel contactModel)
        {
            contactNum = contactModel.contactNum;
            lastname = contactModel.lastname;
            firstname = contactModel.firstname;
            contactClass = contactModel.contactClass;
            city = contactModel.city;
            state = contactModel.state;
            zip = contactModel.zip;
            email = contactModel.email;
            dayphone = contactModel.dayphone;
            evephone = contactModel.evephone;
            faxphone = contactModel.faxphone;
            cellphone = contactModel.cellphone;
            attorney = contactModel.attorney;
            dear = contactModel.dear;
            referredBy = contactModel.referredBy;
            addrLabel1 = contactModel.addrLabel1;
            addrLabel2 = contactModel.addrLabel2;
            addrLabel3 = contactModel.addrLabel3;
            addrLabel4 = contactModel.addrLabel4;
            access = contactModel.access;
            privateAccess = contactModel.privateAccess;
            active = contactModel.active;
            open = contactModel.open;
        }
    }
}
