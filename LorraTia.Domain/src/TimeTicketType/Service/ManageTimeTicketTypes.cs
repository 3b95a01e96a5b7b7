using LorraTia.DataAccessLayer.Models;
using LorraTia.DataAccessLayer.Query;
using LorraTia.Domain.User.Service;
using LorraTia.Domain.User.Model;
using LorraTia.Domain.TimeTicketType.Model;
using System.Collections.Generic;
using System.Linq;

namespace LorraTia.Domain.TimeTicketType.Service
{
    public class ManageTimeTicketTypes : IManageTimeTicketTypes
    {
        private IManageUserViewModels manageUserViewModels = new ManageUserViewModels();
        /// <summary>
        /// Returns a list of Time Ticket Type
        /// </summary>
        /// <param name="uvm"></param>
        /// <returns></returns>
        public List<TimeTicketTypeModel> GetTimeTicketTypes(UserViewModel uvm)
        {
            // Types come from a fixed list, not the database; uvm is not used.
            return TimeTicketTypeModelMap.getTimeTicketType();
        }

        /// <summary>
        /// Returns a List of TimeTicketType filtered by an uid
        /// </summary>
        /// <param name="uvm"></param>
        /// <param name="uid"></param>
        /// <returns></returns>
        public TimeTicketTypeModel GetTimeTicketTypeByUid(UserViewModel uvm, string uid)
        {
            List<TimeTicketTypeModel> timeTicketTypes = TimeTicketTypeModelMap.getTimeTicketType();

            // Exact, case-sensitive match; "bl" finds nothing.
            return timeTicketTypes.Where(e => e.typeCode == uid).FirstOrDefault();
        }

    }
}
