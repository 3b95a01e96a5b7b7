/*
 * Names one variable and gives its type as a string.
 */
using System;

namespace LorraTia.HotDocsAdvance.Library
{
    public class WorkItemVariable
    {
        public string Name { get; set; }
        public string Type { get; set; }
    }
}
