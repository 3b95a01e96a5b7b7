/*
 * Declares user lookups for a UserViewModel: all users, users by name, and one user by web user id
 * or by app operator, plus saving password attempts.
 */
using System.Collections.Generic;
using LorraTia.Common.Models;
using LorraTia.Domain.User.Model;

namespace LorraTia.Domain.User.Service
{
    public interface IManageUsers
    {
        List<UserModel> GetUsers(UserViewModel uvm);
        List<UserModel> GetUsersByName(UserViewModel uvm, string name);
        /// <summary>
        /// OnlyActiveUsers defaults to true on both single-user lookups, so callers must pass false
        /// explicitly.
        /// </summary>
        UserModel GetUserByWebUserId(UserViewModel uvm, bool OnlyActiveUsers = true);
        UserModel GetUserByAppOperator(UserViewModel uvm, string appOperator, bool OnlyActiveUsers = true);
        bool SaveUserPwdAttempts(UserViewModel uvm, object uid, object model, JSResponse<UserModel> jsr);
    }
}
