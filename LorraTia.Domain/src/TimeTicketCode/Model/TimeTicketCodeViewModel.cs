/*
 * Wraps one time ticket code model for rendering.
 */
namespace LorraTia.Domain.TimeTicketCode.Model
{
    public class TimeTicketCodeViewModel
    {
        public TimeTicketCodeModel timeTicketCode;
        public TimeTicketCodeViewModel()
        {
            TimeTicketCodeModel schema = new TimeTicketCodeModel();
        }
    }
}
