/*
 * Wraps each time ticket category returned for a user's connection into its own view model,
 * keeping the order in which the service returned them.
 */
using LorraTia.Domain.TimeTicketCategory.Model;
using LorraTia.Domain.User.Model;
using System.Collections.Generic;

namespace LorraTia.Domain.TimeTicketCategory.Service
{
    public class ManageTimeTicketCategoryViewModels : IManageTimeTicketCategoryViewModels
    {
        /// <summary>
        /// Created with each instance; every call goes through this one service.
        /// </summary>
        private IManageTimeTicketCategorys manageTimeTicketCategorys = new ManageTimeTicketCategorys();

        /// <summary>
        /// Takes the Time Ticket Category Info and Puts it into a viewmodel for rendering ect
        /// </summary>
        /// <param name="uvm"></param>
        /// <returns></returns>
        public List<TimeTicketCategoryViewModel> GetTimeTicketCategoryViewModel(UserViewModel uvm)
        {
            // Queries the database, so the list always reflects the current rows.
            List<TimeTicketCategoryModel> lTimeTicketCategory = manageTimeTicketCategorys.GetTimeTicketCategorys(uvm);
            List<TimeTicketCategoryViewModel> returnItems = new List<TimeTicketCategoryViewModel>();
            foreach (TimeTicketCategoryModel item in lTimeTicketCategory)
            {
                // Each view model holds a reference to the model from the service list rather than
                // a copy of it.
                TimeTicketCategoryViewModel model = new TimeTicketCategoryViewModel() { timeTicketCategory = item };
                returnItems.Add(model);
            }
            return returnItems;
        }
    }
}
