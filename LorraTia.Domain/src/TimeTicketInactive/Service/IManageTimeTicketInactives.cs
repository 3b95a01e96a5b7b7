/*
 * Declares TimeTicketInactive lookups: the full list for a UserViewModel, or one record by uid,
 * which here is a long rather than a string.
 */
using System.Collections.Generic;
using LorraTia.Domain.TimeTicketInactive.Model;
using LorraTia.Domain.User.Model;

namespace LorraTia.Domain.TimeTicketInactive.Service
{
    public interface IManageTimeTicketInactives
    {
        List<TimeTicketInactiveModel> GetTimeTicketInactives(UserViewModel uvm);
        TimeTicketInactiveModel GetTimeTicketInactiveByUid(UserViewModel uvm, long uid);
    }
}
