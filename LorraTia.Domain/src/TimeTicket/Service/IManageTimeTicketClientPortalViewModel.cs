/*
 * Declares one paged read that returns time ticket rows as string dictionaries for the given user.
 */
using LorraTia.Common.Models;
using LorraTia.Domain.TimeTicket.Model;
using LorraTia.Domain.User.Model;
using System.Collections.Generic;

namespace LorraTia.Domain.TimeTicket.Service
{
    public interface IManageTimeTicketClientPortalViewModel
    {
        List<Dictionary<string, string>> GetTimeTicketClientPortalViewModel(UserViewModel uvm, Paging paging);
    }
}
