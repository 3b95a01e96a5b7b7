/*
 * Builds view models for calendar events. Each event comes from the event service and is wrapped
 * in an EventViewModel, which some methods fill with the linked contact, matter and law-code
 * entries. Three methods instead append a group of filters on the time field to a Paging object
 * and pass it to the client-portal event service, which returns rows as string dictionaries. The
 * three differ only in the filter group they add. Every method passes the caller's UserViewModel
 * unchanged to the services it calls.
 */
using System.Collections.Generic;
using LorraTia.Domain.Event.Model;
using LorraTia.Domain.User.Model;
using LorraTia.Common.Models;
using LorraTia.Domain.LawCode.Service;
using LorraTia.Domain.Contact.Service;
using LorraTia.Domain.Matter.Service;
using LorraTia.Domain.Matter.Model;
using LorraTia.Domain.Common;

namespace LorraTia.Domain.Event.Service
{
    public class ManageEventViewModels : IManageEventViewModels
    {
        /// <summary>
        /// Each collaborator is created directly in a field initializer, so every
        /// ManageEventViewModels instance builds and keeps its own set of service objects for its
        /// whole lifetime.
        /// </summary>
        IManageEvents manageEvents = new ManageEvents();
        IManageLawCodeClientPortalViewModel manageLawCodeViewModels = new ManageLawCodeClientPortalViewModel();
        IManageContacts manageContacts = new ManageContacts();
        IManageMatters manageMatters = new ManageMatters();
        private IManageEventClientPortalViewModel manageEventClientPortalViewModel = new ManageEventClientPortalViewModel();

        public List<EventViewModel> GetEventViewModel(UserViewModel uvm, Paging paging)
        {
            // Only calendarEvent is set here and extraFields stays unassigned, so callers that
            // need contact, matter or law-code data must use one of the richer methods below.
            List<EventModel> events = manageEvents.GetEvents(uvm, paging);
            List<EventViewModel> eventViewModel = new List<EventViewModel>();
            foreach (EventModel evt in events)
            {
                EventViewModel evm =
                    new EventViewModel
                    {
                        calendarEvent = evt
                    };
                eventViewModel.Add(evm);
            }
            return eventViewModel;
        }

        public List<EventViewModel> GetEventViewModelwithMatterAndContact(UserViewModel uvm, Paging paging)
        {
            List<EventModel> events = manageEvents.GetEvents(uvm, paging);
            List<EventViewModel> eventViewModel = new List<EventViewModel>();
            foreach (EventModel evt in events)
            {
                // Each event triggers two extra lookups, one for its contact and one for its
                // matter. A page of 20 events therefore makes 40 further service calls after the
                // initial GetEvents call.
                EventViewModel evm =
                    new EventViewModel
                    {
                        calendarEvent = evt,
                        extraFields = new ExtraFields()
                        {
                           contact = manageContacts.GetContactByUid(uvm, evt.contactUid),
                           matter = manageMatters.GetMatterByUID(uvm,evt.matterUid)
                        }
                    };
                eventViewModel.Add(evm);
            }
            return eventViewModel;
        }

