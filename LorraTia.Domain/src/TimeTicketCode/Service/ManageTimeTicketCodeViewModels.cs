/*
 * Turns the time ticket codes read for a user into a list of view models. Each model is wrapped in
 * its own view model, and the service order is kept.
 */
using LorraTia.Domain.TimeTicketCode.Model;
using LorraTia.Domain.User.Model;
using System.Collections.Generic;

namespace LorraTia.Domain.TimeTicketCode.Service
{
    public class ManageTimeTicketCodeViewModels : IManageTimeTicketCodeViewModels
    {
        /// <summary>
        /// Created with each instance and used for every call.
        /// </summary>
        private IManageTimeTicketCodes manageTimeTicketCodes = new ManageTimeTicketCodes();

        /// <summary>
        /// Takes the Time Ticket Code Info and Puts it into a viewmodel for rendering ect
        /// </summary>
        /// <param name="uvm"></param>
        /// <returns></returns>
        public List<TimeTicketCodeViewModel> GetTimeTicketCodeViewModel(UserViewModel uvm)
        {
            // Runs a fresh database query through the code service on each call.
            List<TimeTicketCodeModel> lInventory = manageTimeTicketCodes.GetTimeTicketCodes(uvm);
            List<TimeTicketCodeViewModel> returnItems = new List<TimeTicketCodeViewModel>();
            foreach (TimeTicketCodeModel item in lInventory)
            {
                // The view model keeps a reference to the service's model instead of a copy.
                TimeTicketCodeViewModel model = new TimeTicketCodeViewModel() { timeTicketCode = item };
                returnItems.Add(model);
            }
            return returnItems;
        }
    }
}
