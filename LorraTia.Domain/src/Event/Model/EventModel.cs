/*
 * Defines the event payloads that Newtonsoft.Json maps to and from JSON keys.
 * EventInsertUpdateModel holds the fields an insert or update carries. EventModel extends it with
 * identifiers, reminders and computed local and UTC times. Two constructors copy the sixteen
 * shared fields in either direction. EventCustomFieldModel adds a case-insensitive dictionary that
 * takes in dynamically set members the declared properties do not cover, through the DynamicObject
 * hooks.
 */
using LorraTia.Domain.Event.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Dynamic;

namespace LorraTia.Domain.Event.Model
{
	/// <summary>
	/// A full event record; it inherits the insert/update fields and adds everything else a stored
	/// event carries.
	/// </summary>
	public class EventModel : EventInsertUpdateModel
	{
        [JsonProperty("uid")]
        public string uid { get; set; }
        
        [JsonProperty("when")]
        public DateTime? when { get; set; }
               
        [JsonProperty("caseNum")]
        public string caseNum { get; set; }
        
        [JsonProperty("contactNum")]
        public string contactNum { get; set; }

        [JsonProperty("cpShare")]
        public bool? cpShare { get; set; }

        [JsonProperty("reminder1")]
        public long? reminder1 { get; set; }
        
        [JsonProperty("reminder2")]
        public long? reminder2 { get; set; }

        [JsonProperty("parent")]
        public long? parent { get; set; }
        
        [JsonProperty("eventNo")]
        public long? eventNo { get; set; }
        
        [JsonProperty("alarmMins")]
        public long? alarmMins { get; set; }
        
        /// <summary>
        /// Without a JsonProperty attribute, Json.NET uses the property name itself as the key,
        /// which here matches the casing of the attributed siblings.
        /// </summary>
        public string timeStamp { get; set; }
        
        [JsonProperty("sendNameReminder")]
        public long? sendNameReminder { get; set; }

        [JsonProperty("banner")]
        public long? banner { get; set; }
        
        [JsonProperty("appOperator")]
        public string appOperator { get; set; }
        
        [JsonProperty("entry")]
        public DateTime? entry { get; set; }
        
        public long? rno { get; set; }
        
        [JsonProperty("calcStartTimeUTC")]
        public string calcStartTimeUTC { get; set; }
        
        [JsonProperty("calcWhenDateTimeLocal")]
        public DateTime? calcWhenDateTimeLocal { get; set; }

        [JsonProperty("calcStartTimeLocal")]
        public string calcStartTimeLocal { get; set; }
        
        [JsonProperty("calcTimeStampLocal")]
        public DateTime? calcTimeStampLocal { get; set; }

        [JsonProperty("calcTimeStampUTC")]
        public DateTime? calcTimeStampUTC { get; set; }

        public string ewAccess { get; set; }

        [JsonProperty("calcTimeticket_uid")]
        public string calcTimeticket_uid { get; set; }

        [JsonProperty("rule")]
        public string rule { get; set; }

        public EventModel()
        {
        }

        /// <summary>
        /// Only the sixteen inherited fields are copied; every EventModel-specific field, including
        /// uid and the reminders, stays null, so the result carries no identity of its own.
        /// </summary>
        public EventModel(EventInsertUpdateModel eventInsertUpdateModel)
        {
            this.calcWhenDateTimeUTC = eventInsertUpdateModel.calcWhenDateTimeUTC;
            this.calcTimeType = eventInsertUpdateModel.calcTimeType;
            this.time = eventInsertUpdateModel.time;
            this.who = eventInsertUpdateModel.who;
            this.title = eventInsertUpdateModel.title;
            this.where = eventInsertUpdateModel.where;
            this.duration = eventInsertUpdateModel.duration;
            this.note = eventInsertUpdateModel.note;
            this.contactUid = eventInsertUpdateModel.contactUid;
            this.matterUid = eventInsertUpdateModel.matterUid;
            this.priority = eventInsertUpdateModel.priority;
            this.type = eventInsertUpdateModel.type;
            this.status = eventInsertUpdateModel.status;
            this.privateAccess = eventInsertUpdateModel.privateAccess;
            this.privateAccessOperator = eventInsertUpdateModel.privateAccessOperator;
            this.billStatus = eventInsertUpdateModel.billStatus;
        }
    }

