/*
 * Declares client portal queries that return rows as string-to-string dictionaries: a list limited
 * by Paging, or all user client data as row lists under string keys.
 */
using System.Collections.Generic;
using LorraTia.Common.Models;
using LorraTia.Domain.User.Model;

namespace LorraTia.Domain.UserClient.Service
{
    public interface IManageUserClientClientPortalViewModel
    {
        List<Dictionary<string, string>> GetUserClientClientPortalViewModel(UserViewModel uvm, Paging paging);
        Dictionary<string, List<Dictionary<string, string>>> GetUserClientData(UserViewModel uvm);
    }
}
