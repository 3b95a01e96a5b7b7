using System;
using System.Linq;
using Microsoft.Exchange.WebServices.Data;
using Xunit;
using Xunit.Abstractions;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TeltaLix.Tests
{
    public class EwsSyncTests
    {
        readonly ITestOutputHelper output;
        public EwsSyncTests(ITestOutputHelper output) { this.output = output; }

        [Fact]
        public void ContactMadeInDatabaseAppearsInMailbox()
        {
            using (var w = new SyncWorld())
            {
                w.UseEws();
                w.Sql("insert into law1(u_id, last, first, email, time_stamp) values ('AA00001', 'Smith', 'Anna', 'anna@x.test', '20260101000000')");
                w.Register();
                w.Pass();
                output.WriteLine(w.Log.ToString());
                var contacts = w.Items(WellKnownFolderName.Contacts).Items.Cast<Contact>().ToList();
                Assert.Contains(contacts, c => c.Surname == "Smith" && c.GivenName == "Anna");
            }
        }
    }
}
