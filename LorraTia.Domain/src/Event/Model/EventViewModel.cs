/*
 * Bundles an event with lookup dictionaries for its display fields and the related matter and
 * contact models, for returning to a view.
 */
using System.Collections.Generic;
using LorraTia.Domain.Contact.Model;
using LorraTia.Domain.Matter.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Dynamic;

namespace LorraTia.Domain.Event.Model
{
    public class EventViewModel
    {
        /// <summary>
        /// Initialised on construction, so a new view model never exposes a null event.
        /// </summary>
        public EventModel calendarEvent = new EventModel();
        public ExtraFields extraFields = new ExtraFields();
    }

    /// <summary>
    /// Each dictionary pairs with the EventModel property of the same name; all start empty rather
    /// than null.
    /// </summary>
    public class ExtraFields
    {
        public Dictionary<string, string> who = new Dictionary<string, string>();
        public Dictionary<string, string> title = new Dictionary<string, string>();
        public Dictionary<string, string> where = new Dictionary<string, string>();
        public Dictionary<string, string> priority = new Dictionary<string, string>();
        public Dictionary<string, string> type = new Dictionary<string, string>();
        public Dictionary<string, string> status = new Dictionary<string, string>();
        public MatterModel matter = new MatterModel();
        public ContactModel contact = new ContactModel();
    }
}
