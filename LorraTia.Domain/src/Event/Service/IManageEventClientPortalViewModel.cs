/*
 * Declares event lookups that return string-keyed dictionary rows. The paged lookup's JSResponse
 * defaults to null, and the other lookup takes a contact uid without paging.
 */
using LorraTia.Domain.User.Model;
using LorraTia.Common.Models;
using System.Collections.Generic;

namespace LorraTia.Domain.Event.Service
{
    public interface IManageEventClientPortalViewModel
    {
        List<Dictionary<string, string>> GetEventClientPortalViewModelwMultiTablePaging(UserViewModel uvm, Paging paging, JSResponse<List<Dictionary<string, string>>> jsr = null);
        List<Dictionary<string, string>> GetEventUCPVMByContactUidAndCpShare(UserViewModel uvm, string contactUid);

    }
}
