/*
 * Declares reads of TimeKeeperViewModel lists for a user: all of them, by name, or by timekeeper
 * initials. Each returns a list, so several matches can come back.
 */
using LorraTia.Domain.TimeKeeper.Model;
using LorraTia.Domain.User.Model;
using System.Collections.Generic;

namespace LorraTia.Domain.TimeKeeper.Service
{
    public interface IManageTimeKeeperViewModels
    {
        List<TimeKeeperViewModel> GetTimeKeeperViewModel(UserViewModel uvm);
        List<TimeKeeperViewModel> GetTimeKeeperViewModelByName(UserViewModel uvm, string name);
        List<TimeKeeperViewModel> GetTimeKeeperViewModelByTimeKeeperInitials(UserViewModel uvm, string TimeKeeperInitials);
    }
}
