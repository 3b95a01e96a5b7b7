/*
 * Describes one version of a template package, linked by templatePackageId, with a nullable
 * version number and nullable dates, a comment, the creator as a UserName, an approval status
 * string and a content flag.
 */
using System;

namespace LorraTia.HotDocsAdvance.Library
{
    public class TemplatePackageVersion : Base
    {
        public Guid templatePackageId { get; set; }
        public int? versionNumber { get; set; }
        public string comment { get; set; }
        public UserName createdBy { get; set; }
        public DateTime? createdDate { get; set; }
        public DateTime? liveFromDate { get; set; }
        public string approvalStatus { get; set; }
        public bool hasContent { get; set; }
    }
}
