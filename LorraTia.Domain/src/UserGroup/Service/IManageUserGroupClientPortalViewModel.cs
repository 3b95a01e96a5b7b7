/*
 * Declares client portal queries for user groups that return string-to-string dictionaries: a list
 * limited by Paging, the list for an operator, or a single entry by uid.
 */
using System.Collections.Generic;
using LorraTia.Common.Models;
using LorraTia.Domain.User.Model;

namespace LorraTia.Domain.UserGroup.Service
{
    public interface IManageUserGroupClientPortalViewModel
    {
        List<Dictionary<string, string>> GetUserGroupClientPortalViewModel(UserViewModel uvm, Paging paging);
        /// <summary>
        /// Although the name says operator, the parameter is named contactUid.
        /// </summary>
        List<Dictionary<string, string>> GetUserGroupCPVMByOperator(UserViewModel uvm, string contactUid);
        Dictionary<string, string> GetUserGroupCPVMByUid(UserViewModel uvm, string uid);
    }
}
