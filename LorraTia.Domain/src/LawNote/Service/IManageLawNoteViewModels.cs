using LorraTia.Domain.LawNote.Model;
using LorraTia.Domain.User.Model;
using System.Collections.Generic;
using LorraTia.Common.Models;

namespace LorraTia.Domain.LawNote.Service
{
    /*
        Using interfaces with your services: https://stackoverflow.com/questions/515378/what-is-the-proper-use-of-an-interface
        The use of an interface in your service is similar to a base class as well. 
        The service can now require the interface, and take advantage of type safety at run-time. 
    */
    public interface IManageLawNoteViewModels
    {
        /// <summary>
        /// Paged list of note view models.
        /// </summary>
        List<LawNoteViewModel> GetLawNoteViewModel(UserViewModel uvm, Paging paging);

        /// <summary>
        /// Unpaged list filtered by a string type.
        /// </summary>
        List<LawNoteViewModel> GetLawNoteViewModelByType(UserViewModel uvm, string type);

        /// <summary>
        /// Single note view model found by its string uid.
        /// </summary>
        LawNoteViewModel GetLawNoteViewModelByUid(UserViewModel uvm, string uid);

        /// <summary>
        /// Builds a new view model with default values.
        /// </summary>
        LawNoteViewModel CreateDefaultLawNoteViewModel(UserViewModel uvm);
    }
}
