/*
 * Declares time ticket code lookups for a UserViewModel: the full list, or one code chosen by a
 * string uid.
 */
using System.Collections.Generic;
using LorraTia.Domain.TimeTicketCode.Model;
using LorraTia.Domain.User.Model;

namespace LorraTia.Domain.TimeTicketCode.Service
{
    public interface IManageTimeTicketCodes
    {
        List<TimeTicketCodeModel> GetTimeTicketCodes(UserViewModel uvm);
        TimeTicketCodeModel GetTimeTicketCodeByUid(UserViewModel uvm, string uid);
    }
}
