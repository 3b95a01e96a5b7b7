/*
 * Gives a document's Guid id with its title, file name and type string, the element type of
 * WorkItemDetail.Documents.
 */
using System;

namespace LorraTia.HotDocsAdvance.Library
{
    public class DocumentDetail
    {
        public Guid DocumentId { get; set; }
        public string Title { get; set; }
        public string FileName { get; set; }
        public string Type { get; set; }
    }
}
