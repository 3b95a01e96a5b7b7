/*
 * Describes one work item as the API returns it: ids for the item, its workgroup and template
 * package, its name, owner, privacy flag, and who created and last changed it and when.
 */
using System;

namespace LorraTia.HotDocsAdvance.Library
{
    internal class WorkItemDto
    {
        public string workItemId { get; set; }
        public string workGroupId { get; set; }
        public string name { get; set; }
        public UserNameDto ownedBy { get; set; }
        public DateTime createdDate { get; set; }
        public UserNameDto createdBy { get; set; }
        public Guid templatePackageId { get; set; }
        public UserNameDto modifiedBy { get; set; }
        public DateTime modifiedDate { get; set; }
        public bool isPrivateToOwner { get; set; }

        public string ownedById { get; set; }

    }

}
