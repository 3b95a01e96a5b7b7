/*
 * Declares TimeTicketViewModel reads: all of them, by matter or client number, or by a long uid.
 * It also declares ProcessTimeTicketViewModelBusRules, which takes one TimeTicketViewModel and
 * returns one.
 */
using LorraTia.Domain.TimeTicket.Model;
using LorraTia.Domain.User.Model;
using System.Collections.Generic;

namespace LorraTia.Domain.TimeTicket.Service
{
    public interface IManageTimeTicketViewModels
    {
        List<TimeTicketViewModel> GetTimeTicketViewModel(UserViewModel uvm);
        List<TimeTicketViewModel> GetTimeTicketViewModelByMatterNum(UserViewModel uvm, string name);
        List<TimeTicketViewModel> GetTimeTicketViewModelByClientNum(UserViewModel uvm, string TimeTicketid);
        TimeTicketViewModel GetTimeTicketViewModelByUid(UserViewModel uvm, long uid);
        TimeTicketViewModel ProcessTimeTicketViewModelBusRules(UserViewModel uvm, TimeTicketViewModel timeTicketViewModel);
    }
}
