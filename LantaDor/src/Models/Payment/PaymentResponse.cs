/*
 * Saved payment method details for a payer: ids, account type, account number, expiration and
 * name, all held as strings.
 */
namespace LantaDor.Models.Payment
{
    public class PaymentResponse
    {
        public string PayerId { get; set; }
        public string PaymentMethodId { get; set; }
        public string AccountType { get; set; }
        public string AccountNumber { get; set; }
        public string ExpirationDate { get; set; }
        public string Name { get; set; }
    }
}
