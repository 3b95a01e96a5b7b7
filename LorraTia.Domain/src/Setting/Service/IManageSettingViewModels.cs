/*
 * Declares a SettingViewModel read, a string lookup by setting name, section and application, and
 * an upsert with no return value that takes a JSResponse<T>.
 */
using LorraTia.Common.Models;
using LorraTia.Domain.Setting.Model;
using LorraTia.Domain.User.Model;

namespace LorraTia.Domain.Setting.Service
{
    public interface IManageSettingViewModels
    {
        SettingViewModel GetSettingViewModel(UserViewModel uvm);
        string GetSetting(UserViewModel uvm, string settingName, string section, string application);
        void UpsertSetting<T>(UserViewModel uvm, SettingViewModel model, JSResponse<T> jsr);
    }
}
