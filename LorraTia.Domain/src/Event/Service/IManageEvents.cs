/*
 * Declares event reads, default creation, saves, patches and deletion, each taking the caller's
 * UserViewModel. Saves take an EventInsertUpdateModel and patches take an EventCustomFieldModel.
 * Each comes as an overload pair in which the second adds a uid string. All of them return
 * EventModel and receive a JSResponse<EventModel>.
 */
using LorraTia.Common.Models;
using LorraTia.Domain.Event.Model;
using LorraTia.Domain.User.Model;
using System.Collections.Generic;

namespace LorraTia.Domain.Event.Service
{
    public interface IManageEvents
    {
        List<EventModel> GetEvents(UserViewModel uvm, Paging paging);
        List<EventModel> GetEventsByName(UserViewModel uvm, string who);
        List<EventModel> GetEventsByNameAndDate(UserViewModel uvm, string who, string fromDate, string toDate);

        EventModel GetEventByUid(UserViewModel uvm, string uid);
        EventModel GetEventByUid_NoRestrictions(UserViewModel uvm, string uid);

        EventModel CreateDefaultEvent(UserViewModel uvm);
        EventInsertUpdateModel GetInsertUpdateTemplate(UserViewModel uvm);

        /// <summary>
        /// The parameter is named updateModel even in this overload, which has no uid.
        /// </summary>
        EventModel SaveEvent(UserViewModel uvm, EventInsertUpdateModel updateModel, JSResponse<EventModel> jsr);
        EventModel SaveEvent(UserViewModel uvm, string uid, EventInsertUpdateModel updateModel, JSResponse<EventModel> jsr);
        /// <summary>
        /// Returns bool and receives no JSResponse.
        /// </summary>
        bool DeleteEvent(UserViewModel uvm, string uid);

        EventModel PatchEvent(UserViewModel uvm, EventCustomFieldModel insertModel, JSResponse<EventModel> jsr);
        EventModel PatchEvent(UserViewModel uvm, string uid, EventCustomFieldModel updateModel, JSResponse<EventModel> jsr);

    }
}
