/*
 * Declares the typed ContactViewModel lookups, each scoped by the caller's UserViewModel. Each
 * returns a list, even the search by a single contact id.
 */
using LorraTia.Common.Models;
using LorraTia.Domain.Contact.Model;
using LorraTia.Domain.User.Model;
using System.Collections.Generic;

namespace LorraTia.Domain.Contact.Service
{
    public interface IManageContactViewModels
    {
        List<ContactViewModel> GetContactViewModel(UserViewModel uvm, Paging paging);
        List<ContactViewModel> GetContactViewModelByName(UserViewModel uvm, string name);
        List<ContactViewModel> GetContactViewModelByContactId(UserViewModel uvm, string Contactid);
        List<ContactViewModel> GetContactViewModelByMatterUID(UserViewModel uvm, string matterUID, Paging paging);
        /// <summary>
        /// Has the same parameters as the matter lookup above, plus a link type string between the
        /// matter uid and the paging.
        /// </summary>
        List<ContactViewModel> GetContactViewModelByMatterUIDAndLinkType(UserViewModel uvm, string matterUID, string linkType, Paging paging);
    }
}
