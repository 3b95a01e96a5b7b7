/*
 * Declares two user option checks, one for a supplied value and one for a supplied name, each
 * returning a bool.
 */
using LorraTia.Common.Models;
using LorraTia.Domain.User.Model;
namespace LorraTia.Domain.UserOption.Validate
{
    public interface IValidateUserOption
    {
        bool UserOptionValueSupplied<T>(UserViewModel uvm, string value, JSResponse<T> jsResponse);
        bool UserOptionNameSupplied<T>(UserViewModel uvm, string name, JSResponse<T> jsResponse);
    }
}
