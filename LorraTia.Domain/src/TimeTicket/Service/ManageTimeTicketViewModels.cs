/*
 * Wraps time-ticket models from the time-ticket service into view models. The list methods each
 * produce one view model per record, with no extra fields. The single-record lookup by uid also
 * fills an ExtraFields object through the business-rule step. That step gathers the timekeeper
 * rate, the system forceActivityCodes setting and the matter's task-based billing flag. When
 * activity codes are forced and the ticket has an activity code, it also takes the matter's
 * activity code rate and sets the ticket type to match it. The rule step changes the view model it
 * is given and returns that same instance.
 */
using LorraTia.Domain.Common;
using LorraTia.Domain.TimeTicket.Model;
using LorraTia.Domain.User.Model;
using System.Collections.Generic;

namespace LorraTia.Domain.TimeTicket.Service
{
    public class ManageTimeTicketViewModels : IManageTimeTicketViewModels
    {
        /// <summary>
        /// Source of every time-ticket model that this class wraps.
        /// </summary>
        private IManageTimeTickets manageTimeTickets = new ManageTimeTickets();

        // return a view model for each table record
        public List<TimeTicketViewModel> GetTimeTicketViewModel(UserViewModel uvm)
        {
            // An empty result gives an empty list, never null.
            List<TimeTicketModel> timeTicketModels = manageTimeTickets.GetTimeTickets(uvm);

            List<TimeTicketViewModel> timeTicketViewModels = new List<TimeTicketViewModel>();

            foreach (TimeTicketModel timeTicket in timeTicketModels)
            {
                TimeTicketViewModel ttvm = new TimeTicketViewModel()
                {
                    timeTicket = timeTicket
                };
                timeTicketViewModels.Add(ttvm);
            }

            return timeTicketViewModels;
        }

        // return a view model for each table record
        public List<TimeTicketViewModel> GetTimeTicketViewModelByMatterNum(UserViewModel uvm, string name)
        {
            // Same wrapping as above, but limited to the records for the given matter.
            List<TimeTicketModel> timeTicketModels = manageTimeTickets.GetTimeTicketsByMatterNum(uvm, name);

            List<TimeTicketViewModel> timeTicketViewModels = new List<TimeTicketViewModel>();

            foreach (TimeTicketModel timeTicket in timeTicketModels)
            {
                TimeTicketViewModel ttvm = new TimeTicketViewModel()
                {
                    timeTicket = timeTicket
                };
                timeTicketViewModels.Add(ttvm);
            }

            return timeTicketViewModels;
        }

        // return a view model for each table record
        public List<TimeTicketViewModel> GetTimeTicketViewModelByClientNum(UserViewModel uvm, string TimeTicketid)
        {
            // Same wrapping, with the TimeTicketid argument passed on as the client filter.
            List<TimeTicketModel> timeTicketModels = manageTimeTickets.GetTimeTicketByClientNum(uvm, TimeTicketid);

            List<TimeTicketViewModel> timeTicketViewModels = new List<TimeTicketViewModel>();

            foreach (TimeTicketModel timeTicket in timeTicketModels)
            {
                TimeTicketViewModel ttvm = new TimeTicketViewModel()
                {
                    timeTicket = timeTicket
                };
                timeTicketViewModels.Add(ttvm);
            }

            return timeTicketViewModels;
        }


        // return a single view model with extra fields from the business rules
        public TimeTicketViewModel GetTimeTicketViewModelByUid(UserViewModel uvm, long uid)
        {
            TimeTicketModel timeTicketModel = manageTimeTickets.GetTimeTicketByUid(uvm, uid);

            // A uid with no matching record gives null rather than an empty view model, so callers
            // must check for it.
            if (timeTicketModel == null)
                return null;

            TimeTicketViewModel timeTicketViewModels = new TimeTicketViewModel();

            var timeTicket = timeTicketModel;

            var ttvm = new TimeTicketViewModel()
            {
                timeTicket = timeTicket
            };

            //setup here
            ttvm.extraFields = new ExtraFields();

            // extraFields has to be set just above, because the rule step writes into it directly.
            ProcessTimeTicketViewModelBusRules(uvm, ttvm);

            return ttvm;
        }

        public TimeTicketViewModel ProcessTimeTicketViewModelBusRules(UserViewModel uvm, TimeTicketViewModel ttvm)
        {

            Domain.TimeKeeper.Service.IManageTimeKeepers manageTimeKeepers = new Domain.TimeKeeper.Service.ManageTimeKeepers();
            Domain.Setting.Service.IManageSettingViewModels manageSettingViewModels  = new Domain.Setting.Service.ManageSettingViewModels();
            Domain.Matter.Service.IManageMattersExt manageMattersExt  = new Domain.Matter.Service.ManageMattersExt();

            // Rate lookup keyed on activity code, matter, timekeeper and ticket date, so a change
            // to any of these can change the rate.
            ttvm.extraFields.timeKeeperRate = manageTimeKeepers.GetTimeKeeperRate(uvm, ttvm.timeTicket.activityCode, ttvm.timeTicket.matterNum, ttvm.timeTicket.timeKeeper, ttvm.timeTicket.date);

            ttvm.extraFields.forceActivityCodes = manageSettingViewModels.GetSettingViewModel(uvm).settingsSystemSetup.forceActivityCodes;

            // The null-conditional makes taskBasedBilling null when the matter has no extension
            // record.
            ttvm.extraFields.taskBasedBilling = manageMattersExt.GetMattersExtByUid(uvm, ttvm.timeTicket.matterNum)?.taskBasedBilling;

            // only do this if the setting is true and they put in an activity code
            if (ttvm.extraFields.forceActivityCodes == true  && !string.IsNullOrWhiteSpace(ttvm?.timeTicket?.activityCode) )
            {
                Domain.ActivityCode.Service.IManageActivityCodes manageActivityCodes = new Domain.ActivityCode.Service.ManageActivityCodes();
                Domain.ActivityCode.Service.IManageActivityCodeRateViewModels manageActivityCodeRateViewModels = new Domain.ActivityCode.Service.ManageActivityCodeRateViewModels();

                // Rate of the activity code for this ticket's matter. Its values override the type
                // below.
                var t = manageActivityCodeRateViewModels.GetActivityCodeRateViewModelByUid(uvm, ttvm.timeTicket.activityCode, ttvm.timeTicket.matterNum);

                // now overwrite some values with the matter rates
                ttvm.extraFields.activityCodeRateType = t.RateType;
                ttvm.extraFields.activityCodeRate  = t.Rate;

                // only force the type if they are using forceactivitycodes
                if (t.RateType == "F")
                {
                    // Rate type F forces the fixed-charge type.
                    ttvm.timeTicket.type = "FR"; // fixed charge      

                }
                else if (t.RateType == "H")
                {
                    // Rate type H forces billable. Any other rate type leaves the ticket's type as
                    // it was.
                    ttvm.timeTicket.type = "BL"; // billable      
                }
            } // was there an activity code rate



            // The same instance that was passed in, now with its extra fields and possibly its
            // type changed.
            return ttvm;
        }

    }
}
