/*
 * Declares user client checks, each returning a bool and generic over the JSResponse payload. The
 * existence and supply checks are keyed by a string, and whole-model save and password validation
 * take a UserClientModel.
 */
using LorraTia.Common.Models;
using LorraTia.Domain.User.Model;
using LorraTia.Domain.UserClient.Model;

namespace LorraTia.Domain.UserClient.Validate
{
    
    public interface IValidateUserClient
    {
        bool UserClientExists<T>(UserViewModel uvm, string userClientNum, JSResponse<T> jsResponse);
        bool UserClientSupplied<T>(UserViewModel uvm, string Code, JSResponse<T> jsResponse);
        bool UserClientSuppliedAndExists<T>(UserViewModel uvm, string Code, JSResponse<T> jsResponse);
        bool ValidateUserClientSave<T>(UserViewModel uvm, UserClientModel model, JSResponse<T> jsResponse);
        bool ValidatePassword<T>(UserViewModel uvm, UserClientModel model, JSResponse<T> jsResponse);
    }
}
