/*
 * Declares the same two MatterExtModel reads as IManageMattersExt, under V3-suffixed names.
 */
using LorraTia.Common.Models;
using LorraTia.Domain.Matter.Model;
using LorraTia.Domain.User.Model;
using System.Collections.Generic;

namespace LorraTia.Domain.Matter.Service
{
    public interface IManageMattersExtV3
    {
        List<MatterExtModel> GetMattersExtV3(UserViewModel uvm, Paging paging);

        /// <summary>
        /// As in the non-V3 form, the key is passed in a parameter named matterNum.
        /// </summary>
        MatterExtModel GetMattersExtByUidV3(UserViewModel uvm, string matterNum);
    }
}
