/*
 * Declares one paged read that returns rows as string dictionaries for the given user.
 */
using LorraTia.Common.Models;
using LorraTia.Domain.TimeTicket.Model;
using LorraTia.Domain.User.Model;
using System.Collections.Generic;

namespace LorraTia.Domain.TimeTicket.Service
{
    public interface IManageTimeTicketMobileViewModel
    {
        List<Dictionary<string, string>> GetTimeTicketMobileViewModelwMultiTablePaging(UserViewModel uvm, Paging paging);
    }
}
