/*
 * Declares three time ticket category checks, each returning a bool and generic over the
 * JSResponse payload type.
 */
using LorraTia.Common.Models;
using LorraTia.Domain.User.Model;

namespace LorraTia.Domain.TimeTicketCategory.Validate
{
    public interface IValidateTimeTicketCategory
    {
        bool TimeTicketCategoryExists<T>(UserViewModel uvm, string timeTicketCategoryNum, JSResponse<T> jsResponse);
        /// <summary>
        /// This member and the next name their string parameter clientNum, while
        /// TimeTicketCategoryExists names it timeTicketCategoryNum.
        /// </summary>
        bool TimeTicketCategorySupplied<T>(UserViewModel uvm, string clientNum, JSResponse<T> jsResponse);
        bool TimeTicketCategorySuppliedAndExists<T>(UserViewModel uvm, string clientNum, JSResponse<T> jsResponse);
    }
}
