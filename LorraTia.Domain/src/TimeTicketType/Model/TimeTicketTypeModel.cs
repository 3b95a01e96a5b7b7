/*
 * Defines the time ticket type model and a fixed in-code list of the seven types, which does not
 * come from the database.
 */
using LorraTia.DataAccessLayer.Common;
using System.Collections.Generic;

namespace LorraTia.Domain.TimeTicketType.Model
{
    public class TimeTicketTypeModel
    {
        /// <summary>
        /// typeCode 
        /// </summary>
        public string typeCode { get; set; }
        public string typeDescription { get; set; }
    }

    /// <summary>
    /// The type list lives in code, so a new type needs a code change here.
    /// </summary>
    public static class TimeTicketTypeModelMap
    {
        /// <summary>
        /// Builds a new list and new models on every call, so changes a caller makes to them do not
        /// reach later callers. Lookups match typeCode exactly, so "bl" does not find "BL".
        /// </summary>
        public static List<TimeTicketTypeModel> getTimeTicketType()
        {
            List<TimeTicketTypeModel> timeTicketTypes = new List<TimeTicketTypeModel>();
            timeTicketTypes.Add(new TimeTicketTypeModel { typeCode = "BL", typeDescription = "Billable" });
            timeTicketTypes.Add(new TimeTicketTypeModel { typeCode = "FR", typeDescription = "Flat Charge" });
            timeTicketTypes.Add(new TimeTicketTypeModel { typeCode = "NC", typeDescription = "No Charge" });
            timeTicketTypes.Add(new TimeTicketTypeModel { typeCode = "NB", typeDescription = "Non-Billable" });
            timeTicketTypes.Add(new TimeTicketTypeModel { typeCode = "TR", typeDescription = "Trial" });
            timeTicketTypes.Add(new TimeTicketTypeModel { typeCode = "MS", typeDescription = "Miscellaneous" });
            timeTicketTypes.Add(new TimeTicketTypeModel { typeCode = "OB", typeDescription = "OpeningBalance" });
            return timeTicketTypes;
        }
    }
}
