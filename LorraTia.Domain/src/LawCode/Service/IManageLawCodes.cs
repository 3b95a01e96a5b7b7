/*
 * Declares typed LawCode reads, default creation and deletion, each taking the caller's
 * UserViewModel. No save member is declared.
 */
using LorraTia.Common.Models;
using LorraTia.Domain.LawCode.Model;
using LorraTia.Domain.User.Model;
using System.Collections.Generic;

namespace LorraTia.Domain.LawCode.Service
{
    public interface IManageLawCodes
    {
        List<LawCodeModel> GetLawCodes(UserViewModel uvm, Paging paging);
        List<LawCodeModel> GetLawCodesByCodeType(UserViewModel uvm, string codeType);
        LawCodeModel GetLawCodeByUid(UserViewModel uvm, string uid);
        /// <summary>
        /// Returns a single model for a code type and code pair, unlike the list returned by
        /// GetLawCodesByCodeType.
        /// </summary>
        LawCodeModel GetLawCodeByCodeTypeAndCode(UserViewModel uvm, string codeType, string code);

        LawCodeModel CreateDefaultLawCode(UserViewModel uvm);

        bool DeleteLawCode(UserViewModel uvm, string uid);
    }
}
