/*
 * Describes a work item in full on top of the inherited Id: a string workgroup id, owner, creator
 * and last modifier as UserName values, their timestamps, a template package id and title, a
 * status string, a privacy flag, a string owner id, a read-only list of documents, and a nullable
 * in-progress assembly session id.
 */
using System;
using System.Collections.Generic;

namespace LorraTia.HotDocsAdvance.Library
{
    public class WorkItemDetail : Base
    {
        public string workGroupId { get; set; }
        public string Name { get; set; }
        public UserName OwnedBy { get; set; }
        public DateTime CreatedDate { get; set; }
        public UserName CreatedBy { get; set; }
        public Guid TemplatePackageId { get; set; }
        public UserName modifiedBy { get; set; }
        public DateTime modifiedDate { get; set; }
        public string TemplatePackageTitle { get; set; }
        /// <summary>
        /// Nullable, so a work item without a session id holds null rather than Guid.Empty.
        /// </summary>
        public Guid? InProgressAssemblySessionId { get; set; }
        public string Status { get; set; }
        public bool isPrivateToOwner { get; set; }
        public IReadOnlyList<DocumentDetail> Documents { get; set; }
        public string ownedById { get; set; }
    }
}
