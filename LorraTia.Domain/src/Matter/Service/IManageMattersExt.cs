/*
 * Declares read access to MatterExtModel records: a paged list, or a single record fetched by a
 * string key.
 */
using LorraTia.Common.Models;
using LorraTia.Domain.Matter.Model;
using LorraTia.Domain.User.Model;
using System.Collections.Generic;

namespace LorraTia.Domain.Matter.Service
{
    public interface IManageMattersExt
    {
        List<MatterExtModel> GetMattersExt(UserViewModel uvm, Paging paging);

        /// <summary>
        /// The string key is passed in a parameter named matterNum.
        /// </summary>
        MatterExtModel GetMattersExtByUid(UserViewModel uvm, string matterNum);
    }
}
