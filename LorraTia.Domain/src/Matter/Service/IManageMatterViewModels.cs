using LorraTia.Domain.Matter.Model;
using LorraTia.Domain.User.Model;
using System.Collections.Generic;
using LorraTia.Common.Models;

namespace LorraTia.Domain.Matter.Service
{
    /*
        Using interfaces with your services: https://stackoverflow.com/questions/515378/what-is-the-proper-use-of-an-interface
        The use of an interface in your service is similar to a base class as well. 
        The service can now require the interface, and take advantage of type safety at run-time. 
    */
    public interface IManageMatterViewModels
    {
        /// <summary>
        /// Paged list whose items are MatterWithMatterExtViewModel, not MatterViewModel.
        /// </summary>
        List<MatterWithMatterExtViewModel> GetMatterViewModel(UserViewModel uvm, Paging paging);

        /// <summary>
        /// Single view model found by its string uid.
        /// </summary>
        MatterViewModel GetMatterViewModelByUID(UserViewModel uvm, string uid);

        /// <summary>
        /// Returns a list, so a case number can match more than one matter.
        /// </summary>
        List<MatterViewModel> GetMatterViewModelByCaseNum(UserViewModel uvm, string caseNum);

        /// <summary>
        /// Name search, limited by Paging.
        /// </summary>
        List<MatterViewModel> GetMatterViewModelByName(UserViewModel uvm, string name, Paging paging);

        /// <summary>
        /// Unpaged search that takes both a name and a case number.
        /// </summary>
        List<MatterViewModel> GetMatterViewModelByNameAndCaseNum(UserViewModel uvm, string name, string caseNum);

        /// <summary>
        /// Matters for a contact uid, limited by Paging.
        /// </summary>
        List<MatterViewModel> GetMatterViewModelByContactUID(UserViewModel uvm, string contactUID, Paging paging);
    }
}
