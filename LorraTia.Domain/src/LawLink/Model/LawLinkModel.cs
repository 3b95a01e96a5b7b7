/*
 * Holds one link row: its app code, its id and the link value.
 */
namespace LorraTia.Domain.LawLink.Model
{
    public class LawLinkModel
    {
        public string app { get; set; }
        public string linkId { get; set; }
        public string link { get; set; }

        public LawLinkModel()
        {
        }
    }
}