        public List<Dictionary<string, string>> GetEventAPPOINTMENTViewModel(UserViewModel uvm, Paging paging)
        {
            // A null paging becomes a fresh Paging. A non-null one is the caller's own object, so
            // the filters added below stay on it after the call, and passing the same Paging again
            // appends a second copy.
            if (paging == null)
                paging = new Paging();

            if (paging.complexFilters == null)
                paging.complexFilters = new List<complexFilter>();
            else
            {
                if (paging.complexFilters.Count > 0)
                {
                    // Forcing the last caller-supplied filter's connector to AND joins the
                    // caller's conditions to the appended group with AND. For example, a caller
                    // filter A followed by the group G gives A AND (G).
                    paging.complexFilters[paging.complexFilters.Count - 1].connector = "AND";
                } 
            }

            paging.complexFilters.Add(new complexFilter { fieldName = "time", operation = "<>", filterValue = "TODO", openParen = true, closeParen = false, caseSensitive = false, connector = "AND" });
            paging.complexFilters.Add(new complexFilter { fieldName = "time", operation = "<>", filterValue = "" , openParen = false, closeParen = false, caseSensitive = false, connector = "AND" });
            paging.complexFilters.Add(new complexFilter { fieldName = "time", operation = "<>", filterValue = "   0", openParen = false, closeParen = false, caseSensitive = false, connector = "AND" });
            // The closing filter sets no connector, because it is the last filter in the list.
            paging.complexFilters.Add(new complexFilter { fieldName = "time", operation = "<>", filterValue = "null", openParen = false, closeParen = true, caseSensitive = false });

            // The third argument is passed as null, so the paged, filtered query is driven only by
            // the user and the paging object built above.
            List<Dictionary<string, string>> appointments = manageEventClientPortalViewModel.GetEventClientPortalViewModelwMultiTablePaging(uvm, paging, null);

            return appointments;
        }

        public List<Dictionary<string, string>> GetEventREMINDERViewModel(UserViewModel uvm, Paging paging)
        {
            if (paging == null)
                paging = new Paging();

            if (paging.complexFilters == null)
                paging.complexFilters = new List<complexFilter>();
            else
            {
                if (paging.complexFilters.Count > 0)
                {
                    // Same joining step as in the appointment method, so the caller's filters are
                    // combined with AND with the OR group below.
                    paging.complexFilters[paging.complexFilters.Count - 1].connector = "AND";
                } 
            }

            // This group is joined with OR, so a row matches when its time equals any of "null", "
            // 0" or "". These are three of the four literal values that the appointment filter
            // excludes.
            paging.complexFilters.Add(new complexFilter { fieldName = "time", operation = "=", filterValue = "null", openParen = true, closeParen = false, caseSensitive = false, connector = "OR" });
            paging.complexFilters.Add(new complexFilter { fieldName = "time", operation = "=", filterValue = "   0", openParen = false, closeParen = false, caseSensitive = false, connector = "OR" });
            paging.complexFilters.Add(new complexFilter { fieldName = "time", operation = "=", filterValue = "", openParen = false, closeParen = true, caseSensitive = false });

            List<Dictionary<string, string>> appointments = manageEventClientPortalViewModel.GetEventClientPortalViewModelwMultiTablePaging(uvm, paging, null);

            return appointments;
        }

        public List<Dictionary<string, string>> GetEventTASKViewModel(UserViewModel uvm, Paging paging)
        {
            if (paging == null)
                paging = new Paging();

            if (paging.complexFilters == null)
                paging.complexFilters = new List<complexFilter>();
            else
            {
                if (paging.complexFilters.Count > 0)
                {
                    // Same joining step, so the caller's filters and the task condition must both
                    // hold.
                    paging.complexFilters[paging.complexFilters.Count - 1].connector = "AND";
                }
            }

            paging.complexFilters.Add(new complexFilter { fieldName = "time", operation = "=", filterValue = "TODO", openParen = false, closeParen = false, caseSensitive = false });

            List<Dictionary<string, string>> appointments = manageEventClientPortalViewModel.GetEventClientPortalViewModelwMultiTablePaging(uvm, paging, null);

            return appointments;
        }
        public List<EventViewModel> GetEventViewModelByName(UserViewModel uvm, string who)
        {
            // Matching on who is done entirely by the event service. The results are wrapped like
            // GetEventViewModel, without extraFields.
            List<EventModel> events = manageEvents.GetEventsByName(uvm, who);
            List<EventViewModel> eventViewModel = new List<EventViewModel>();
            foreach (EventModel evt in events)
            {
                EventViewModel evm =
                    new EventViewModel
                    {
                        calendarEvent = evt
                    };
                eventViewModel.Add(evm);
            }
            return eventViewModel;
        }

