/*
 * Declares three TimeTicketInactive checks keyed by a long uid, each returning a bool and generic
 * over T, so one implementation serves any JSResponse payload type.
 */
using LorraTia.Common.Models;
using LorraTia.Domain.User.Model;

namespace LorraTia.Domain.TimeTicketInactive.Validate
{
    public interface IValidateTimeTicketInactive
    {
        bool TimeTicketInactiveExists<T>(UserViewModel uvm, long uid, JSResponse<T> jsResponse);
        bool TimeTicketInactiveSupplied<T>(UserViewModel uvm, long uid, JSResponse<T> jsResponse);
        bool TimeTicketInactiveSuppliedAndExists<T>(UserViewModel uvm, long uid, JSResponse<T> jsResponse);
    }
}
