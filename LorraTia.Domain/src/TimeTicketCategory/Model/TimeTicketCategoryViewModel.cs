/*
 * Wraps one time ticket category model for rendering.
 */
namespace LorraTia.Domain.TimeTicketCategory.Model
{
    public class TimeTicketCategoryViewModel
    {
        public TimeTicketCategoryModel timeTicketCategory;

        public TimeTicketCategoryViewModel()
        {
            TimeTicketCategoryModel schema = new TimeTicketCategoryModel();
        }
    }
}
