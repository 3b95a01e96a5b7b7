/*
 * Declares one paged lookup that returns rows as string-keyed dictionaries. Its JSResponse
 * parameter defaults to null, so callers may omit it.
 */
using LorraTia.Common.Models;
using LorraTia.Domain.User.Model;
using System.Collections.Generic;

namespace LorraTia.Domain.Contact.Service
{
    public interface IManageContactClientPortalViewModelV3
    {
        List<Dictionary<string, string>> GeContactUidsV3(UserViewModel uvm, Paging paging, JSResponse<List<Dictionary<string, string>>> jsr = null);
    }
}
