/*
 * Turns every activity code the user's connection returns into a view model wrapping that record,
 * one per code in query order; no codes gives an empty list.
 */
using System.Collections.Generic;
using LorraTia.Domain.ActivityCode.Model;
using LorraTia.Domain.User.Model;

namespace LorraTia.Domain.ActivityCode.Service
{
    //builds the activity code view models
    public class ManageActivityCodeViewModels : IManageActivityCodeViewModels
    {
        private IManageActivityCodes manageActivityCodes = new ManageActivityCodes();

        public List<ActivityCodeViewModel> GetActivityCodeViewModel(UserViewModel uvm)
        {
            List<ActivityCodeModel> activityCodes = manageActivityCodes.GetActivityCodes(uvm);
            List<ActivityCodeViewModel> lstActivityCodeViewModels = new List<ActivityCodeViewModel>();

            foreach (ActivityCodeModel activityCodeRec in activityCodes)
            {
                // The record itself is assigned by reference, so later changes to it show in the
                // view model.
                ActivityCodeViewModel activityCodeViewModel = new ActivityCodeViewModel { activityCode = activityCodeRec };
                lstActivityCodeViewModels.Add(activityCodeViewModel);
            }

            return lstActivityCodeViewModels;
        }
    }
}
