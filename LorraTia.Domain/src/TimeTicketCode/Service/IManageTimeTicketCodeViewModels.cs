/*
 * Declares a single query returning the list of time ticket code view models for a UserViewModel.
 */
using System.Collections.Generic;
using LorraTia.Domain.TimeTicketCode.Model;
using LorraTia.Domain.User.Model;

namespace LorraTia.Domain.TimeTicketCode.Service
{
    public interface IManageTimeTicketCodeViewModels
    {
        List<TimeTicketCodeViewModel> GetTimeTicketCodeViewModel(UserViewModel uvm);
    }
}
