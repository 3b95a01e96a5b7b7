/*
 * Declares one check that takes a code number and a generic JSResponse and returns a bool.
 */
using LorraTia.Common.Models;
using LorraTia.Domain.User.Model;

namespace LorraTia.Domain.TimeTicketCode.Validate
{
    public interface IValidateTimeTicketCode
    {
        bool TimeTicketCodeExists<T>(UserViewModel uvm, string timeTicketCodeNum, JSResponse<T> jsResponse);
    }
}
