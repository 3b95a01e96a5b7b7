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
    public interface IManageMatterViewModelsV3
    {
        /// <summary>
        /// V3 paged list whose items are MatterWithMatterExtViewModel.
        /// </summary>
        List<MatterWithMatterExtViewModel> GetMatterViewModelV3(UserViewModel uvm, Paging paging);

        /// <summary>
        /// Single V3 view model found by its string uid.
        /// </summary>
        MatterViewModel GetMatterViewModelByUIDV3(UserViewModel uvm, string uid);

        /// <summary>
        /// Returns a list, so a case number can match more than one matter.
        /// </summary>
        List<MatterViewModel> GetMatterViewModelByCaseNumV3(UserViewModel uvm, string caseNum);

        /// <summary>
        /// V3 name search, limited by Paging.
        /// </summary>
        List<MatterViewModel> GetMatterViewModelByNameV3(UserViewModel uvm, string name, Paging paging);

        /// <summary>
        /// Unpaged V3 search that takes both a name and a case number.
        /// </summary>
        List<MatterViewModel> GetMatterViewModelByNameAndCaseNumV3(UserViewModel uvm, string name, string caseNum);

        /// <summary>
        /// V3 matters for a contact uid, limited by Paging.
        /// </summary>
        List<MatterViewModel> GetMatterViewModelByContactUIDV3(UserViewModel uvm, string contactUID, Paging paging);
    }
}
