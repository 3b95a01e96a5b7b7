/*
 * Declares three time ticket type checks returning bool, each generic over the JSResponse payload
 * type.
 */
using LorraTia.Common.Models;
using LorraTia.Domain.User.Model;

namespace LorraTia.Domain.TimeTicketType.Validate
{
    public interface IValidateTimeTicketType
    {
        bool TimeTicketTypeExists<T>(UserViewModel uvm, string timeTicketTypeNum, JSResponse<T> jsResponse);
        /// <summary>
        /// This member and the next name their string parameter clientNum, while
        /// TimeTicketTypeExists names it timeTicketTypeNum.
        /// </summary>
        bool TimeTicketTypeSupplied<T>(UserViewModel uvm, string clientNum, JSResponse<T> jsResponse);
        bool TimeTicketTypeSuppliedAndExists<T>(UserViewModel uvm, string clientNum, JSResponse<T> jsResponse);
    }
}
