/*
 * Holds a PayNow transaction as plain settable properties with no logic. Statuses are plain ints
 * and the Displayed, Processed, Voided and Refunded flags are independent booleans, so nothing
 * here keeps them consistent.
 */
using System;

namespace APX_Service.Core.Models
{
    public class PayNowTransaction
    {
        public int ID { get; set; }
        public string ClientNumber { get; set; }
        public string MatterNumber { get; set; }
        public string InvoiceNumber { get; set; }
        public double Amount { get; set; }
        public string PayNowTokenId { get; set; }
        public int PayNowStatus { get; set; }
        public double PostBillsID { get; set; }
        public DateTime Date { get; set; }
        public int LocalStatus { get; set; }
        public bool Displayed { get; set; }
        public bool Processed { get; set; }
        public bool Voided { get; set; }
        public bool Refunded { get; set; }
        public string PayNowType { get; set; }
        public string TransactionHistoryID { get; set; }
        public DateTime ExpiryDate { get; set; }
    }
}
