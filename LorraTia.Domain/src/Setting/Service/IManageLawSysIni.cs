/*
 * Declares how to work with the section/key/value settings table. Callers can read all rows, or
 * one row by id or by section and key. They can get fixed-key dictionaries for startup, document
 * service and forms library, and can create, insert, update and delete rows.
 */
namespace LorraTia.Domain.Setting.Service
{
    using LorraTia.Common.Models;
    using LorraTia.Common.Models.UserInfo;
    using LorraTia.DataAccessLayer.Commands;
    using LorraTia.Domain.Setting.Model;
    using LorraTia.Domain.User.Model;
    using System.Collections.Generic;
    using System.Web;

    public interface IManageLawSysIni
    {
        List<LawSysIniModel> GetSettingsFromLawSysIni(UserViewModel uvm);

        LawSysIniModel GetLawSysIniByUid(UserViewModel uvm, object uid);

        LawSysIniModel GetSettingFromLawSysIniBySectionAndKey(UserViewModel uvm, string section, string key);

        Dictionary<string, string> GetStartUpSettings(UserViewModel uvm, CompanyInfo companyInfo);

        /// <summary>
        /// Each _Stub variant returns the same dictionary keys as its partner but fills them from
        /// fixed values instead of the database.
        /// </summary>
        Dictionary<string, string> GetStartUpSettings_Stub(UserViewModel uvm, CompanyInfo companyInfo);

        Dictionary<string, string> GetDocServiceSettings(UserViewModel uvm);

        Dictionary<string, string> GetDocServiceSettings_Stub(UserViewModel uvm);

        Dictionary<string, string> GetFormsLibrarySettings(UserViewModel uvm);

        Dictionary<string, string> GetFormsLibrarySettings_Stub(UserViewModel uvm);

        LawSysIniModel CreateDefaultLawSysIni(UserViewModel uvm);
        /// <summary>
        /// The overload without an id inserts a new row; the overload taking an id updates an
        /// existing row.
        /// </summary>
        LawSysIniModel SaveLawSysIni<T>(UserViewModel uvm, LawSysIniModel model, JSResponse<T> jsr);

        LawSysIniModel SaveLawSysIni<T>(UserViewModel uvm, object uid, LawSysIniModel model, JSResponse<T> jsr);

        bool DeleteLawSysIni(UserViewModel uvm, object uid);
    }
}
