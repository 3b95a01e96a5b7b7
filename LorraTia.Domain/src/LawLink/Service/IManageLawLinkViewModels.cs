using LorraTia.Domain.LawLink.Model;
using LorraTia.Domain.User.Model;
using System.Collections.Generic;

namespace LorraTia.Domain.LawLink.Service
{
    /*
        Using interfaces with your services: https://stackoverflow.com/questions/515378/what-is-the-proper-use-of-an-interface
        The use of an interface in your service is similar to a base class as well. 
        The service can now require the interface, and take advantage of type safety at run-time. 
    */
    public interface IManageLawLinkViewModels
    {
        /// <summary>
        /// Link view models for the user, unpaged.
        /// </summary>
        List<LawLinkViewModel> GetLawLinkViewModel(UserViewModel uvm);

        /// <summary>
        /// LinkId is a string key, not a uid.
        /// </summary>
        LawLinkViewModel GetLawLinkViewModelByLinkId(UserViewModel uvm, string LinkId);
    }
}
