/*
 * Contract that returns the list of activity code view models for a given user view model.
 */
using LorraTia.Domain.ActivityCode.Model;
using LorraTia.Domain.User.Model;
using System.Collections.Generic;

namespace LorraTia.Domain.ActivityCode.Service
{
    public interface IManageActivityCodeViewModels
    {
        List<ActivityCodeViewModel> GetActivityCodeViewModel(UserViewModel uvm);
    }
}
