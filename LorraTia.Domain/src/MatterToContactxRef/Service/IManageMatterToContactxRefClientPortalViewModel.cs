/*
 * Declares paged and by-uid reads that return rows as string dictionaries. Each method also takes
 * a JSResponse typed exactly like its own return value.
 */
using LorraTia.Common.Models;
using LorraTia.Domain.User.Model;
using System.Collections.Generic;

namespace LorraTia.Domain.MatterToContactxRef.Service
{
    public interface IManageMatterToContactxRefClientPortalViewModel
    {
        List<Dictionary<string, string>> GetMatterToContactxRefClientPortalViewModel(UserViewModel uvm, Paging paging, JSResponse<List<Dictionary<string, string>>> jsr);
        Dictionary<string, string> GetMatterToContactxRefClientPortalViewModelByUid(UserViewModel uvm, string matterUid, JSResponse<Dictionary<string, string>> jsr);
    }
}
