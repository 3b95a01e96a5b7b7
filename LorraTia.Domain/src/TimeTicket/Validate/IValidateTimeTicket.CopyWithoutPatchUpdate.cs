/*
 * Declares the full-save check for a time ticket, which reports errors through the given response.
 */
using LorraTia.Common.Models;
using LorraTia.Domain.User.Model;

namespace LorraTia.Domain.TimeTicket.Validate
{
    public interface IValidateTimeTicket
    {
        bool ValidateTimeTicketSave<T>(UserViewModel uvm, Model.TimeTicketModel model, JSResponse<T> jsResponse);
    }
}
