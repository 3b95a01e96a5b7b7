/*
 * Contract for fetching one activity code rate view model for a user, by activity code and matter
 * number.
 */
using LorraTia.Domain.ActivityCode.Model;
using LorraTia.Domain.User.Model;

namespace LorraTia.Domain.ActivityCode.Service
{
    public interface IManageActivityCodeRateViewModels
    {
        ActivityCodeRateViewModel GetActivityCodeRateViewModelByUid(UserViewModel uvm, string activityCode, string matterNum);
    }
}
