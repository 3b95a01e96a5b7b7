/*
 * Request body for changing a work item's name, owner or privacy flag, identified by id.
 */
using System;

namespace LorraTia.HotDocsAdvance.Library
{

    internal class WorkItemEditDto
    {
        public Guid id { get; set; }
        public string name { get; set; }
        public string ownedById { get; set; }
        public bool? isPrivateToOwner { get; set; }

    }
}
