/*
 * Declares the user client service, with every member taking a UserViewModel first. It provides
 * lookups by login or uid, a default-model factory, save and delete. It also covers password
 * changes and password-attempt tracking.
 */
using System.Collections.Generic;
using LorraTia.Domain.User.Model;
using LorraTia.Common.Models;
using LorraTia.Domain.UserClient.Model;

namespace LorraTia.Domain.UserClient.Service
{
    
    public interface IManageUserClients
    {
        List<UserClientModel> GetUserClients(UserViewModel uvm);
        UserClientModel GetUserClientByLogin(UserViewModel uvm);
        UserClientModel GetUserClientByUid(UserViewModel uvm, object uid);
        UserClientModel GetUserClientByUid_HidePwdAndAccess(UserViewModel uvm, object uid);
        UserClientModel CreateDefaultUserClient(UserViewModel uvm);
        /// <summary>
        /// SaveUserClient comes as a pair, without and with an object uid, and both take the full
        /// UserClientModel and a JSResponse of that type.
        /// </summary>
        UserClientModel SaveUserClient(UserViewModel uvm, UserClientModel model, JSResponse<UserClientModel> jsr);
        UserClientModel SaveUserClient(UserViewModel uvm, object uid, UserClientModel model, JSResponse<UserClientModel> jsr);
        bool DeleteUserClient(UserViewModel uvm, object uid);

        UserClientModel SaveUserClientPassword(UserViewModel uvm, string payload, string oldPassword, JSResponse<UserClientModel> jsr);
        /// <summary>
        /// The new password and the UTC timestamp both arrive as plain strings rather than typed
        /// values.
        /// </summary>
        UserClientModel SaveUserClientPasswordforForgotPassword(UserViewModel uvm, string webuserid, string newpasssword, string timestampUTC, JSResponse<UserClientModel> jsr);
        bool SaveUserPwdAttempts(UserViewModel uvm, object uid, object model, JSResponse<UserClientModel> jsr);
    }
}
