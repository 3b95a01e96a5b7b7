/*
 * Holds one invoice's number, date, original amount, paid amount and outstanding balance, all set
 * in the constructor and exposed read-only. PymtAmount is the only value callers can change
 * afterwards. The original and paid amounts are nullable, while the balance always has a value.
 */
namespace LorraTia.AMFunctions {
    using System;

    public class Invoice {

        private int invoiceNumber;
        private DateTime invoiceDate;
        private decimal? invoiceAmount; // orginal amount
        private decimal? invoicePaidAmount; // amount paid
        private decimal invoiceBalance; // outstanding balance
        public decimal PymtAmount { get; set; }

        public Invoice(int InvNo, DateTime InvDate, decimal? InvAmt, decimal? InvPaidAmt, decimal InvBalance, decimal PymtAmount) {
            invoiceNumber = InvNo;
            invoiceDate = InvDate;
            // A null argument leaves the field at its default of null, so InvoiceAmount and
            // InvoicePaidAmount report null when no amount was given.
            if (InvAmt != null) {
                invoiceAmount = InvAmt;
            }
            if (InvPaidAmt != null) {
                invoicePaidAmount = InvPaidAmt;
            }
            invoiceBalance = InvBalance;
            this.PymtAmount = PymtAmount;
        }

        public int InvoiceNumber {
            get { return invoiceNumber; }
        }

        public DateTime InvoiceDate {
            get { return invoiceDate; }
        }

        public decimal? InvoiceAmount {
            get { return invoiceAmount; }
        }

        public decimal? InvoicePaidAmount {
            get { return invoicePaidAmount; }
        }

        public decimal InvoiceBalance {
            get { return invoiceBalance; }
        }
    }
}