    /// <summary>
    /// Deriving from DynamicObject lets subclasses override the dynamic member hooks; this class
    /// overrides none itself.
    /// </summary>
    public class EventInsertUpdateModel : System.Dynamic.DynamicObject
    {
        [JsonProperty("calcWhenDateTimeUTC")]
        public DateTime? calcWhenDateTimeUTC { get; set; }
        
        [JsonProperty("calcTimeType")]
        public string calcTimeType { get; set; }
        
        [JsonProperty("time")]
        public string time { get; set; }
        
        [JsonProperty("who")]
        public string who { get; set; }
        
        [JsonProperty("title")]
        public string title { get; set; }
        
        [JsonProperty("where")]
        public string where { get; set; }
        
        [JsonProperty("duration")]
        public decimal? duration { get; set; }
        
        [JsonProperty("note")]
        public string note { get; set; }

        [JsonProperty("contactUid")]
        public string contactUid { get; set; }

        [JsonProperty("matterUid")]
        public string matterUid { get; set; }

        [JsonProperty("priority")]
        public string priority { get; set; }

        [JsonProperty("type")]
        public string type { get; set; }
        
        [JsonProperty("status")]
        public string status { get; set; }
        
        /// <summary>
        /// These two have no JsonProperty attribute, so their JSON keys default to the property
        /// names.
        /// </summary>
        public bool? privateAccess { get; set; }
        public string privateAccessOperator { get; set; }

        [JsonProperty("billStatus")]
        public string billStatus { get; set; }

        public EventInsertUpdateModel()
        {
        }
        /// <summary>
        /// This is the reverse of the EventModel copy constructor and takes the same sixteen
        /// fields, dropping all EventModel-only data. The two lists must be kept in step when a
        /// shared field is added.
        /// </summary>
        public EventInsertUpdateModel(EventModel eventModel)
        {
            this.calcWhenDateTimeUTC = eventModel.calcWhenDateTimeUTC;
            this.calcTimeType = eventModel.calcTimeType;
            this.time = eventModel.time;
            this.who = eventModel.who;
            this.title = eventModel.title;
            this.where = eventModel.where;
            this.duration = eventModel.duration;
            this.note = eventModel.note;
            this.contactUid = eventModel.contactUid;
            this.matterUid = eventModel.matterUid;
            this.priority = eventModel.priority;
            this.type = eventModel.type;
            this.status = eventModel.status;
            this.privateAccess = eventModel.privateAccess;
            this.privateAccessOperator = eventModel.privateAccessOperator;
            this.billStatus = eventModel.billStatus;
        }
    }

    [Serializable]
	public class EventCustomFieldModel : EventModel
	{
		/// <summary>
		/// Becomes true on the first dynamic set and is never reset, even if the dictionary is
		/// later emptied through Extra.
		/// </summary>
		public bool ContainsExtra { get; private set; }
		/// <summary>
		/// Keys ignore case, so setting "Color" and then "color" overwrites one entry rather than
		/// adding two.
		/// </summary>
		private Dictionary<string, object> fields = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

		/// <summary>
		/// JsonIgnore stops the dictionary from being written as an ordinary declared property.
		/// </summary>
		[JsonIgnore]
		public Dictionary<string, object> Extra => fields;

		/// <summary>
		/// Only the name Extra is reported as a dynamic member, not the keys held in the
		/// dictionary.
		/// </summary>
		public override IEnumerable<string> GetDynamicMemberNames()
		{
			yield return nameof(Extra);
		}

		/// <summary>
		/// Lookups go only to the dictionary. An unknown name returns false with value null, and
		/// dynamic callers then treat it as a missing member.
		/// </summary>
		public override bool TryGetMember(GetMemberBinder binder, out object value)
		{
			return fields.TryGetValue(binder.Name, out value);
		}

		/// <summary>
		/// Every name is accepted and stored, replacing any earlier value under the same
		/// case-insensitive key.
		/// </summary>
		public override bool TrySetMember(SetMemberBinder binder, object value)
		{
			ContainsExtra = true;
			fields[binder.Name] = value;
			return true;
		}
	}
}
