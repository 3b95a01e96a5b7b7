/*
 * Plain data shapes for a matter payment: a card id, client number and billing email, plus one
 * InvoicesForMatter carrying the matter's balance and its list of Invoice entries.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace LorraTia.Domain.Matter.Model
{
    public class MatterPaymentModel
    {
        public int cardId { get; set;  }
        public string clientNumber { get; set; }
        public string billingEmailAddress { get; set; }
        public InvoicesForMatter invoicesForMatter { get; set; }
    }
    public class  InvoicesForMatter
    {
        public string matterNumber;
        public string matter;
        public DateTime openDate;
        public double matterBalance;
        public bool unpaidInvInSynchWithBalanceDue;
        public IList<Invoice> invoices;
        public bool transferSurcharge;
    }
    public class Invoice
    {
        public int invoiceNumber;
        public DateTime invoiceDate;
        /// <summary>
        /// invoiceAmount and invoicePaidAmount may be null, while invoiceBalance and pymtAmount
        /// always hold a value and default to 0.
        /// </summary>
        public decimal? invoiceAmount;
        public decimal? invoicePaidAmount;
        public decimal invoiceBalance;
        public decimal pymtAmount;
    }
}
