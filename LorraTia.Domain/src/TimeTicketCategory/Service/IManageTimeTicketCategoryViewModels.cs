/*
 * Declares a single query that returns the list of time ticket category view models for a
 * UserViewModel.
 */
using System.Collections.Generic;
using LorraTia.Domain.TimeTicketCategory.Model;
using LorraTia.Domain.User.Model;

namespace LorraTia.Domain.TimeTicketCategory.Service
{
    public interface IManageTimeTicketCategoryViewModels
    {
        List<TimeTicketCategoryViewModel> GetTimeTicketCategoryViewModel(UserViewModel uvm);
    }
}
