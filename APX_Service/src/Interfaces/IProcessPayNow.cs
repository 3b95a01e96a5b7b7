/*
 * Contract for two pay-now steps: updating request statuses, then processing new payments.
 */
namespace APX_Service.Interfaces
{
    public interface IProcessPayNow
    {
        void UpdatePaymentRequestStatuses();
        void ProcessNewSuccessfulPayments();
    }
}
