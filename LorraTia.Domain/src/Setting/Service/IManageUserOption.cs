/*
 * Declares UserOptionModel reads, saves and deletion, keyed by web user, application, section,
 * setting name or an object-typed uid. It also declares session and authorization checks that
 * return void and take a JSResponse<T> instead.
 */
using LorraTia.Common.Models;
using LorraTia.Domain.Setting.Model;
using LorraTia.Domain.User.Model;
using System.Collections.Generic;

namespace LorraTia.Domain.Setting.Service
{
    public interface IManageUserOption
    {
        List<UserOptionModel> GetSettingsFromUserOption(UserViewModel uvm);
        List<UserOptionModel> GetSettingsFromUserOptionByWebUserID(UserViewModel uvm);
        List<UserOptionModel> GetApplicationSettingsByAppAndSection(UserViewModel uvm, string application, string section);
        UserOptionModel GetUserOptionByUid(UserViewModel uvm, object uid);
        /// <summary>
        /// C# applies this section default only when the call goes through IManageUserOption. A
        /// call made through an implementing class uses that class's own default.
        /// </summary>
        UserOptionModel GetUserOptionByAppSettingAndSection(UserViewModel uvm, string application, string settingName, string section= "");
        UserOptionModel GetApplicationSettingAppSettingAndSection(UserViewModel uvm, string application, string settingName, string section = "");
        UserOptionModel CreateDefaultUserOption(UserViewModel uvm);
        UserOptionModel SaveUserOption<T>(UserViewModel uvm, UserOptionModel model, JSResponse<T> jsr);
        UserOptionModel SaveUserOption<T>(UserViewModel uvm, object uid, UserOptionModel model, JSResponse<T> jsr);
        bool DeleteUserOption(UserViewModel uvm, object uid);

        void CheckSession<T>(UserViewModel uvm, string AppSessionId, JSResponse<T> jsr);
        void CheckAuthorization<T>(UserViewModel uvm, AuthDomain domain, AuthLevel authorizationRequired, List<string> authApp, JSResponse<T> jsr);

    }
}
