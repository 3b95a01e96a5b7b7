/*
 * Declares one lookup that returns a LawDictViewModel list for the user and takes no paging.
 */
using LorraTia.Domain.LawDict.Model;
using System.Collections.Generic;
using LorraTia.Domain.User.Model;

namespace LorraTia.Domain.LawDict.Service
{
    public interface IManageLawDictViewModels
    {
        List<LawDictViewModel> GetLawDictViewModel(UserViewModel uvm);
    }
}
