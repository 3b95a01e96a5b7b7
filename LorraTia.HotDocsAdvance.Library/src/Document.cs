/*
 * Describes an assembled document: Guid id, integer assembly order, name, file name, MIME type,
 * creation time, the owning session id kept as a string rather than a Guid, and a content flag.
 */
using System;

namespace LorraTia.HotDocsAdvance.Library
{
    public class Document
    {
        public Guid documentId { get; set; }
        public int assembledOrder { get; set; }
        public string name { get; set; }
        public string fileName { get; set; }
        public string mimeType { get; set; }
        public DateTime createdDate { get; set; }
        public string assemblySessionId { get; set; }
        public bool hasContent { get; set; }
    }
}
