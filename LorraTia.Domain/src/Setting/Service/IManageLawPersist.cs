/*
 * Declares reads, saves and deletion of LawPersistModel records, listed in full, by web user, by
 * uid or by setting name. Uid arguments are typed object, so the compiler does not check their key
 * type. The save overloads take a JSResponse<T> whose T the caller picks.
 */
using LorraTia.Common.Models;
using LorraTia.Domain.Setting.Model;
using LorraTia.Domain.User.Model;
using System.Collections.Generic;

namespace LorraTia.Domain.Setting.Service
{
    public interface IManageLawPersist
    {
        List<LawPersistModel> GetSettingsFromLawPersist(UserViewModel uvm);
        List<LawPersistModel> GetSettingsFromLawPersistByWebUserID(UserViewModel uvm);
        LawPersistModel GetLawPersistByUid(UserViewModel uvm, object uid);
        LawPersistModel CreateDefaultLawPersist(UserViewModel uvm);
        LawPersistModel GetLawPersistBySettingName(UserViewModel uvm, string settingName);
        LawPersistModel SaveLawPersist<T>(UserViewModel uvm, LawPersistModel model, JSResponse<T> jsr);
        LawPersistModel SaveLawPersist<T>(UserViewModel uvm, object uid, LawPersistModel model, JSResponse<T> jsr);
        bool DeleteLawPersist(UserViewModel uvm, object uid);
    }
}
