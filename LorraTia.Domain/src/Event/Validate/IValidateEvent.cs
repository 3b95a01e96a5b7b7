/*
 * Declares event save checks split into save, update and patch-update variants, each taking an
 * EventModel and a JSResponse<T> and returning bool.
 */
using LorraTia.Domain.Event.Model;
using LorraTia.Common.Models;
using LorraTia.Domain.User.Model;

namespace LorraTia.Domain.Event.Validate
{
    public interface IValidateEvent
    {
        bool ValidateEventSave<T>(UserViewModel uvm, EventModel model, JSResponse<T> jsResponse);
        bool ValidateEventSave_Update<T>(UserViewModel uvm, EventModel model, JSResponse<T> jsResponse);
        bool ValidateEventSave_PatchUpdate<T>(UserViewModel uvm, EventModel model, JSResponse<T> jsResponse);


    }
}
