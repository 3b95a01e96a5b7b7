/*
 * Flags that say which follow-up actions a transaction allows, plus its status text.
 */
namespace LantaDor.Models.Payment
{
    public class TransactionStatus
    {
        public bool IsVoidable { get; set; }
        public bool IsRefundable { get; set; }
        public bool IsReversible { get; set; }
        public string TxnStatus { get; set; }
    }
}
