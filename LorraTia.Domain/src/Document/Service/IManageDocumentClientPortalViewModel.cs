/*
 * Declares document lookups that return rows as string-keyed dictionaries, each scoped by the
 * caller's UserViewModel. The three paged lookups have identical parameters and differ only by
 * name.
 */
using LorraTia.Domain.User.Model;
using LorraTia.Common.Models;
using System.Collections.Generic;

namespace LorraTia.Domain.Document.Service
{
    public interface IManageDocumentClientPortalViewModel
    {
        List<Dictionary<string, string>> GetDocumentClientPortalViewModel(UserViewModel uvm, Paging paging);
        List<Dictionary<string, string>> GetDocumentClientPortalViewModelwPaging(UserViewModel uvm, Paging paging);
        List<Dictionary<string, string>> GetDocumentClientPortalViewModelwMultiTablePaging(UserViewModel uvm, Paging paging);

        /// <summary>
        /// Takes a contact uid and no paging, unlike the other members.
        /// </summary>
        List<Dictionary<string, string>> GetDocumentUCPVMByContactUidAndCpShare(UserViewModel uvm, string contactUid);

        List<Dictionary<string, string>> GetDocumentClientPortalViewModelwBillingDocPath(UserViewModel uvm, Paging paging);

    }
}
