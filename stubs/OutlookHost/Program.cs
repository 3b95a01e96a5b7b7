// Stand-in for the mail client that hosts the add-in (the mail client and its add-in runtime can't
// be had here), as one short example: it sets up what the practice program's installer would
// (registry values, folders, version file), loads the add-in as the add-in runtime does, clicks
// the ribbon's buttons, sends a mail, writes a contact, delivers a mail, and prints what the
// companion program received.
//   OutlookHost [work folder]   (default: a new folder under the temp folder)
using System;
using System.IO;
using System.Reflection;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Tools.Outlook;
using Microsoft.Office.Tools.Ribbon;
using Microsoft.Win32;

namespace OutlookHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string work = args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "outlookhost-" + Guid.NewGuid().ToString("N"));
            string dataDir = work + "\\v23\\Data\\";
            Directory.CreateDirectory(Path.Combine(work, "Email"));
            Directory.CreateDirectory(Path.Combine(work, "Docs"));
            Directory.CreateDirectory(Path.Combine(work, "v23", "Data"));
            File.WriteAllText(Path.Combine(work, "v23", "Data", "lawsys.ini"), "[Main]\nCustID=DEMO\n");
            string versionDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Abacus", "Abacus Outlook Addin");
            Directory.CreateDirectory(versionDir);
            File.WriteAllText(Path.Combine(versionDir, "VersionInfo.txt"), "23.1.0\n");
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\\Abacus Data Systems\\OutlookAddIn"))
            {
                key.SetValue("OutlookOperator", "DEMO");
                key.SetValue("OutlookDataDir", dataDir);
                key.SetValue("OutlookAbacusPath", work + "\\v23\\");
            }
            string record = Path.Combine(work, "AbacusMO.log");
            Environment.SetEnvironmentVariable("ABACUSMO_RECORD", record);

            var app = new Application();
            var factory = new Factory();
            Type addInType = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LorveLia.dll")).GetType("LorveLia.LorveLia");
            var addIn = (OutlookAddInBase)Activator.CreateInstance(addInType, factory, new HostServices(app));
            addIn.Start();
            Console.WriteLine("add-in started; Link tooltip: " + ((RibbonButton)factory.GetRibbonFactory().Find("btnLink")).SuperTip.Replace("\r\n", " | "));

            ((RibbonButton)factory.GetRibbonFactory().Find("btnLink")).PerformClick();
            ((RibbonButton)factory.GetRibbonFactory().Find("btnAttach")).PerformClick();

            var mail = (MailItem)app.CreateItem(OlItemType.olMailItem);
            mail.Subject = "Settlement draft";
            mail.SendUsingAccount = new Account { SmtpAddress = "demo@firm.example" };
            mail.Mileage = "1{M-1001}";
            Console.WriteLine("mail sent: " + app.Send(mail));

            var contact = (ContactItem)app.CreateItem(OlItemType.olContactItem);
            contact.FullName = "Ann Smith";
            contact.Save();
            app.Inspectors.Open(contact);
            contact.FullName = "Ann B. Smith";
            contact.Save();
            Console.WriteLine("contact saved: " + contact.Saved);

            var incoming = (MailItem)app.CreateItem(OlItemType.olMailItem);
            incoming.Mileage = "1{M-1001}";
            incoming.BillingInformation = "billed";
            app.Deliver(incoming);
            Console.WriteLine("incoming mail's Mileage after NewMailEx: '" + incoming.Mileage + "'");

            addIn.Stop();
            Console.WriteLine("the companion received:");
            Console.Write(File.Exists(record) ? File.ReadAllText(record) : "(nothing)\n");
            return 0;
        }

        private sealed class HostServices : IServiceProvider
        {
            private readonly Application app;
            public HostServices(Application app) { this.app = app; }
            public object GetService(Type serviceType) { return serviceType == typeof(Application) ? app : null; }
        }
    }
}
