/*
 * Declares a single lookup that returns a LawCourtViewModel list for the user, without paging.
 */
using LorraTia.Domain.LawCourt.Model;
using System.Collections.Generic;
using LorraTia.Domain.User.Model;

namespace LorraTia.Domain.LawCourt.Service
{
    public interface IManageLawCourtViewModels
    {
        List<LawCourtViewModel> GetLawCourtViewModel(UserViewModel uvm);
    }
}
