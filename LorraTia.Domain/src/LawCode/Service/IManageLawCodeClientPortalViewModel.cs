/*
 * Declares law code lookups that return rows as string-keyed dictionaries. Paging is written with
 * its global qualifier because LorraTia.Common.Models is not imported here.
 */
using LorraTia.Domain.User.Model;
using System.Collections.Generic;

namespace LorraTia.Domain.LawCode.Service
{
    public interface IManageLawCodeClientPortalViewModel
    {
        List<Dictionary<string, string>> GetLawCodeViewModel(UserViewModel uvm, global::LorraTia.Common.Models.Paging paging);

        List<Dictionary<string, string>> GetLawCodeViewModelByCodeType(UserViewModel uvm, string codeType);

        /// <summary>
        /// An overload that accepts several code types at once as a list.
        /// </summary>
        List<Dictionary<string, string>> GetLawCodeViewModelByCodeType(UserViewModel uvm, List<string>codeType);
        Dictionary<string, string> GetLawCodeViewModelByCodeTypeAndCode(UserViewModel uvm, string codeType, string code);
    }
}
