/*
 * Supplies the Guid Id that the package, version, user, work item and workgroup types inherit.
 */
using System;

namespace LorraTia.HotDocsAdvance.Library
{
    public class Base
    {
        public Guid Id { get; set; }
    }
}
