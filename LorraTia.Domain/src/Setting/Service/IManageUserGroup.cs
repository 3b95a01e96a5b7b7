/*
 * Declares reads of UserGroupModel lists for a user, either in full or filtered by an application
 * operator string.
 */
using LorraTia.Domain.Setting.Model;
using LorraTia.Domain.User.Model;
using System.Collections.Generic;

namespace LorraTia.Domain.Setting.Service
{
    public interface IManageUserGroup
    {
        List<UserGroupModel> GetSettingsForUserGroup(UserViewModel uvm);
        List<UserGroupModel> GetSettingsForUserGroupByAppOperator(UserViewModel uvm, string appOperator);
    }
}
