/*
 * Contract with one parameterless Process call for recurring payments.
 */
namespace APX_Service.Interfaces
{
    public interface IProcessRecurringPayments
    {
        void Process();
    }
}
