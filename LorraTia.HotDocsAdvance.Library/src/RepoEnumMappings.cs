/*
 * Turns an enum value into the exact text the web API expects. MapHotDocsValue compares the
 * value's runtime type against six enum types in turn, then switches on the value. A value with no
 * case, or an enum of any other type, falls through to its plain ToString() name.
 */
using System;

namespace LorraTia.HotDocsAdvance.Library
{
    internal static class RepoEnumMappings
    {
        /// <summary>
        /// A null argument throws at enums.GetType(). The type test is exact equality, so only
        /// these six enum types get mapped text.
        /// </summary>
        internal static string MapHotDocsValue(Enum enums)
        {
            if (enums.GetType() == typeof(Enums.UserRoles))
            {
                switch (enums)
                {
                    // Both role cases return the member name unchanged, which is the same text
                    // ToString() would give.
                    case Enums.UserRoles.SiteAdministrator:
                        return "SiteAdministrator";
                    case Enums.UserRoles.Author:
                        return "Author";
                }
            }
            else if (enums.GetType() == typeof(Enums.AnswerTypes))
            {
                switch (enums)
                {
                    // Answer types use camelCase text: TrueFalse becomes "trueFalse" and
                    // MultipleChoice becomes "multipleChoice".
                    case Enums.AnswerTypes.Text:
                        return "text";
                    case Enums.AnswerTypes.Number:
                        return "number";
                    case Enums.AnswerTypes.Date:
                        return "date";
                    case Enums.AnswerTypes.TrueFalse:
                        return "trueFalse";
                    case Enums.AnswerTypes.MultipleChoice:
                        return "multipleChoice";
                    case Enums.AnswerTypes.TextList:
                        return "textList";
                    case Enums.AnswerTypes.TrueFalseList:
                        return "trueFalseList";
                    case Enums.AnswerTypes.DateList:
                        return "dateList";
                    case Enums.AnswerTypes.NumberList:
                        return "numberList";
                }
            }
            else if (enums.GetType() == typeof(Enums.AnswerTypes_VarDataFromAPI))
            {
                switch (enums)
                {
                    // These names keep their VarType suffix, so SingleSelectVarType gives
                    // "singleSelectVarType".
                    case Enums.AnswerTypes_VarDataFromAPI.TextVarType:
                        return "textVarType";
                    case Enums.AnswerTypes_VarDataFromAPI.NumberVarType:
                        return "numberVarType";
                    case Enums.AnswerTypes_VarDataFromAPI.DateVarType:
                        return "dateVarType";
                    case Enums.AnswerTypes_VarDataFromAPI.TrueFalseVarType:
                        return "trueFalseVarType";
                    case Enums.AnswerTypes_VarDataFromAPI.MultiSelectVarType:
                        return "multiSelectVarType";
                    case Enums.AnswerTypes_VarDataFromAPI.SingleSelectVarType:
                        return "singleSelectVarType";
                }
            }
            else if (enums.GetType() == typeof(Enums.OrderByDirection))
            {
                switch (enums)
                {
                    case Enums.OrderByDirection.Ascending:
                        return "Ascending";
                    case Enums.OrderByDirection.Descending:
                        return "Descending";

                }
            }
            else if (enums.GetType() == typeof(Enums.ProvisioningRegions))
            {
                switch (enums)
                {
                    // Region members do not map to their own names: EU gives "NorthEurope" and US
                    // gives "CentralUS", while Default stays "Default".
                    case Enums.ProvisioningRegions.Default:
                        return "Default";
                    case Enums.ProvisioningRegions.EU:
                        return "NorthEurope";
                    case Enums.ProvisioningRegions.US:
                        return "CentralUS";

                }
            }
            else if (enums.GetType() == typeof(Enums.TenancyType))
            {
                switch (enums)
                {
                    // Each tenancy type maps to its own member name.
                    case Enums.TenancyType.Subscription:
                        return "Subscription";
                    case Enums.TenancyType.Trial:
                        return "Trial";
                    case Enums.TenancyType.Internal:
                        return "Internal";
                    case Enums.TenancyType.Other:
                        return "Other";

                }
            }

            // Reached for unlisted enum types and for values with no case. An AnswerTypes value
            // cast from a number outside the listed members gives that number as text.
            return enums.ToString();
        }
    }
}
