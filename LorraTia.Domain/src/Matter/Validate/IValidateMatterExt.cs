/*
 * Declares three bool checks, each taking a matter number string and a JSResponse<T> whose T the
 * caller chooses.
 */
using LorraTia.Common.Models;
using LorraTia.Domain.User.Model;

namespace LorraTia.Domain.Matter.Validate
{
    public interface IValidateMatterExt
    {
        bool MatterExtExists<T>(UserViewModel uvm, string matterNum, JSResponse<T> jsResponse);
        bool MatterExtSupplied<T>(UserViewModel uvm, string matterNum, JSResponse<T> jsResponse);
        bool MatterSuppliedAndExists<T>(UserViewModel uvm, string matterNum, JSResponse<T> jsResponse);
    }
}
