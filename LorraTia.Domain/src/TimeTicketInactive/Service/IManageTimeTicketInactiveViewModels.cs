/*
 * Declares a single query returning the list of TimeTicketInactive view models for a
 * UserViewModel.
 */
using System.Collections.Generic;
using LorraTia.Domain.TimeTicketInactive.Model;
using LorraTia.Domain.User.Model;

namespace LorraTia.Domain.TimeTicketInactive.Service
{
    public interface IManageTimeTicketInactiveViewModels
    {
        List<TimeTicketInactiveViewModel> GetTimeTicketInactiveViewModel(UserViewModel uvm);
    }
}