        public List<EventViewModel> GetEventViewModelByNameAndDate(UserViewModel uvm, string who, string fromDate, string toDate)
        {
            // The date bounds are handed on as the strings received, with no parsing or checking
            // here.
            List<EventModel> events = manageEvents.GetEventsByNameAndDate(uvm, who, fromDate, toDate);
            List<EventViewModel> eventViewModel = new List<EventViewModel>();
            foreach (EventModel evt in events)
            {
                EventViewModel evm =
                    new EventViewModel
                    {
                        calendarEvent = evt
                    };
                eventViewModel.Add(evm);
            }
            return eventViewModel;
        }

        public EventViewModel GetEventViewModelByUid(UserViewModel uvm, string uid)
        {
            EventModel evt = manageEvents.GetEventByUid(uvm, uid);
            // An unknown uid yields null before any of the lookups below run, so callers must
            // check for null.
            if (evt == null) return null;
            // Each coded event field is resolved against its own law-code type: who against WHO,
            // title against WHAT, where against WHERE, and priority, type and status against codes
            // of the same name. Contact and matter are fetched by their uids.
            EventViewModel evm =
                new EventViewModel
                {
                    calendarEvent = evt, 
                    extraFields = new ExtraFields()
                    {
                        who = manageLawCodeViewModels.GetLawCodeViewModelByCodeTypeAndCode(uvm, "WHO", evt.who), 
                        title = manageLawCodeViewModels.GetLawCodeViewModelByCodeTypeAndCode(uvm, "WHAT", evt.title), 
                        where = manageLawCodeViewModels.GetLawCodeViewModelByCodeTypeAndCode(uvm, "WHERE", evt.where), 
                        priority = manageLawCodeViewModels.GetLawCodeViewModelByCodeTypeAndCode(uvm, "PRIORITY", evt.priority), 
                        type = manageLawCodeViewModels.GetLawCodeViewModelByCodeTypeAndCode(uvm, "TYPE", evt.type), 
                        status = manageLawCodeViewModels.GetLawCodeViewModelByCodeTypeAndCode(uvm, "STATUS", evt.status), 
                        contact = manageContacts.GetContactByUid(uvm,evt.contactUid),
                        matter = manageMatters.GetMatterByUID(uvm, evt.matterUid)
                    }
                };
            return evm;
        }

        public EventViewModel CreateDefaultEventViewModel(UserViewModel uvm)
        {
            // Unlike GetEventViewModelByUid, there is no null check here. The lookups below read
            // evt's fields directly, which relies on CreateDefaultEvent returning an event.
            EventModel evt = manageEvents.CreateDefaultEvent(uvm);
            EventViewModel evm =
                new EventViewModel
                {
                    calendarEvent = evt, 
                    extraFields = new ExtraFields()
                };
            // These assignments make the same eight lookups as GetEventViewModelByUid. They run
            // one after another on the ExtraFields created above, so a new default event carries
            // the same resolved descriptions as a loaded one.
            evm.extraFields.who = manageLawCodeViewModels.GetLawCodeViewModelByCodeTypeAndCode(uvm, "WHO", evt.who);
            evm.extraFields.title = manageLawCodeViewModels.GetLawCodeViewModelByCodeTypeAndCode(uvm, "WHAT", evt.title);
            evm.extraFields.where = manageLawCodeViewModels.GetLawCodeViewModelByCodeTypeAndCode(uvm, "WHERE", evt.where);
            evm.extraFields.priority = manageLawCodeViewModels.GetLawCodeViewModelByCodeTypeAndCode(uvm, "PRIORITY", evt.priority);
            evm.extraFields.type = manageLawCodeViewModels.GetLawCodeViewModelByCodeTypeAndCode(uvm, "TYPE", evt.type);
            evm.extraFields.status = manageLawCodeViewModels.GetLawCodeViewModelByCodeTypeAndCode(uvm, "STATUS", evt.status);
            evm.extraFields.contact = manageContacts.GetContactByUid(uvm,evt.contactUid);
            evm.extraFields.matter = manageMatters.GetMatterByUID(uvm, evt.matterUid);
            return evm;
        }
    }
}
