/*
 * Declares save, update and delete validators that return bool and take a JSResponse<T> of the
 * caller's choosing.
 */
using LorraTia.Common.Models;
using LorraTia.Domain.MatterToContactxRef.Model;
using LorraTia.Domain.User.Model;

namespace LorraTia.Domain.MatterToContactxRef.Validate
{
    public interface IValidateMatterToContactxRef
    {
        bool ValidateMatterToContactxRefSave<T>(UserViewModel uvm, MatterToContactxRefModel model, JSResponse<T> jsResponse);
        /// <summary>
        /// Receives both the incoming model and the old one, so rules can compare the two.
        /// </summary>
        bool ValidateMatterToContactxRefSave_Update<T>(UserViewModel uvm, MatterToContactxRefModel model, MatterToContactxRefModel old, JSResponse<T> jsResponse);
        bool ValidateMatterToContactxRefSave_Delete<T>(UserViewModel uvm, MatterToContactxRefModel model, JSResponse<T> jsResponse);
    }
}
