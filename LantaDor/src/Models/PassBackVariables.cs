/*
 * Keeps one process-wide set of payment-method values in static properties. Every caller reads and
 * overwrites the same shared copy; there is no per-request copy.
 */
namespace LantaDor.Models
{
    public static class PassBackVariables
    {
        public static string _PaymentMethodId { get; set; }
        public static string _AccountNumber { get; set; }
        public static string _ExpirationDate { get; set; }
        public static string _AccountType { get; set; }
        public static string _CCName { get; set; }
        public static string _Token { get; set; }
        public static int _ReturnCode { get; set; }
    }
}
