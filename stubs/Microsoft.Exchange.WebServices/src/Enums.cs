// Stand-in for the Exchange Web Services managed API: enumerations the sync service uses.
namespace Microsoft.Exchange.WebServices.Data
{
    /// <summary>
    /// Only two of the library's versions appear. The 2010 releases and plain Exchange2013 are
    /// absent, so Exchange2013_SP1 has a different underlying value than in the real enum.
    /// </summary>
    public enum ExchangeVersion { Exchange2007_SP1, Exchange2013_SP1 }
    public enum WellKnownFolderName { Calendar, Contacts, Tasks }
    public enum BasePropertySet { IdOnly, FirstClassProperties }
    public enum BodyType { Text }
    public enum MapiPropertyType { Binary, String, SystemTime }
    public enum DefaultExtendedPropertySet { Meeting, Appointment, Common }
    public enum DeleteMode { HardDelete, MoveToDeletedItems }
    public enum ConflictResolutionMode { NeverOverwrite, AutoResolve, AlwaysOverwrite }
    public enum SendInvitationsMode { SendToNone }
    public enum SendInvitationsOrCancellationsMode { SendToNone }
    public enum SyncFolderItemsScope { NormalItems }
    public enum ChangeType { Create, Update, Delete }
    public enum ContainmentMode { FullString, Substring }
    public enum ComparisonMode { Exact }
    public enum LogicalOperator { And, Or }
    public enum EmailAddressKey { EmailAddress1, EmailAddress2, EmailAddress3 }
    public enum PhysicalAddressKey { Business, Home, Other }
    public enum Importance { Low, Normal, High }
    public enum Sensitivity { Normal, Personal, Private, Confidential }
    public enum LegacyFreeBusyStatus { Free, Tentative, Busy, OOF, WorkingElsewhere, NoData }
    public enum MeetingResponseType { Unknown, Organizer, Tentative, Accept, Decline, NoResponseReceived }
    public enum PhoneNumberKey
    {
        AssistantPhone, BusinessFax, BusinessPhone, BusinessPhone2, Callback, CarPhone, CompanyMainPhone, HomeFax, HomePhone,
        HomePhone2, Isdn, MobilePhone, OtherFax, OtherTelephone, Pager, PrimaryPhone, RadioPhone, Telex, TtyTddPhone
    }
    public enum ServiceError
    {
        ErrorAccessDenied, ErrorAccountDisabled, ErrorInvalidPropertyRequest, ErrorInvalidSyncStateData,
        ErrorItemNotFound, ErrorNonExistentMailbox, ErrorPropertyValidationFailure, ErrorServerBusy
    }
}
