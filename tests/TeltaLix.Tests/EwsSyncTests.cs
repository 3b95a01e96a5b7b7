/*
 * Runs sync passes between a SQL database and an EWS mailbox and checks both sides. Rows in law1
 * and law2 become contacts, events and tasks, and mailbox items become rows. Deletions logged in
 * lawaudittrail remove contacts, and status and checkpoints are read from the SyncExch365Status
 * row of lawpersist. Each test builds a SyncWorld, sets up EWS, registers, seeds with Sql, then
 * calls Pass and inspects the results through Items and Scalar. Test parallelization is disabled
 * for the whole assembly, so these tests run one after another.
 */
using System;
using System.Linq;
using Microsoft.Exchange.WebServices.Data;
using Xunit;
using Xunit.Abstractions;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TeltaLix.Tests
{
    /// <summary>Sync passes for a user whose mailbox is on an on-premises server over EWS.</summary>
    public class EwsSyncTests
    {
        readonly ITestOutputHelper output;
        public EwsSyncTests(ITestOutputHelper output) { this.output = output; }

        /// <summary>
        /// Two days after today in yyyy-MM-dd, so seeded events and tasks fall in the future on
        /// whatever day the tests run.
        /// </summary>
        static string Day => DateTime.Today.AddDays(2).ToString("yyyy-MM-dd");

        /// <summary>
        /// UseEws then Register is the order every test follows; tests needing another password or
        /// adjusted settings make both calls themselves.
        /// </summary>
        SyncWorld NewWorld()
        {
            var w = new SyncWorld();
            w.UseEws();
            w.Register();
            return w;
        }

        /// <summary>
        /// Writes the pass's log to the test output and clears it, so each block of output shows
        /// only what one pass did.
        /// </summary>
        void Pass(SyncWorld w)
        {
            w.Pass();
            output.WriteLine(w.Log.ToString());
            w.Log.Clear();
        }

        [Fact]
        public void ContactMadeInDatabaseAppearsInMailbox()
        {
            using (var w = NewWorld())
            {
                // One row with an email must yield exactly one contact whose surname and first
                // email address match it.
                w.Sql("insert into law1(u_id, last, first, email, time_stamp) values ('AA00001', 'Smith', 'Anna', 'anna@x.test', '20260101000000')");
                Pass(w);
                var contact = w.Items(WellKnownFolderName.Contacts).Items.Cast<Contact>().Single();
                Assert.Equal("Smith", contact.Surname);
                Assert.Equal("anna@x.test", contact.EmailAddresses[EmailAddressKey.EmailAddress1].Address);
            }
        }

        [Fact]
        public void EventAndToDoMadeInDatabaseAppearInMailboxAndSecondPassCarriesOnlyWhatIsNew()
        {
            using (var w = NewWorld())
            {
                // Records of different times, as a company database holds them: the older ones come
                // back from the mailbox on the next pass, below the checkpoint.
                w.Sql("insert into law2(u_id, who, what, abwhen, time, duration, note, time_stamp) values ('AA00002', 'JD', 'MEETING', @day, ' 600', 1, 'Review the file', '20260101000000'), ('AA00004', 'JD', 'MEETING', @day, ' 800', 1, 'Sign the papers', '20260102000000')", ("day", DateTime.Parse(Day)));
                w.Sql("insert into law2(u_id, who, what, abwhen, time, duration, note, time_stamp) values ('AA00003', 'JD', 'CALL', @day, 'TODO', 0, 'Call the clerk', '20260101000000'), ('AA00005', 'JD', 'CALL', @day, 'TODO', 0, 'Call the bank', '20260102000000')", ("day", DateTime.Parse(Day)));
                Pass(w);
                var appointment = w.Items(WellKnownFolderName.Calendar).Items.Cast<Appointment>().Single(a => a.Subject.Contains("Review the file"));
                Assert.Equal(DateTime.Parse(Day).AddHours(10), appointment.Start);
                Assert.Contains(w.Items(WellKnownFolderName.Tasks).Items, t => t.Subject.Contains("Call the clerk"));

                // Snapshots every row's stamp in pk order, so later checks can show the second
                // pass rewrote no stamp of a row it had already carried.
                var stamps = w.Scalar("select string_agg(time_stamp, ',' order by pk) from law2");
                w.Sql("insert into law2(u_id, who, what, abwhen, time, duration, note, time_stamp) values ('AA00006', 'JD', 'MEETING', @day, ' 900', 1, 'Meet the expert', '20260103000000')", ("day", DateTime.Parse(Day)));
                Pass(w);
                // Three calendar items and still two tasks mean the second pass added only the new
                // meeting and duplicated nothing.
                Assert.Equal(3, w.Items(WellKnownFolderName.Calendar).Items.Count);
                Assert.Contains(w.Items(WellKnownFolderName.Calendar).Items, a => a.Subject.Contains("Meet the expert"));
                Assert.Equal(2, w.Items(WellKnownFolderName.Tasks).Items.Count);
                Assert.Equal(stamps, w.Scalar("select string_agg(time_stamp, ',' order by pk) from law2 where u_id <> 'AA00006'"));
                // The pass status is kept as JSON in lawpersist, and the test expects no Error
                // synchronizing text in it.
                Assert.DoesNotContain("Error synchronizing", (string)w.Scalar("select json from lawpersist where name = 'SyncExch365Status'"));
            }
        }

        [Fact]
        public void PassStoppedInsideAStampResumesWithTheRestOfThatStamp()
        {
            using (var w = NewWorld())
            {
                // Two names and two events share a stamp; the checkpoint of a pass that stopped after the first of each.
                w.Sql("insert into law1(u_id, last, first, time_stamp) values ('AA00001', 'Smith', 'Anna', '20260101000000'), ('AA00002', 'Jones', 'Bob', '20260101000000')");
                w.Sql("insert into law2(u_id, who, what, abwhen, time, duration, note, time_stamp) values ('AA00003', 'JD', 'MEETING', @day, ' 600', 1, 'Review the file', '20260101000000'), ('AA00004', 'JD', 'MEETING', @day, ' 800', 1, 'Sign the papers', '20260101000000')", ("day", DateTime.Parse(Day)));
                // The checkpoint sets a last stamp and last pk for contacts and calendar, both at
                // the shared stamp and the pk of the first row, so only rows of that stamp after
                // that pk remain, here Jones and Sign the papers. Tasks get only a stamp, and no
                // task rows are seeded.
                w.Sql("insert into lawpersist(name, operator, json) values ('SyncExch365Status', 'JDOE', @j)", ("j", Newtonsoft.Json.JsonConvert.SerializeObject(new
                {
                    ContactsLastTSProcessed = "20260101000000", ContactsLastPKProcessed = w.Scalar("select pk from law1 where u_id = 'AA00001'"),
                    CalendarsLastTSProcessed = "20260101000000", CalendarsLastPKProcessed = w.Scalar("select pk from law2 where u_id = 'AA00003'"),
                    TasksLastTSProcessed = "20260101000000"
                })));
                Pass(w);
                // Single shows that Smith and Review the file were not sent again.
                Assert.Equal("Jones", w.Items(WellKnownFolderName.Contacts).Items.Cast<Contact>().Single().Surname);
                Assert.Contains("Sign the papers", w.Items(WellKnownFolderName.Calendar).Items.Single().Subject);
            }
        }

        [Fact]
        public void EthicalWallPassesMattersOfEveryGroupOfTheUserAndNoOthers()
        {
            using (var w = NewWorld())
            {
                // Turns the ethical wall on and puts JDOE in the LIT and TAX groups; the three
                // matters carry access values G1, G2 and G9, and each event names its matter
                // through u_id3.
                w.Sql("update lawews set enabled = true;"
                    + "insert into lawcodes(u_id, code, codetype) values ('C1', 'LIT', 'WHO'), ('C2', 'TAX', 'WHO');"
                    + "insert into lawgroup(u_id, who, abgroup) values ('1', 'JDOE', 'LIT'), ('2', 'JDOE', 'TAX');"
                    + "insert into law3(u_id, matter, ewaxs) values ('M1', 'Lit matter', 'G1'), ('M2', 'Tax matter', 'G2'), ('M3', 'Walled matter', 'G9')");
                w.Sql("insert into law2(u_id, u_id3, who, what, abwhen, time, duration, note, ewaxs, time_stamp) values ('AA00002', 'M1', 'JD', 'MEETING', @day, ' 600', 1, 'Lit hearing', '<>', '20260101000000'), ('AA00003', 'M2', 'JD', 'MEETING', @day, ' 800', 1, 'Tax review', '<>', '20260101000000'), ('AA00004', 'M3', 'JD', 'MEETING', @day, ' 900', 1, 'Walled talk', '<>', '20260101000000')", ("day", DateTime.Parse(Day)));
                // Events of M1 and M2 must reach the calendar while the event of M3 must not.
                Pass(w);
                var subjects = w.Items(WellKnownFolderName.Calendar).Items.Select(i => i.Subject).ToList();
                Assert.Contains(subjects, s => s.Contains("Lit hearing"));
                Assert.Contains(subjects, s => s.Contains("Tax review"));
                Assert.DoesNotContain(subjects, s => s.Contains("Walled talk"));
            }
        }

        [Fact]
        public void ItemsMadeInMailboxAppearInDatabase()
        {
            using (var w = NewWorld())
            {
                // New names take the next id after the last one given, so the table holds one.
                w.Sql("insert into law1(u_id, id, last, first, time_stamp) values ('AA00009', 'ADAMS', 'Adams', 'Ann', '20260101000000')");
                Pass(w);
                // Items are made directly in the mailbox through the world's EWS service; the
                // second pass must bring each into the database.
                var svc = w.Ews();
                var contact = new Contact(svc) { GivenName = "Bob", Surname = "Jones", CompanyName = "Jones LLC" };
                contact.EmailAddresses[EmailAddressKey.EmailAddress1] = "bob@jones.test";
                contact.Save();
                var appointment = new Appointment(svc) { Subject = "Deposition", Start = DateTime.Parse(Day).AddHours(14), End = DateTime.Parse(Day).AddHours(15) };
                appointment.Save(SendInvitationsMode.SendToNone);
                new Task(svc) { Subject = "File the motion", DueDate = DateTime.Parse(Day) }.Save();
                Pass(w);
                Assert.Equal("Bob", w.Scalar("select first from law1 where last = 'Jones'"));
                Assert.Equal(1L, w.Scalar("select count(*) from law2 where upper(time) <> 'TODO' and what || note ilike '%Deposition%'"));
                Assert.Equal(1L, w.Scalar("select count(*) from law2 where upper(time) = 'TODO' and what || note ilike '%File the motion%'"));
            }
        }

        [Fact]
        public void EventSubjectsWithParenthesesAreDecoded()
        {
            using (var w = NewWorld())
            {
                w.Sql("insert into law1(u_id, id, last, first, time_stamp) values ('AA00009', 'ADAMS', 'Adams', 'Ann', '20260101000000')");
                Pass(w);
                var svc = w.Ews();
                new Appointment(svc) { Subject = "(Lunch with the clerk", Start = DateTime.Parse(Day).AddHours(12), End = DateTime.Parse(Day).AddHours(13) }.Save(SendInvitationsMode.SendToNone);
                // One subject opens a bracket it never closes; the other holds a last name with
                // its own brackets before a bracketed matter.
                new Appointment(svc) { Subject = "JD: (MEETING) Smith (Jr), Anna (M100) Review the lease", Start = DateTime.Parse(Day).AddHours(14), End = DateTime.Parse(Day).AddHours(15) }.Save(SendInvitationsMode.SendToNone);
                Pass(w);
                // An unclosed "(" is plain text; a "(" in the last name does not hide the matter
                // (not in the database, so name and matter go into the note line by line).
                Assert.Equal(1L, w.Scalar("select count(*) from law2 where note = '(Lunch with the clerk'"));
                // The note keeps Smith (Jr), Anna whole, then M100 without its brackets, then the
                // remaining text, on CRLF-separated lines.
                Assert.Equal("Smith (Jr), Anna\r\nM100\r\nReview the lease", w.Scalar("select note from law2 where note ilike '%the lease%'"));
            }
        }

        [Fact]
        public void ContactWithOnlyAFirstNameKeepsItInMailbox()
        {
            using (var w = new SyncWorld())
            {
                // lSyncBlankLast lets a contact with no surname sync: Bob must be stored as a
                // first name and keep that given name in the mailbox.
                w.UseEws(adjust: cfg => cfg.lSyncBlankLast = true);
                w.Register();
                w.Sql("insert into law1(u_id, id, last, first, time_stamp) values ('AA00009', 'ADAMS', 'Adams', 'Ann', '20260101000000')");
                Pass(w);
                new Contact(w.Ews()) { GivenName = "Bob" }.Save();
                Pass(w);
                Assert.Equal(1L, w.Scalar("select count(*) from law1 where first = 'Bob'"));
                Assert.Equal("Bob", w.Items(WellKnownFolderName.Contacts).Items.Cast<Contact>().Single(c => c.Surname != "Adams").GivenName);
            }
        }

        [Fact]
        public void ContactDeletedInDatabaseIsDeletedFromMailbox()
        {
            using (var w = NewWorld())
            {
                w.Sql("insert into law1(u_id, last, first, time_stamp) values ('AA00004', 'Brown', 'Carl', '20260101000000')");
                Pass(w);
                Assert.Single(w.Items(WellKnownFolderName.Contacts).Items);
                // The row goes and a D action for law1 is written to the audit trail; the pass is
                // expected to remove the matching contact.
                w.Sql("delete from law1 where u_id = 'AA00004'; insert into lawaudittrail(u_id, tablename, action, data, modifieddate) values ('AA00004', 'law1', 'D', '', now())");
                Pass(w);
                Assert.Empty(w.Items(WellKnownFolderName.Contacts).Items);
            }
        }
            [Fact]
        public void WrongMailboxPasswordIsRefusedAndFlagged()
        {
            using (var w = new SyncWorld())
            {
                // With this wrong mailbox password the pass must put no contact in the mailbox and
                // record invalidCredentials true in the status JSON.
                w.UseEws("not-the-password");
                w.Register();
                w.Sql("insert into law1(u_id, last, first, time_stamp) values ('AA00001', 'Smith', 'Anna', '20260101000000')");
                Pass(w);
                Assert.Empty(w.Items(WellKnownFolderName.Contacts).Items);
                Assert.Contains("\"invalidCredentials\": true", (string)w.Scalar("select json from lawpersist where name = 'SyncExch365Status'"));
            }
        }
            [Fact]
        public void PhoneFromMailboxIsStoredThroughTheDictionaryPicture()
        {
            using (var w = new SyncWorld())
            {
                // cWorkPhone sends the business phone to the dayphone column, and the lawdict row,
                // with its space-padded alias and field names, gives that column a picture.
                w.UseEws(adjust: cfg => cfg.cWorkPhone = "dayphone");
                w.Register();
                w.Sql("insert into law1(u_id, id, last, first, time_stamp) values ('AA00009', 'ADAMS', 'Adams', 'Ann', '20260101000000');"
                    + "insert into lawdict(dbf_alias, field_name, picture) values ('NAMES     ', 'DAYPHONE  ', '(999) 999-9999')");
                Pass(w);
                var contact = new Contact(w.Ews()) { GivenName = "Bob", Surname = "Jones" };
                contact.PhoneNumbers[PhoneNumberKey.BusinessPhone] = "1-555.123.4567";
                contact.Save();
                Pass(w);
                // From 1-555.123.4567 the ten digits after the leading 1 fill the picture's ten 9
                // places, giving (555) 123-4567.
                Assert.Equal("(555) 123-4567", w.Scalar("select dayphone from law1 where last = 'Jones'"));
            }
        }

        [Fact]
        public void CompanyChangedInMailboxReachesItsLabelWithNoCompanyColumn()
        {
            using (var w = NewWorld())
            {
                // Without a company column the company is kept in the first free label (here Label2).
                w.Sql("alter table law1 drop column company;"
                    + "insert into law1(u_id, id, last, first, label1, label2, time_stamp) values ('AA00001', 'SMITH', 'Smith', 'Anna', 'Anna Smith', 'Acme Corp', '20260101000000'),"
                    + " ('AA00003', 'ADAMS', 'Adams', 'Ann', 'Ann Adams', '', '20260102000000')");
                Pass(w);
                // The company held in label2 appears as the contact's company, and a change made
                // in the mailbox must travel back to label2.
                var c = w.Items(WellKnownFolderName.Contacts).Items.Cast<Contact>().Single(i => i.Surname == "Smith");
                Assert.Equal("Acme Corp", c.CompanyName);
                c.CompanyName = "Beta Inc";
                c.Update(ConflictResolutionMode.AlwaysOverwrite);
                Pass(w);
                Assert.Equal("Beta Inc", w.Scalar("select label2 from law1 where u_id = 'AA00001'"));
            }
        }

        [Theory]
        [InlineData(7)]
        [InlineData(-1)]
        public void EmailChangedInMailboxReachesDatabaseUnlessKeyedPrivate(int limit)
        {
            using (var w = new SyncWorld())
            {
                // With limit 7, Brown's row, keyed Private in akey0, keeps its old email while
                // Smith's, keyed VIP, takes the new one; with -1 both take it.
                w.UseEws(adjust: cfg => cfg.nPrivateEmailLimit = limit);
                w.Register();
                // Without these columns a negative limit has no flag and so tests no key field.
                if (limit < 0) w.Sql("alter table law1 drop column prenup, drop column agespouse, drop column driverslic");
                w.Sql("insert into law1(u_id, id, last, first, email, akey0, time_stamp) values ('AA00001', 'SMITH', 'Smith', 'Anna', 'anna@x.test', 'VIP', '20260101000000'),"
                    + " ('AA00002', 'BROWN', 'Brown', 'Carl', 'carl@x.test', 'Private', '20260101000000'), ('AA00003', 'ADAMS', 'Adams', 'Ann', '', '', '20260102000000')");
                Pass(w);
                foreach (var c in w.Items(WellKnownFolderName.Contacts).Items.Cast<Contact>().Where(c => c.Surname != "Adams"))
                {
                    c.EmailAddresses[EmailAddressKey.EmailAddress1] = c.GivenName.ToLower() + "@y.test";
                    c.Update(ConflictResolutionMode.AlwaysOverwrite);
                }
                Pass(w);
                Assert.DoesNotContain("Error synchronizing", (string)w.Scalar("select json from lawpersist where name = 'SyncExch365Status'"));
                Assert.Equal("anna@y.test", w.Scalar("select email from law1 where u_id = 'AA00001'"));
                Assert.Equal(limit < 0 ? "carl@y.test" : "carl@x.test", w.Scalar("select email from law1 where u_id = 'AA00002'"));
            }
        }
    }
}
