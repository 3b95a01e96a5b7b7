 /*
  * Holds "Open" and "Paid", the same keys as PayNowStatus_Map.
  */
 namespace LantaDor.APXN.Models.PayNow
{
    public static class PayNowPaymentStatus
    {
        public const string Open="Open";
        public const string Paid="Paid";
    }
}
