/*
 * Checks the core models without a database: setup validation per gateway provider, how gateway
 * payments turn into bookings, and INI reads and writes by section.
 */
using System;
using System.IO;
using APX_Service.Core.Models;
using APX_Service.Core.Utils;
using LantaDor.Common;
using Xunit;
using ApxnPayment = LantaDor.APXN.Models.RecurringPayments.Payment;

namespace APX_Service.Core.Tests
{
    public class CoreTests
    {
        /// <summary>
        /// Fills only the gateway 2.0 values (the Apxn ones, plus firm and deposit accounts), so
        /// provider 6 validates and provider 5 lacks the gateway 1.0 fields.
        /// </summary>
        private static SystemSetup Setup(int provider) => new SystemSetup
        {
            CCProvider = provider, ApxnStatus = 2, ApxnUrl = "http://127.0.0.1:5110/dev", ApxnMerchantId = "M1", CustomerId = "C100",
            ApplicationId = "app", FirmName = "Lee Law", OperatingDepositAccount = "1000", TrustDepositAccount = "2000"
        };

        [Fact]
        public void CompleteApxnSetupIsValid()
        {
            Assert.Null(Record.Exception(() => Setup(6).Validate()));
        }

        [Fact]
        public void ApxSetupNeedsItsOwnValues()
        {
            // Validate gathers every failure into one exception; for provider 5 only the gateway
            // 1.0 checks run.
            var ex = Assert.Throws<Exception>(() => Setup(5).Validate());
            Assert.Contains("APX Status must be 2", ex.Message);
            Assert.Contains("APXUrl is required.", ex.Message);
            Assert.DoesNotContain("APXNUrl", ex.Message);
        }

        [Fact]
        public void RecurringPaymentInCentsBooksDollars()
        {
            var payment = new RecurringPayment { PaymentAmount = 12550, PaymentDate = new DateTime(2026, 3, 4), TransactionHistoryId = "77" };
            var matter = new MatterInfo { ClientNumber = "C1", MatterNumber = "M1" };
            // PaymentAmount arrives in cents: 12550 becomes 125.5 in both the client payment and
            // the trust deposit.
            Assert.Equal(125.5, new ClientPayment(payment, matter, "1000").PaymentAmount);
            var deposit = new TrustDeposit(payment, matter, "2000");
            Assert.Equal(125.5, deposit.Amount);
            Assert.Equal("03/04/2026", deposit.Date);
        }

        [Fact]
        public void ApxnPaymentBooksOriginalAmountAndKeepsSurchargeApart()
        {
            var payment = new ApxnPayment { Amount = 103, OriginalAmount = 100, SurchargeFee = 3, TransactionId = "TX1", CreatedDate = "2026-03-04T10:00:00", Matter = new Matter { MatterNumber = "M1" }, Description = "Retainer" };
            var booked = new ClientPayment(payment, "1000");
            // The payment is booked at OriginalAmount (100), the surcharge (3) stays in its own
            // field, and the card detail carries the full charge, 100 + 3 = 103.
            Assert.Equal(100, booked.PaymentAmount);
            Assert.Equal(3, booked.SurchargeFee);
            Assert.Equal("APX Automatic Payment - Retainer", booked.Description);
            Assert.Equal(103, new CCDetail(payment, "1000").Amount);
        }

        [Fact]
        public void IniValuesAreWrittenAndReadBySection()
        {
            var path = Path.GetTempFileName();
            File.WriteAllText(path, "[APX]\nURL=http://a.example\n[APXN]\nURL=http://b.example\n");
            // Overwrites the URL already in the APXN section and leaves the APX one alone; the
            // next call adds a section that did not exist.
            IniFile.WriteValue(path, "APXN", "URL", "http://127.0.0.1:5110/dev");
            IniFile.WriteValue(path, "Other", "Key", "1");
            Assert.Equal("http://a.example", IniFile.ReadValue(path, "APX", "URL"));
            // Section and key match regardless of case.
            Assert.Equal("http://127.0.0.1:5110/dev", IniFile.ReadValue(path, "apxn", "url"));
            Assert.Equal("1", IniFile.ReadValue(path, "Other", "Key"));
            // A missing key reads as an empty string, not null.
            Assert.Equal("", IniFile.ReadValue(path, "APX", "Missing"));
            File.Delete(path);
        }
    }
}
