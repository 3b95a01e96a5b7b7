/*
 * Declares typed DocumentViewModel lookups and the creation of a default view model for the user.
 */
using LorraTia.Common.Models;
using LorraTia.Domain.Document.Model;
using LorraTia.Domain.User.Model;
using System.Collections.Generic;

namespace LorraTia.Domain.Document.Service
{
    public interface IManageDocumentViewModels
    {
        List<DocumentViewModel> GetDocumentViewModel(UserViewModel uvm, Paging paging);
        /// <summary>
        /// Its single search string is named who.
        /// </summary>
        List<DocumentViewModel> GetDocumentViewModelByDocName(UserViewModel uvm, string who);
        /// <summary>
        /// The date bounds are strings, and no paging is taken.
        /// </summary>
        List<DocumentViewModel> GetDocumentsByDate(UserViewModel uvm, string fromDate, string toDate);
        DocumentViewModel GetDocumentViewModelByUid(UserViewModel uvm, string uid);

        DocumentViewModel CreateDefaultDocumentViewModel(UserViewModel uvm);
    }
}
