/*
 * Gives each contact model property name as a compile-time string constant; nameof keeps every
 * constant's text equal to its property's name, so removing or renaming a property breaks the
 * build here rather than leaving a stale string. For example, contactNum holds the text
 * "contactNum".
 */
namespace LorraTia.Domain.Contact.Model
{
    /// <summary>The contact model's property names, as the keys of the contact model map.</summary>
    public static class ContactFields
    {
        /// <summary>
        /// DomainCommon looks this name up in the contact model map as the literal "uid" when
        /// isNumericType is set, so renaming the property also changes this constant but not that
        /// literal lookup.
        /// </summary>
        public const string uid = nameof(ContactModel.uid);
        public const string pk = nameof(ContactModel.pk);
        public const string lastname = nameof(ContactModel.lastname);
        public const string firstname = nameof(ContactModel.firstname);
        /// <summary>
        /// DomainCommon uses the literal "contactNum" for the same map lookup when matching by
        /// contact number, so this constant and that lookup must keep the same text.
        /// </summary>
        public const string contactNum = nameof(ContactModel.contactNum);
        public const string open = nameof(ContactModel.open);
        public const string contactClass = nameof(ContactModel.contactClass);
        public const string addrLabel1 = nameof(ContactModel.addrLabel1);
        public const string addrLabel2 = nameof(ContactModel.addrLabel2);
        public const string addrLabel3 = nameof(ContactModel.addrLabel3);
        public const string addrLabel4 = nameof(ContactModel.addrLabel4);
        public const string city = nameof(ContactModel.city);
        public const string state = nameof(ContactModel.state);
        public const string zip = nameof(ContactModel.zip);
        public const string email = nameof(ContactModel.email);
        public const string dayphone = nameof(ContactModel.dayphone);
        public const string evephone = nameof(ContactModel.evephone);
        public const string faxphone = nameof(ContactModel.faxphone);
        public const string cellphone = nameof(ContactModel.cellphone);
        public const string attorney = nameof(ContactModel.attorney);
        public const string vendorRec = nameof(ContactModel.vendorRec);
        public const string timeStamp = nameof(ContactModel.timeStamp);
        public const string dear = nameof(ContactModel.dear);
        public const string referredBy = nameof(ContactModel.referredBy);
        public const string entry = nameof(ContactModel.entry);
        public const string rateLevel = nameof(ContactModel.rateLevel);
        public const string sendReminder = nameof(ContactModel.sendReminder);
        public const string appOperator = nameof(ContactModel.appOperator);
        public const string access = nameof(ContactModel.access);
        public const string privateAccess = nameof(ContactModel.privateAccess);
        public const string active = nameof(ContactModel.active);
        public const string cpShare = nameof(ContactModel.cpShare);
        public const string calcFirstNameLastName = nameof(ContactModel.calcFirstNameLastName);
        public const string calcLastNameFirstName = nameof(ContactModel.calcLastNameFirstName);
        public const string calcTimeStampUTC = nameof(ContactModel.calcTimeStampUTC);
    }
}
