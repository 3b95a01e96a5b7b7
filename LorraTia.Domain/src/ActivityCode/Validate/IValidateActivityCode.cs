/*
 * Contract for activity code checks that report on a generic JSResponse: whether a code number was
 * supplied, whether it exists, or both. Each check returns its result as a bool.
 */
using LorraTia.Domain.Contact.Service;
using LorraTia.Domain.User.Model;
using LorraTia.Common.Models;

namespace LorraTia.Domain.ActivityCode.Validate
{
    public interface IValidateActivityCode
    {
        bool ActivityCodeExists<T>(UserViewModel uvm, string activityCodeNum, JSResponse<T> jsResponse);
        bool ActivityCodeSupplied<T>(UserViewModel uvm, string activityCodeNum, JSResponse<T> jsResponse);
        bool ActivityCodeSuppliedAndExists<T>(UserViewModel uvm, string activityCodeNum, JSResponse<T> jsResponse);
    }
}
