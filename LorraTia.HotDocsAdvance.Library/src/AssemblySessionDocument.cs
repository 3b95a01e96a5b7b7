/*
 * Carries one document's title and URL as plain settable strings.
 */
namespace LorraTia.HotDocsAdvance.Library
{
    public class AssemblySessionDocument
    {
        public string Title { get; set; }
        public string Url { get; set; }
    }

}
