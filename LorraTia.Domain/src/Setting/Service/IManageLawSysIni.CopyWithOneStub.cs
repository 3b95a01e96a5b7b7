/*
 * Declares LawSysIniModel reads by list, by uid, or by section and key, plus saves and deletion
 * with object-typed uids. Separate calls return startup, forms library and document service
 * settings as string dictionaries.
 */
using LorraTia.Common.Models;
using LorraTia.Common.Models.UserInfo;
using LorraTia.Domain.Setting.Model;
using LorraTia.Domain.User.Model;
using System.Collections.Generic;

namespace LorraTia.Domain.Setting.Service
{
    public interface IManageLawSysIni
    {
        List<LawSysIniModel> GetSettingsFromLawSysIni(UserViewModel uvm);
        LawSysIniModel GetLawSysIniByUid(UserViewModel uvm, object uid);
        LawSysIniModel GetSettingFromLawSysIniBySectionAndKey(UserViewModel uvm, string section, string key);
        Dictionary<string, string> GetStartUpSettings(UserViewModel uvm, CompanyInfo companyInfo);
        /// <summary>
        /// Has the same parameters and return type as GetStartUpSettings, so either can stand in at
        /// a call site.
        /// </summary>
        Dictionary<string, string> GetStartUpSettings_Stub(UserViewModel uvm, CompanyInfo companyInfo);
        Dictionary<string, string> GetFormsLibrarySettings(UserViewModel uvm);
        Dictionary<string, string> GetDocServiceSettings(UserViewModel uvm);
        LawSysIniModel CreateDefaultLawSysIni(UserViewModel uvm);
        LawSysIniModel SaveLawSysIni<T>(UserViewModel uvm, LawSysIniModel model, JSResponse<T> jsr);
        LawSysIniModel SaveLawSysIni<T>(UserViewModel uvm, object uid, LawSysIniModel model, JSResponse<T> jsr);
        bool DeleteLawSysIni(UserViewModel uvm, object uid);
    }
}
