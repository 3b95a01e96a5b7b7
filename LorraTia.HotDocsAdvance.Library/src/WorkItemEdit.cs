/*
 * Holds the edit fields for a work item; IsPrivateToOwner is nullable, so it can be left unset.
 */
namespace LorraTia.HotDocsAdvance.Library
{
    public class WorkItemEdit : Base
    {
        public string Name { get; set; }
        public string OwnedById { get; set; }
        public bool? IsPrivateToOwner { get; set; }
    }
}
