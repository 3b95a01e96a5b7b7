/*
 * Declares the V3 client-portal matter queries. Each member of the non-V3 interface appears here
 * with a V3 suffix, and GetEventUidsV3 is added. Multi-row calls return lists of string-keyed
 * dictionaries, and uid or case-number lookups return a single dictionary.
 */
using LorraTia.Domain.User.Model;
using System.Collections.Generic;
using LorraTia.Common.Models;

namespace LorraTia.Domain.Matter.Service
{
    public interface IManageMatterClientPortalViewModelV3
    {
        List<Dictionary<string, string>> GetMatterClientPortalViewModelV3(UserViewModel uvm,
            Paging paging, JSResponse<List<Dictionary<string, string>>> jsr);

        /// <summary>
        /// Takes a contact uid string and no Paging argument.
        /// </summary>
        List<Dictionary<string, string>> GetMatterUCPVMByContactUidAndCpShareV3(UserViewModel uvm, string contactUid,
            JSResponse<List<Dictionary<string, string>>> jsr);

        Dictionary<string, string> GetMatterClientPortalViewModelByUidV3(UserViewModel uvm,
            string matterUid,
            JSResponse<Dictionary<string, string>> jsr);

        Dictionary<string, string> GetMatterClientPortalViewModelByCasenumV3(UserViewModel uvm,
            string casenum,
            JSResponse<Dictionary<string, string>> jsr);

        /// <summary>
        /// Same parameters as the V3 case-number lookup, but neither the user's query restrictions
        /// nor the ethical wall are applied.
        /// </summary>
        Dictionary<string, string> GetMatterClientPortalViewModelByCasenum_NoRestrictionsV3(UserViewModel uvm,
            string casenum,
            JSResponse<Dictionary<string, string>> jsr);

        /// <summary>
        /// Like its non-V3 counterpart, it has no JSResponse parameter.
        /// </summary>
        List<Dictionary<string, string>> GetMatterClientPortalViewModelwMatterExtV3(UserViewModel uvm,
            Paging paging);

        /// <summary>
        /// jsr defaults to null, so callers can omit it. Implementations must therefore cope with a
        /// null response object.
        /// </summary>
        List<Dictionary<string, string>> GetEventUidsV3(UserViewModel uvm,
            Paging paging, JSResponse<List<Dictionary<string, string>>> jsr = null);
    }
}
