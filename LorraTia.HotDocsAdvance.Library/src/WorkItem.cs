/*
 * Summarizes a work item on top of the inherited Id: a string workgroup id, a name, the owner,
 * creator and last modifier as UserName values, creation and modification times, a template
 * package id, a privacy flag and a string owner id.
 */
using System;

namespace LorraTia.HotDocsAdvance.Library
{
    public class WorkItem : Base
    {
        public string workGroupId { get; set; }
        public string name { get; set; }
        public UserName ownedBy { get; set; }
        public DateTime createdDate { get; set; }
        public UserName createdBy { get; set; }
        public Guid templatePackageId { get; set; }
        public UserName modifiedBy { get; set; }
        public DateTime modifiedDate { get; set; }
        public bool isPrivateToOwner { get; set; }
        public string ownedById { get; set; }
    }
}
