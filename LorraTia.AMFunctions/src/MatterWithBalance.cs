/*
 * Holds a matter's identity, open date, balance, surcharge-transfer flag, a flag for whether its
 * unpaid invoices agree with the balance due, and its invoices. All of these are set once in the
 * constructor and exposed through read-only properties. The balance is a double, while the Invoice
 * amounts are decimals.
 */
namespace LorraTia.AMFunctions {
    using System.Collections.Generic;

    using System;

    public class MatterWithBalance {


        private System.DateTime openDate;
        private double matterBalance;
        private bool unpaidInvInSynchWithBalanceDue;
        private IList<Invoice> invoices;

        private string matterNumber;
        private string matter;
        private bool transferSurcharge;

        public MatterWithBalance(string MatterNum, bool transferSurcharge,  string MatterDesc, System.DateTime Opened, double MatterBal,
            bool UnpaidInSynch, IList<Invoice> Invcs) {
            matterNumber = MatterNum;
            matter = MatterDesc;

            openDate = Opened;
            matterBalance = MatterBal;
            unpaidInvInSynchWithBalanceDue = UnpaidInSynch;
            // The list is stored by reference, not copied, so changes the caller makes to it show
            // up through Invoices.
            invoices = Invcs;
            this.transferSurcharge = transferSurcharge;
        }

        public string MatterNumber {
            get { return matterNumber; }
        }


        public string Matter {
            get { return matter; }
        }

        public bool TransferSurcharge {
            get { return transferSurcharge; }
        }

        public System.DateTime OpenDate {
            get { return openDate; }
        }

        public double MatterBalance {
            get { return matterBalance; }
        }

        public bool UnpaidInvInSynchWithBalanceDue {
            get { return unpaidInvInSynchWithBalanceDue; }
        }

        public IList<Invoice> Invoices {
            get { return invoices; }
        }

    }
}
