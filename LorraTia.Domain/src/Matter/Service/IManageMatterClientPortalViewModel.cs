/*
 * Declares client-portal matter queries that return untyped string-keyed dictionaries. Five of the
 * six take a JSResponse typed to match their result.
 */
using LorraTia.Domain.User.Model;
using System.Collections.Generic;
using LorraTia.Common.Models;

namespace LorraTia.Domain.Matter.Service
{
    public interface IManageMatterClientPortalViewModel
    {
        List<Dictionary<string, string>> GetMatterClientPortalViewModel(UserViewModel uvm,
            Paging paging, JSResponse<List<Dictionary<string, string>>> jsr);

        List<Dictionary<string, string>> GetMatterUCPVMByContactUidAndCpShare(UserViewModel uvm, string contactUid,
            JSResponse<List<Dictionary<string, string>>> jsr);

        /// <summary>
        /// Single-matter lookups return one dictionary instead of a list. This one is keyed on the
        /// matter uid, and the next two on a case number.
        /// </summary>
        Dictionary<string, string> GetMatterClientPortalViewModelByUid(UserViewModel uvm,
            string matterUid,
            JSResponse<Dictionary<string, string>> jsr);

        Dictionary<string, string> GetMatterClientPortalViewModelByCasenum(UserViewModel uvm,
            string casenum,
            JSResponse<Dictionary<string, string>> jsr);

        /// <summary>
        /// Takes the same arguments as the case-number lookup above but is a separate entry point.
        /// </summary>
        Dictionary<string, string> GetMatterClientPortalViewModelByCasenum_NoRestrictions(UserViewModel uvm,
            string casenum,
            JSResponse<Dictionary<string, string>> jsr);

        /// <summary>
        /// The only member here without a JSResponse parameter.
        /// </summary>
        List<Dictionary<string, string>> GetMatterClientPortalViewModelwMatterExt(UserViewModel uvm,
            Paging paging);
    }
}
