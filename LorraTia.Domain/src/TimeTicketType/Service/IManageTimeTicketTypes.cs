/*
 * Declares time ticket type lookups for a UserViewModel: the full list, or one type chosen by a
 * string uid.
 */
using System.Collections.Generic;
using LorraTia.Domain.TimeTicketType.Model;
using LorraTia.Domain.User.Model;

namespace LorraTia.Domain.TimeTicketType.Service
{
    public interface IManageTimeTicketTypes
    {
        List<TimeTicketTypeModel> GetTimeTicketTypes(UserViewModel uvm);
        TimeTicketTypeModel GetTimeTicketTypeByUid(UserViewModel uvm, string uid);
    }
}
