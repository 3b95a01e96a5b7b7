/*
 * Declares client-portal note queries that return untyped string-to-string dictionaries, each
 * scoped by the caller's UserViewModel.
 */
using LorraTia.Domain.User.Model;
using System.Collections.Generic;
using LorraTia.Common.Models;

namespace LorraTia.Domain.LawNote.Service
{
    public interface IManageLawNoteClientPortalViewModel
    {
        List<Dictionary<string, string>> GetLawNoteClientPortalViewModelwMultiTablePaging(UserViewModel uvm, Paging paging);

        /// <summary>
        /// The NOTE and PHONE variants take the same arguments as the general paged query.
        /// </summary>
        List<Dictionary<string, string>> GetLawNoteNOTEClientPortalViewModelwMultiTablePaging(UserViewModel uvm, Paging paging);

        List<Dictionary<string, string>> GetLawNotePHONEClientPortalViewModelwMultiTablePaging(UserViewModel uvm, Paging paging);

        /// <summary>
        /// This query takes no Paging and filters by a contact uid string.
        /// </summary>
        List<Dictionary<string, string>> GetLawNoteUCPVMByContactUidAndCpShare(UserViewModel uvm, string contactUid);
    }
}
