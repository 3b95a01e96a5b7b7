/*
 * Declares time ticket category lookups for a UserViewModel: the full list, or one category chosen
 * by a string uid.
 */
using System.Collections.Generic;
using LorraTia.Domain.TimeTicketCategory.Model;
using LorraTia.Domain.User.Model;

namespace LorraTia.Domain.TimeTicketCategory.Service
{
    public interface IManageTimeTicketCategorys
    {
        List<TimeTicketCategoryModel> GetTimeTicketCategorys(UserViewModel uvm);
        TimeTicketCategoryModel GetTimeTicketCategoryByUid(UserViewModel uvm, string uid);
    }
}
