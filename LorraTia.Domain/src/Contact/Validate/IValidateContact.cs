/*
 * Declares contact checks that return bool and take a JSResponse<T> that is generic over the
 * payload, so a response of any type can be passed in. The save check is split into insert, update
 * and patch-update variants, each taking a ContactModel.
 */
using LorraTia.Domain.Contact.Model;
using LorraTia.Common.Models;
using LorraTia.Domain.User.Model;

namespace LorraTia.Domain.Contact.Validate
{
    public interface IValidateContact
    {
        bool ContactExists<T>(UserViewModel uvm, string clientNum, JSResponse<T> jsResponse);
        /// <summary>
        /// Has the same shape as ContactExists, with a uid in place of the client number.
        /// </summary>
        bool ContactExistsByUid<T>(UserViewModel uvm, string uid, JSResponse<T> jsResponse);
        bool ContactSupplied<T>(UserViewModel uvm, string clientNum, JSResponse<T> jsResponse);
        bool ContactSuppliedAndExists<T>(UserViewModel uvm, string clientNum, JSResponse<T> jsResponse);
        bool ValidateContactSave_Insert<T>(UserViewModel uvm, ContactModel model, JSResponse<T> jsResponse);
        bool ValidateContactSave_Update<T>(UserViewModel uvm, ContactModel model, JSResponse<T> jsResponse);
        bool ValidateContactSave_PatchUpdate<T>(UserViewModel uvm, ContactModel model, JSResponse<T> jsResponse);

    }
}
