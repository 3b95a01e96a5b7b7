/*
 * Declares the V3 event lookups, each returning rows as string-keyed dictionaries and taking the
 * caller's UserViewModel.
 */
using LorraTia.Common.Models;
using LorraTia.Domain.User.Model;
using System.Collections.Generic;

namespace LorraTia.Domain.Event.Service
{
    public interface IManageEventClientPortalViewModelV3
    {
        List<Dictionary<string, string>> GetEventClientPortalViewModelwMultiTablePagingV3(UserViewModel uvm, Paging paging, JSResponse<List<Dictionary<string, string>>> jsr = null);
        List<Dictionary<string, string>> GetEventUCPVMByContactUidAndCpShareV3(UserViewModel uvm, string contactUid);

        /// <summary>
        /// Has the same parameters as the paged lookup above, including the JSResponse that
        /// defaults to null.
        /// </summary>
        List<Dictionary<string, string>> GetEventUidsV3(UserViewModel uvm, Paging paging, JSResponse<List<Dictionary<string, string>>> jsr = null);

    }
}
