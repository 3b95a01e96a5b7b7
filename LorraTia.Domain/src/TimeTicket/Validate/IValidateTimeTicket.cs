/*
 * Declares two time ticket checks, a full save check and a patch-update check, each taking a
 * TimeTicketModel and a generic JSResponse and returning a bool.
 */
using LorraTia.Common.Models;
using LorraTia.Domain.TimeTicket.Model;
using LorraTia.Domain.User.Model;

namespace LorraTia.Domain.TimeTicket.Validate
{
    public interface IValidateTimeTicket
    {
        bool ValidateTimeTicketSave<T>(UserViewModel uvm, TimeTicketModel model, JSResponse<T> jsResponse);
        bool ValidateTimeTicketSave_PatchUpdate<T>(UserViewModel uvm, TimeTicketModel model, JSResponse<T> jsResponse);
    }
}
