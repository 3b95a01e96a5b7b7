/*
 * Declares one paged read that returns rows as string-keyed string dictionaries for the given
 * user.
 */
using LorraTia.Common.Models;
using LorraTia.Domain.TimeTicket.Model;
using LorraTia.Domain.User.Model;
using System.Collections.Generic;

namespace LorraTia.Domain.TimeTicket.Service
{
    public interface IManageTimeTicketInactiveMobileViewModel
    {
        List<Dictionary<string, string>> GetTimeTicketInactiveMobileViewModelwMultiTablePaging(UserViewModel uvm, Paging paging);
    }
}
