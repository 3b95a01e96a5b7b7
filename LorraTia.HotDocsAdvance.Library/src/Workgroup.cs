/*
 * Adds a name, a description and a nullable modification time to the inherited Id.
 */
using System;

namespace LorraTia.HotDocsAdvance.Library
{
    public class Workgroup : Base
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public DateTime? ModifiedDate { get; set; }
    }
}
