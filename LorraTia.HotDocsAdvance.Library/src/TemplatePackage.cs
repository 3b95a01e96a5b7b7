/*
 * Adds a name, a description, and the live version's nullable number and Guid id to the inherited
 * Id.
 */
using System;

namespace LorraTia.HotDocsAdvance.Library
{
    public class TemplatePackage : Base
    {
        public string name { get; set; }
        public string description { get; set; }
        public int? liveVersionNumber { get; set; }
        public Guid liveTemplatePackageVersionId { get; set; }
    }
}
