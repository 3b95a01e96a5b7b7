/*
 * Holds the edit fields for a workgroup: name, description and a HasAllTemplates flag.
 */
namespace LorraTia.HotDocsAdvance.Library
{
    public class WorkgroupEdit : Base
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public bool HasAllTemplates { get; set; }
    }
}
