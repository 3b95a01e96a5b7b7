using System;
using System.IO;
using System.Linq;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Tools.Outlook;
using Microsoft.Office.Tools.Ribbon;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LorveLia.Tests
{
    /// <summary>The add-in loaded into the mail-client stand-in, with the companion stand-in beside it.</summary>
    public class AddInTests : IDisposable
    {
        private const string Key = @"Software\\Abacus Data Systems\\OutlookAddIn";
        /// <summary>
        /// This path is shared by the whole machine, not kept under the temp folder. Every
        /// constructor rewrites it, and the startup test deletes it to check that startup fails
        /// without it.
        /// </summary>
        private static readonly string VersionFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Abacus", "Abacus Outlook Addin", "VersionInfo.txt");
        /// <summary>
        /// Each test object gets a new folder, so each test's mail folders and call record start
        /// empty.
        /// </summary>
        private readonly string work = Path.Combine(Path.GetTempPath(), "lorvelia-" + Guid.NewGuid().ToString("N"));
        private readonly string record;
        private readonly Application app = new Application();
        // One host for the whole run: the add-in keeps its ribbon in a static, as it does in the mail client.
        private static readonly Factory factory = new Factory();

        /// <summary>
        /// The version text is padded with spaces and a newline, and the startup test expects
        /// 23.4.1 in the tooltip, so the add-in must trim it. The stale Link value is there so that
        /// test can see startup delete it.
        /// </summary>
        public AddInTests()
        {
            Directory.CreateDirectory(Path.Combine(work, "Email"));
            Directory.CreateDirectory(Path.Combine(work, "Docs"));
            Directory.CreateDirectory(Path.GetDirectoryName(VersionFile));
            File.WriteAllText(VersionFile, " 23.4.1 \n");
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(Key))
            {
                key.SetValue("OutlookOperator", "JDOE");
                key.SetValue("OutlookDataDir", work + "\\v23\\Data\\");
                key.SetValue("OutlookAbacusPath", work + "\\v23\\");
                key.SetValue("Link", "stale");
            }
            record = Path.Combine(work, "calls.log");
            Environment.SetEnvironmentVariable("ABACUSMO_RECORD", record);
        }

        public void Dispose()
        {
            // A canned answer set by one test would otherwise stay in the process environment and
            // change the companion's replies in the next test.
            foreach (string action in new[] { "SEND", "CI_WRITE", "LINK" })
                Environment.SetEnvironmentVariable("ABACUSMO_ANSWER_" + action, null);
            Directory.Delete(work, true);
        }

        private LorveLia StartAddIn()
        {
            // Each call builds a new add-in on the shared static factory, so Button looks the
            // ribbon up through the same host every time.
            var addIn = new LorveLia(factory, new Services(app));
            addIn.Start();
            return addIn;
        }

        /// <summary>
        /// An absent record means the companion was never called. An empty array is returned then,
        /// so the equality checks work instead of failing on a missing file.
        /// </summary>
        private string[] Calls() { return File.Exists(record) ? File.ReadAllLines(record) : new string[0]; }

        private RibbonButton Button(string name) { return (RibbonButton)factory.GetRibbonFactory().Find(name); }

        [Fact]
        public void StartupReadsItsSettingsAndNeedsItsVersionFile()
        {
            StartAddIn();
            Assert.Contains("Abacus User: JDOE", Button("btnLink").SuperTip);
            Assert.Contains("Add-in Version: 23.4.1", Button("btnAttach").SuperTip);
            // The data folder setting ends in v23\Data\, yet the tooltip is expected to list the
            // Email folder directly under the work folder, after a line break.
            Assert.Contains("\r\n" + work + "\\Email\\", Button("btnLink").SuperTip);
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(Key))
                Assert.Null(key.GetValue("Link"));

            // With the version file gone, a fresh start must throw instead of running without a
            // version. The next constructor writes the file again.
            File.Delete(VersionFile);
            Assert.Throws<FileNotFoundException>(() => StartAddIn());
        }

        [Fact]
        public void RibbonButtonsCallTheCompanionOnceForADoubleClick()
        {
            StartAddIn();
            // Two clicks in a row on one button count as a double click and reach the companion
            // once, so the record holds one LINK before the ATTACH.
            Button("btnLink").PerformClick();
            Button("btnLink").PerformClick();
            Button("btnAttach").PerformClick();
            Assert.Equal(new[] { "LINK", "ATTACH" }, Calls());
        }

        [Fact]
        public void SentMailIsReportedAgainWhenItsCopyLandsInSentItems()
        {
            StartAddIn();
            var mail = (MailItem)app.CreateItem(OlItemType.olMailItem);
            mail.SendUsingAccount = new Account { SmtpAddress = "jdoe@firm.example" };
            mail.Mileage = "1{M-7}";
            Assert.True(app.Send(mail));

            // This sender is an SMTP address and is reported as it is, while the first mail was
            // reported by its sending account's address.
            var other = (MailItem)app.CreateItem(OlItemType.olMailItem);
            other.SenderEmailType = "SMTP";
            other.SenderEmailAddress = "clerk@firm.example";
            Assert.True(app.Send(other));

            // An Exchange sender is read through the safe-mail object and resolved to its SMTP address.
            var exchange = (MailItem)app.CreateItem(OlItemType.olMailItem);
            exchange.SenderEmailType = "EX";
            exchange.SenderEmailAddress = "/O=FIRM/CN=CLERK2";
            app.Session.ExchangeUsers[exchange.SenderEmailAddress] = "clerk2@firm.example";
            Assert.True(app.Send(exchange));

            // Only the first mail, with its 1{M-7} Mileage, gets an SI_ADD line, right after its
            // own SEND. The other two are reported by SEND alone.
            Assert.Equal(new[] { "SEND " + mail.EntryID + " jdoe@firm.example", "SI_ADD " + mail.EntryID + " jdoe@firm.example",
                                 "SEND " + other.EntryID + " clerk@firm.example", "SEND " + exchange.EntryID + " clerk2@firm.example" }, Calls());
        }

        [Fact]
        public void CompanionCancelsASendByClipboardAndASaveByExitCode()
        {
            StartAddIn();
            // With clip:1 set, the companion answers through the clipboard and the add-in must
            // cancel the send, so Send returns false.
            Environment.SetEnvironmentVariable("ABACUSMO_ANSWER_SEND", "clip:1");
            var mail = (MailItem)app.CreateItem(OlItemType.olMailItem);
            mail.SendUsingAccount = new Account { SmtpAddress = "jdoe@firm.example" };
            Assert.False(app.Send(mail));

            var contact = (ContactItem)app.CreateItem(OlItemType.olContactItem);
            // This first save happens before the inspector opens and before the exit-code answer
            // is set, so the canned answer cannot affect it.
            contact.Save();
            app.Inspectors.Open(contact);
            Environment.SetEnvironmentVariable("ABACUSMO_ANSWER_CI_WRITE", "exit:1");
            contact.Save();
            // Exit code 1 cancels the write, so the contact stays unsaved, and the last record
            // line names the contact.
            Assert.False(contact.Saved);
            Assert.Equal("CI_WRITE " + contact.EntryID, Calls().Last());
        }

        [Fact]
        public void MailWindowOpenAtStartupClosesWithoutError()
        {
            // The window opens before StartAddIn, so the add-in never sees it open, yet closing it
            // must still raise nothing.
            var window = app.Inspectors.Open(app.CreateItem(OlItemType.olMailItem));
            StartAddIn();
            Assert.Null(Record.Exception(() => window.Close()));
        }

        [Fact]
        public void IncomingMailLosesItsMileageAndBilling()
        {
            StartAddIn();
            var linked = (MailItem)app.CreateItem(OlItemType.olMailItem);
            linked.Mileage = "0{M-7}";
            linked.BillingInformation = "billed";
            var plain = (MailItem)app.CreateItem(OlItemType.olMailItem);
            plain.Mileage = "X-other";
            // On delivery, the mail with the 0{M-7} value loses both Mileage and
            // BillingInformation, while the X-other value is left as it was.
            app.Deliver(linked);
            app.Deliver(plain);
            Assert.Equal("", linked.Mileage);
            Assert.Equal("", linked.BillingInformation);
            Assert.Equal("X-other", plain.Mileage);
        }

        private sealed class Services : IServiceProvider
        {
            private readonly Application app;
            public Services(Application app) { this.app = app; }
            public object GetService(Type serviceType) { return serviceType == typeof(Application) ? app : null; }
        }
    }
}
