/*
 * Groups the library's enumerations as nested types of one class, so callers write
 * Enums.UserRoles, Enums.TenancyType and so on.
 */
namespace LorraTia.HotDocsAdvance.Library
{
    public class Enums
    {
        /// <summary>
        /// Members here are numbered from 1, so 0 matches no member, and a property of this type
        /// that was never set holds 0.
        /// </summary>
        public enum UserRoles
        {
            SiteAdministrator = 1,
            ContentAdministrator = 2,
            Author = 3
        }

        public enum TenancyType
        {
            Subscription = 1,
            Trial = 2,
            Internal = 3,
            Other = 4
        }

        /// <summary>
        /// No explicit values are given, so CreateProvision is 0, GetAllProvision is 1 and
        /// GetProvision is 2.
        /// </summary>
        public enum AzureFunctionName
        {
            CreateProvision,
            GetAllProvision,
            GetProvision
        }

        public enum ProvisioningRegions
        {
            Default = 1,
            EU = 2,
            US = 3
        }

        public enum AnswerTypes
        {
            Text = 1,
            Number = 2,
            Date = 3,
            TrueFalse = 4,
            MultipleChoice = 5,
            TextList = 6,
            TrueFalseList = 7,
            DateList = 8,
            NumberList = 9,
        }

        /// <summary>
        /// The numbering diverges from AnswerTypes at 5: here 5 is MultiSelectVarType and 6 is
        /// SingleSelectVarType, while in AnswerTypes 5 is MultipleChoice.
        /// </summary>
        public enum AnswerTypes_VarDataFromAPI
        {
            TextVarType = 1,
            NumberVarType = 2,
            DateVarType = 3,
            TrueFalseVarType = 4,
            MultiSelectVarType = 5,
            SingleSelectVarType = 6
        }

        public enum Client
        {
            ZalsaLix = 1,
            AmicusAttorney = 2
        }

        public enum OrderByDirection
        {
            Ascending = 1,
            Descending = 2
        }
    }
}
