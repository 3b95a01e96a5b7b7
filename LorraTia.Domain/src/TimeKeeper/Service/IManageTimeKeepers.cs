/*
 * Declares TimeKeeperModel lookups and a rate query.
 */
using LorraTia.Domain.TimeKeeper.Model;
using LorraTia.Domain.User.Model;
using System.Collections.Generic;

namespace LorraTia.Domain.TimeKeeper.Service
{
    public interface IManageTimeKeepers
    {
        List<TimeKeeperModel> GetTimeKeepers(UserViewModel uvm);
        List<TimeKeeperModel> GetTimeKeepersByName(UserViewModel uvm, string name);
        /// <summary>
        /// Returns a list despite the singular name, so callers must handle zero or several
        /// matches.
        /// </summary>
        List<TimeKeeperModel> GetTimeKeeperByTimeKeeperInitials(UserViewModel uvm, string TimeKeeperInitials);
        TimeKeeperModel GetTimeKeeperByUid(UserViewModel uvm, string uid);

        /// <summary>
        /// Returns a decimal rate for an activity code, a matter number and timekeeper initials.
        /// dateOfService is nullable, so callers may pass no date.
        /// </summary>
        decimal GetTimeKeeperRate(UserViewModel uvm, string activityCode, string matterNum, string timeKeeperInitials, System.DateTime? dateOfService);
    }
}
