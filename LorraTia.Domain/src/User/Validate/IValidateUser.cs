/*
 * Declares three user checks returning bool and generic over the JSResponse payload; UserExists
 * names its string appOperator, while the other two name it Code.
 */
using LorraTia.Common.Models;
using LorraTia.Domain.User.Model;

namespace LorraTia.Domain.User.Validate
{
    
    public interface IValidateUser
    {
        bool UserExists<T>(UserViewModel uvm, string appOperator, JSResponse<T> jsResponse);
        bool UserSupplied<T>(UserViewModel uvm, string Code, JSResponse<T> jsResponse);
        bool UserSuppliedAndExists<T>(UserViewModel uvm, string Code, JSResponse<T> jsResponse);
    }
}
