/*
 * Lists the user group Guids for the workgroup identified by the inherited Id.
 */
using System;

namespace LorraTia.HotDocsAdvance.Library
{
    public class WorkgroupUserGroupsEdit : Base
    {
        public Guid[] UserGroupIds { get; set; }
    }
}
