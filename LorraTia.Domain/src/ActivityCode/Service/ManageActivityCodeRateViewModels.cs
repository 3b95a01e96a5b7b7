/*
 * Builds a single rate view for an activity code as used on one matter. It reads the activity code
 * record and the matter's extended record, and copies the code and description. It then picks one
 * of the code's three rate, hours and rate type sets by the matter's activity rate level. Each
 * call creates its own matter service and uses the shared activity code service for the lookup.
 */
using LorraTia.Domain.ActivityCode.Model;
using LorraTia.Domain.Matter.Model;
using LorraTia.Domain.Matter.Service;
using LorraTia.Domain.User.Model;
using LorraTia.Domain.User.Service;

namespace LorraTia.Domain.ActivityCode.Service
{
    public class ManageActivityCodeRateViewModels : IManageActivityCodeRateViewModels
    {
        private IManageActivityCodes manageActivityCodes = new ManageActivityCodes();

        /// <summary>
        /// Returns the activity code view model for the given activity code, matter combination
        /// </summary>
        /// <param name="uvm"></param>
        /// <param name="activityCode"></param>
        /// <param name="matterNum"></param>
        /// <returns>A view model containing the activityCode, description and rates for the matter with that activity code</returns>
        public ActivityCodeRateViewModel GetActivityCodeRateViewModelByUid(UserViewModel uvm, string activityCode, string matterNum)
        {
            IManageMattersExt manageMattersExt = new ManageMattersExt();

            // The code must exist, because the lookup returns null for an unknown code and the
            // next lines read its fields; ActivityCodeSuppliedAndExists can check this first.
            ActivityCodeModel activityCodeRec = manageActivityCodes.GetActivityCodeByUid(uvm, activityCode);
            ActivityCodeRateViewModel activityCodeRateViewModel = new ActivityCodeRateViewModel {
                activityCode = activityCodeRec.activityCode,
                description = activityCodeRec.description,
            };

            MatterExtModel matterExtRec = manageMattersExt.GetMattersExtByUid(uvm, matterNum);
            // Level 3 takes set 3 and level 2 takes set 2, while any other value, such as 1 or 0,
            // falls to set 1, so rate, hours and type come from the same set.
            switch (matterExtRec.activityRateLevel)
            {
                case 3:
                    activityCodeRateViewModel.Rate = activityCodeRec.Rate3;
                    activityCodeRateViewModel.Hours = activityCodeRec.Hours3;
                    activityCodeRateViewModel.RateType = activityCodeRec.RateType3;
                    break;
                case 2:
                    activityCodeRateViewModel.Rate = activityCodeRec.Rate2;
                    activityCodeRateViewModel.Hours = activityCodeRec.Hours2;
                    activityCodeRateViewModel.RateType = activityCodeRec.RateType2;
                    break;
                default:
                    activityCodeRateViewModel.Rate = activityCodeRec.Rate1;
                    activityCodeRateViewModel.Hours = activityCodeRec.Hours1;
                    activityCodeRateViewModel.RateType = activityCodeRec.RateType1;
                    break;
            }

            return activityCodeRateViewModel;
        }
    }
}
