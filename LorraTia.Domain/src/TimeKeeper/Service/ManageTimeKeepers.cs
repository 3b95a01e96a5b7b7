using LorraTia.DataAccessLayer.Query;
using LorraTia.Domain.ActivityCode.Service;
using LorraTia.Domain.Matter.Service;
using LorraTia.Domain.TimeKeeper.Model;
using LorraTia.Domain.User.Model;
using LorraTia.Domain.User.Service;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LorraTia.Domain.TimeKeeper.Service
{
    /// <summary>
    /// Timekeeper look-ups in the way of the time ticket code service: the whole timekeeper table is
    /// read and matched in memory. A timekeeper is known by its initials.
    /// </summary>
    public class ManageTimeKeepers : IManageTimeKeepers
    {
        IManageUserViewModels manageUserViewModels = new ManageUserViewModels();

        public List<TimeKeeperModel> GetTimeKeepers(UserViewModel uvm)
        {
            var connectionInfo = manageUserViewModels.getUserConnectionInfo(uvm);
            var rows = new RunSQLQuery().GetAll(TimeKeeperModelMap.mapTimeKeeperModelToDB(), connectionInfo);
            return TimeKeeperModelMap.mapDBToTimeKeeperModel(rows);
        }

        /// <summary>Timekeepers whose first or last name holds the text, ignoring case.</summary>
        public List<TimeKeeperModel> GetTimeKeepersByName(UserViewModel uvm, string name)
        {
            string text = (name ?? "").Trim();
            return GetTimeKeepers(uvm).Where(t =>
                (t.firstName ?? "").IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0 ||
                (t.lastName ?? "").IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0).ToList();
        }

        public List<TimeKeeperModel> GetTimeKeeperByTimeKeeperInitials(UserViewModel uvm, string TimeKeeperInitials)
        {
            return GetTimeKeepers(uvm).Where(t => (t.timeKeepersInitials ?? "").Trim() == (TimeKeeperInitials ?? "").Trim()).ToList();
        }

        /// <summary>The timekeeper with these initials, or null.</summary>
        public TimeKeeperModel GetTimeKeeperByUid(UserViewModel uvm, string uid)
        {
            return GetTimeKeeperByTimeKeeperInitials(uvm, uid).FirstOrDefault();
        }

        /// <summary>
        /// The hourly rate of an entry: the activity code's rate at the matter's activity rate level
        /// (as the activity code rate view model gives it); 0 when no activity code is given, the
        /// code or the matter is unknown, or the code has no rate at that level.
        /// </summary>
        public decimal GetTimeKeeperRate(UserViewModel uvm, string activityCode, string matterNum, string timeKeeperInitials, DateTime? dateOfService)
        {
            if (string.IsNullOrWhiteSpace(activityCode) || string.IsNullOrWhiteSpace(matterNum))
                return 0m;
            if (new ManageActivityCodes().GetActivityCodeByUid(uvm, activityCode) == null ||
                new ManageMattersExt().GetMattersExtByUid(uvm, matterNum) == null)
                return 0m;
            var rate = new ManageActivityCodeRateViewModels().GetActivityCodeRateViewModelByUid(uvm, activityCode, matterNum);
            return rate.Rate.HasValue ? (decimal)rate.Rate.Value : 0m;
        }
    }
}
