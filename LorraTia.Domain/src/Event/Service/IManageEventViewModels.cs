/*
 * Declares event view-model lookups. Most return typed EventViewModel lists, while the
 * appointment, reminder and task lookups return string-keyed dictionary rows. A single view model
 * can be fetched by uid or created as a default.
 */
using LorraTia.Common.Models;
using LorraTia.Domain.Event.Model;
using LorraTia.Domain.User.Model;
using System.Collections.Generic;

namespace LorraTia.Domain.Event.Service
{
    public interface IManageEventViewModels
    {
        List<EventViewModel> GetEventViewModel(UserViewModel uvm, Paging paging);
        List<Dictionary<string, string>> GetEventAPPOINTMENTViewModel(UserViewModel uvm, Paging paging);
        List<Dictionary<string, string>> GetEventREMINDERViewModel(UserViewModel uvm, Paging paging);
        List<Dictionary<string, string>> GetEventTASKViewModel(UserViewModel uvm, Paging paging);

        List<EventViewModel> GetEventViewModelByName(UserViewModel uvm, string who);
        /// <summary>
        /// Adds string date bounds to the name search above.
        /// </summary>
        List<EventViewModel> GetEventViewModelByNameAndDate(UserViewModel uvm, string who, string fromDate, string toDate);
        /// <summary>
        /// Paged like GetEventViewModel, and also returns EventViewModel items.
        /// </summary>
        List<EventViewModel> GetEventViewModelwithMatterAndContact(UserViewModel uvm, Paging paging);

        EventViewModel GetEventViewModelByUid(UserViewModel uvm, string uid);

        EventViewModel CreateDefaultEventViewModel(UserViewModel uvm);
    }
}
