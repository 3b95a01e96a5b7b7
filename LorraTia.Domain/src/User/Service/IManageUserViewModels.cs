/*
 * Declares the user view model service. It covers getting a UserViewModel from a web user id and
 * company id, password and access checks, connection info, log level, reset, and company and
 * ZalsaLix security processing. Most members take an existing UserViewModel.
 */
using System.Collections.Generic;
using LorraTia.Common;
using LorraTia.Common.Models;
using LorraTia.Common.Models.UserInfo;
using LorraTia.DataAccessLayer.Models;
using LorraTia.Domain.User.Model;

namespace LorraTia.Domain.User.Service
{
    public interface IManageUserViewModels
    {
        bool ForceLogging { get; set; }
        List<UserViewModel> GetUserViewModel(UserViewModel uvm);
        /// <summary>
        /// Unlike most members, this one takes ids rather than a UserViewModel. useMemoryCache
        /// defaults to true and passedInWebUserCompany to null, so callers may omit both;
        /// ResetUserViewModel and ProcessCompanyInfo carry the same optional WebUserCompany
        /// parameter.
        /// </summary>
        UserViewModel GetUserViewModelByWebUserId(string webUserId, string companyId, bool useMemoryCache = true, LorraTia.Domain.User.Model.WebUserCompany passedInWebUserCompany = null);
        WhoAmIViewModel GetWhoAmIViewModelByWebUserId(UserViewModel uvm);
        ConnectionInfo getUserConnectionInfo(UserViewModel uvm);
        ConnectionInfo getUserConnectionInfo_FreeTable(UserViewModel uvm);
        List<UserViewModel> GetUserViewModelByWebUserId_NoRestrictionList(UserViewModel uvm);
        /// <summary>
        /// Both password checks return a UserViewModel and report through the out ErrorMsg, which
        /// C# requires every implementation to assign before returning.
        /// </summary>
        UserViewModel CheckPassword(UserViewModel uvm, CompanyInfo companyInfo, string password, out string ErrorMsg);
        UserViewModel CheckPassword_FromConfig(UserViewModel uvm, CompanyInfo companyInfo, string password, out string ErrorMsg);
        /// <summary>
        /// These four checks return bool and likewise must assign the out ErrorMsg.
        /// </summary>
        bool CheckHostName(UserViewModel uvm, out string ErrorMsg);
        bool CheckMobileAccess(UserViewModel uvm, out string ErrorMsg);
        bool CheckClientPortalAccess(UserViewModel uvm, out string ErrorMsg);
        bool CheckCustomerId(UserViewModel uvm, out string ErrorMsg);
        bool ResetUserViewModel(UserViewModel uvm, string webUserId, string companyId, JSResponse<string> jsr,
            LorraTia.Domain.User.Model.WebUserCompany passedInWebUserCompany = null);
        bool SetLogLevel(UserViewModel uvm, string username, string companyid, LogLevel logLevel, JSResponse<string> jsr);
        void ProcessCompanyInfo(UserViewModel uvm, string webUserID, string companyHostName, LorraTia.Domain.User.Model.WebUserCompany passedInWebUserCompany = null);
        void ProcessZalsaLixSecurity(UserViewModel uvm);
    }
}
