/*
 * Declares the enumerations shared across the program: item change kinds, conflict handling,
 * importance, free/busy states, meeting responses, sensitivity, phone, email and physical-address
 * slots, ethical-wall mode and client access errors. Every enum except EthicalWallMode numbers its
 * members from 0 in declaration order. Inserting or reordering members therefore shifts the values
 * of later ones wherever they are stored or cast. AbEmailAddressKey and AbPhysicalAddressKey are
 * internal to the assembly.
 */
namespace TeltaLix
{
    public enum AbChangeType
    {
        Create,
        Update,
        Delete,
        ReadFlagChange
    }

    public enum AbConflictResolutionMode
    {
        NeverOverwrite,
        AutoResolve,
        AlwaysOverwrite
    }

    internal enum AbEmailAddressKey
    {
        EmailAddress1,
        EmailAddress2,
        EmailAddress3
    }

    public enum AbImportance
    {
        Low,
        Normal,
        High
    }

    public enum AbLegacyFreeBusyStatus
    {
        Free,
        Tentative,
        Busy,
        OOF,
        WorkingElsewhere,
        NoData
    }

    public enum AbMeetingResponseType
    {
        Unknown,
        Organizer,
        Tentative,
        Accept,
        Decline,
        NoResponseReceived
    }

    public enum AbPhoneNumberKey
    {
        AssistantPhone,
        BusinessFax,
        BusinessPhone,
        BusinessPhone2,
        Callback,
        CarPhone,
        CompanyMainPhone,
        HomeFax,
        HomePhone,
        HomePhone2,
        Isdn,
        MobilePhone,
        OtherFax,
        OtherTelephone,
        Pager,
        PrimaryPhone,
        RadioPhone,
        Telex,
        TtyTddPhone
    }

    internal enum AbPhysicalAddressKey
    {
        Business,
        Home,
        Other
    }

    public enum AbSensitivity
    {
        Normal,
        Personal,
        Private,
        Confidential
    }

    public enum EthicalWallMode
    {
        /// <summary>
        /// Numbering starts at 1, so default(EthicalWallMode), which is 0, matches neither member.
        /// </summary>
        Mandatory = 1,
        Optional = 2
    }

    public enum ExchangeClientAccessError
    {
        ok,
        authorization,
        other
    }
}
