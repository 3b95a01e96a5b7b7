using LorraTia.Domain.LawEmail.Model;
using LorraTia.Domain.User.Model;
using System.Collections.Generic;
using LorraTia.Common.Models;

namespace LorraTia.Domain.LawEmail.Service
{
    /*
        Using interfaces with your services: https://stackoverflow.com/questions/515378/what-is-the-proper-use-of-an-interface
        The use of an interface in your service is similar to a base class as well. 
        The service can now require the interface, and take advantage of type safety at run-time. 
    */
    public interface IManageLawEmailViewModels
    {
        /// <summary>
        /// Paged list; the case and contact lookups below take no Paging.
        /// </summary>
        List<LawEmailViewModel> GetLawEmailViewModel(UserViewModel uvm, Paging paging);

        /// <summary>
        /// Returns a list, since a case number can match more than one e-mail.
        /// </summary>
        List<LawEmailViewModel> GetLawEmailViewModelByCaseNum(UserViewModel uvm, string caseNum);

        /// <summary>
        /// Returns a list, since a contact number can match more than one e-mail.
        /// </summary>
        List<LawEmailViewModel> GetLawEmailViewModelByContactNum(UserViewModel uvm, string contactNum);

        /// <summary>
        /// The uid is a string here, unlike the long uids of the data-dictionary lookups.
        /// </summary>
        LawEmailViewModel GetLawEmailViewModelByUid(UserViewModel uvm, string uid);

        /// <summary>
        /// Builds a new view model with default values for the user.
        /// </summary>
        LawEmailViewModel CreateDefaultLawEmailViewModel(UserViewModel uvm);

    }
}
