/*
 * Contract for reading a user's activity codes: the full list, or a single code looked up by its
 * uid.
 */
using LorraTia.Domain.ActivityCode.Model;
using LorraTia.Domain.User.Model;
using System.Collections.Generic;

namespace LorraTia.Domain.ActivityCode.Service
{
    public interface IManageActivityCodes
    {
        List<ActivityCodeModel> GetActivityCodes(UserViewModel uv);
        ActivityCodeModel GetActivityCodeByUid(UserViewModel uvm, string uid);
    }
}
