/*
 * Holds the fields for creating a work item: name, privacy flag, description, template package and
 * workgroup Guids, an answer XML string and an assemble-immediately flag.
 */
using System;

namespace LorraTia.HotDocsAdvance.Library
{
    public class WorkItemCreate
    {
        public string Name { get; set; }
        public bool IsPrivateToOwner { get; set; }
        public string Description { get; set; }
        public Guid TemplatePackageId { get; set; }
        public Guid WorkGroupId { get; set; }
        public string AnswerXml { get; set; }
        public bool AssembleImmediately { get; set; }
    }
}
