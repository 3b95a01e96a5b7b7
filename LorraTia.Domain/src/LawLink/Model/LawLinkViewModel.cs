/*
 * Wraps one LawLinkModel, created empty so it starts non-null.
 */
namespace LorraTia.Domain.LawLink.Model
{
    public class LawLinkViewModel
    {
        public LawLinkModel lawLink;

        public LawLinkViewModel()
        {
            lawLink = new LawLinkModel();
        }
    }
}
