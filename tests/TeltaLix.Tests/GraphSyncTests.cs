/*
 * Checks that sync passes carry records both ways between the law1 and law2 database tables and a
 * Graph mailbox that SyncWorld provides. Each test builds a SyncWorld and switches it to Graph
 * with UseGraph, optionally with an expired or expiry-less token. It then registers the user,
 * seeds rows through Sql or mailbox items through Graph, runs one or more passes, and checks the
 * other side through Graph and Scalar. Nested using statements dispose the Graph scope before the
 * world itself.
 */
using System;
using System.Linq;
using Xunit;
using Xunit.Abstractions;

namespace TeltaLix.Tests
{
    /// <summary>Sync passes for a user whose Microsoft 365 mailbox is reached over Graph.</summary>
    public class GraphSyncTests
    {
        /// <summary>
        /// xUnit's per-test output sink; Pass writes each pass's sync log here so that it appears
        /// with the test's result.
        /// </summary>
        readonly ITestOutputHelper output;
        public GraphSyncTests(ITestOutputHelper output) { this.output = output; }

        static string Day => DateTime.Today.AddDays(2).ToString("yyyy-MM-dd");

        /// <summary>
        /// Runs one sync pass, then prints and empties the world's log.
        /// </summary>
        void Pass(SyncWorld w)
        {
            w.Pass();
            output.WriteLine(w.Log.ToString());
            // Without this, each later pass would print the earlier passes' log lines again.
            w.Log.Clear();
        }

        [Fact]
        public void RecordsMadeInDatabaseAppearInMailbox()
        {
            using (var w = new SyncWorld())
            using (w.UseGraph())
            {
                w.Register();
                // The single law1 row with an email address; after the pass it must be the
                // mailbox's only contact.
                w.Sql("insert into law1(u_id, last, first, email, time_stamp) values ('AA00001', 'Smith', 'Anna', 'anna@x.test', '20260101000000')");
                // Records of different times: the older ones come back from the mailbox below the checkpoint.
                w.Sql("insert into law2(u_id, who, what, abwhen, time, duration, note, time_stamp) values ('AA00002', 'JD', 'MEETING', @day, ' 600', 1, 'Review the file', '20260101000000'), ('AA00004', 'JD', 'MEETING', @day, ' 800', 1, 'Sign the papers', '20260102000000')", ("day", DateTime.Parse(Day)));
                w.Sql("insert into law2(u_id, who, what, abwhen, time, duration, note, time_stamp) values ('AA00003', 'JD', 'CALL', @day, 'TODO', 0, 'Call the clerk', '20260101000000'), ('AA00005', 'JD', 'CALL', @day, 'TODO', 0, 'Call the bank', '20260102000000')", ("day", DateTime.Parse(Day)));
                Pass(w);
                // Single() also asserts that exactly one contact exists, so the contact was not
                // pushed twice.
                Assert.Equal("Smith", (string)w.Graph("GET", "/me/contacts")["value"].Single()["surname"]);
                Assert.Contains(w.Graph("GET", "/me/events")["value"], e => ((string)e["subject"]).Contains("Review the file"));
                // The mailbox is expected to hold exactly one To Do list; its id is needed to read
                // that list's tasks.
                string list = (string)w.Graph("GET", "/me/todo/lists")["value"].Single()["id"];
                Assert.Contains(w.Graph("GET", $"/me/todo/lists/{list}/tasks")["value"], t => ((string)t["title"]).Contains("Call the clerk"));

                // Snapshot of every time_stamp in pk order, taken before the second pass, to show
                // later that the pass leaves existing rows' stamps alone.
                var stamps = w.Scalar("select string_agg(time_stamp, ',' order by pk) from law2");
                w.Sql("insert into law2(u_id, who, what, abwhen, time, duration, note, time_stamp) values ('AA00006', 'JD', 'MEETING', @day, ' 900', 1, 'Meet the expert', '20260103000000')", ("day", DateTime.Parse(Day)));
                Pass(w); // a second pass carries the new event and nothing else
                // Three events: the two timed rows from the first pass plus AA00006; the earlier
                // events are not created again.
                Assert.Equal(3, w.Graph("GET", "/me/events")["value"].Count());
                Assert.Contains(w.Graph("GET", "/me/events")["value"], e => ((string)e["subject"]).Contains("Meet the expert"));
                // Four seeded rows plus AA00006; items read back from the mailbox add no rows.
                Assert.Equal(5L, w.Scalar("select count(*) from law2"));
                // AA00006 is left out because it was inserted after the snapshot; the other rows
                // must keep their stamps unchanged in pk order.
                Assert.Equal(stamps, w.Scalar("select string_agg(time_stamp, ',' order by pk) from law2 where u_id <> 'AA00006'"));
                Assert.DoesNotContain("Error synchronizing", (string)w.Scalar("select json from lawpersist where name = 'SyncExch365Status'"));
                // The contact's mapping is found and removed under the name it was saved with.
                var ads = new TeltaLixAds("Host=127.0.0.1;Username=postgres;Password=x;Database=lt_teltalix_tests;SearchPath=" + w.Schema);
                // The mapping is looked up by the user id "JDOE", the mailbox and the kind
                // "contact", and it must point to the Graph contact's id.
                Assert.Equal((string)w.Graph("GET", "/me/contacts")["value"].Single()["id"], ads.GetExchIDByUID("JDOE", w.Mailbox, "contact", "AA00001", out _));
                // A return of 1 means one mapping was removed for the single UID given.
                Assert.Equal(1, ads.RemoveFromLawGraph("contact", "JDOE", w.Mailbox, new[] { "AA00001" }));
            }
        }
            [Fact]
        public void ItemsMadeInMailboxAppearInDatabase()
        {
            using (var w = new SyncWorld())
            using (w.UseGraph())
            {
                w.Register();
                // A first pass runs with only this row, so the contacts, event and task posted
                // after it are new mailbox items for the second pass.
                w.Sql("insert into law1(u_id, id, last, first, time_stamp) values ('AA00009', 'ADAMS', 'Adams', 'Ann', '20260101000000')");
                Pass(w);
                w.Graph("POST", "/me/contacts", new { givenName = "Bob", surname = "Jones", emailAddresses = new[] { new { address = "bob@jones.test", name = "Bob Jones" } } });
                w.Graph("POST", "/me/contacts", new { givenName = "Cara", surname = "Lane", emailAddresses = new[] { new { address = "cara@lane.test", name = "Cara Lane" } } });
                // A one-hour event from 14:00 to 15:00 UTC on Day.
                w.Graph("POST", "/me/events", new
                {
                    subject = "Deposition",
                    start = new { dateTime = Day + "T14:00:00", timeZone = "UTC" },
                    end = new { dateTime = Day + "T15:00:00", timeZone = "UTC" }
                });
                string list = (string)w.Graph("GET", "/me/todo/lists")["value"].Single()["id"];
                w.Graph("POST", $"/me/todo/lists/{list}/tasks", new { title = "File the motion", dueDateTime = new { dateTime = Day + "T00:00:00", timeZone = "UTC" } });
                // This pass must pull both contacts, the event and the task into the database.
                Pass(w);
                Assert.Equal("Bob", w.Scalar("select first from law1 where last = 'Jones'"));
                Assert.Equal("bob@jones.test", w.Scalar("select email from law1 where last = 'Jones'"));
                Assert.Equal("cara@lane.test", w.Scalar("select email from law1 where last = 'Lane'"));
                Assert.Equal(1L, w.Scalar("select count(*) from law2 where upper(time) <> 'TODO' and what || note ilike '%Deposition%'"));
                Assert.Equal(1L, w.Scalar("select count(*) from law2 where upper(time) = 'TODO' and what || note ilike '%File the motion%'"));
            }
        }
            [Fact]
        public void ContactsAlreadyInMailboxArriveOnFirstPass()
        {
            using (var w = new SyncWorld())
            using (w.UseGraph())
            {
                w.Register();
                w.Sql("insert into law1(u_id, id, last, first, time_stamp) values ('AA00009', 'ADAMS', 'Adams', 'Ann', '20260101000000')");
                w.Graph("POST", "/me/contacts", new { givenName = "Bob", surname = "Jones", emailAddresses = new[] { new { address = "bob@jones.test", name = "Bob Jones" } } });
                w.Graph("POST", "/me/contacts", new { givenName = "Cara", surname = "Lane", emailAddresses = new[] { new { address = "cara@lane.test", name = "Cara Lane" } } });
                // Contacts posted before any pass must arrive on this first pass.
                Pass(w);
                Assert.Equal("bob@jones.test", w.Scalar("select email from law1 where last = 'Jones'"));
                Assert.Equal("cara@lane.test", w.Scalar("select email from law1 where last = 'Lane'"));
            }
        }
            [Fact]
        public void EventDeletedInDatabaseIsDeletedFromMailbox()
        {
            using (var w = new SyncWorld())
            using (w.UseGraph())
            {
                w.Register();
                // One timed row that becomes a single event on the first pass.
                w.Sql("insert into law2(u_id, who, what, abwhen, time, duration, note, time_stamp) values ('AA00002', 'JD', 'MEETING', @day, '600', 1, 'Review the file', '20260101000000')", ("day", DateTime.Parse(Day)));
                Pass(w);
                Pass(w); // the mailbox's echo of the new event is behind us: the delete goes by the audit trail
                // The second pass must not add a duplicate event.
                Assert.Single(w.Graph("GET", "/me/events")["value"]);
                // The audit trail is read by whole seconds after the last pass: the passes here are a second apart.
                System.Threading.Thread.Sleep(1100);
                // The row is deleted, and its 'D' audit row is written with now() as modifieddate;
                // the pass is expected to find the deletion through that trail.
                w.Sql("delete from law2 where u_id = 'AA00002'; insert into lawaudittrail(u_id, tablename, action, data, modifieddate) values ('AA00002', 'law2', 'D', '', now())");
                // The next pass then starts more than a whole second after the audit row's time.
                System.Threading.Thread.Sleep(1100);
                Pass(w);
                Assert.Empty(w.Graph("GET", "/me/events")["value"]);
            }
        }
            [Fact]
        public void ExpiredTokenIsRenewedAndTheNewOneSaved()
        {
            using (var w = new SyncWorld())
            using (w.UseGraph(expired: true))
            {
                w.Register();
                // The persisted sync settings, saved before the pass, are compared afterwards to
                // show that a renewed token was written back.
                string before = (string)w.Scalar("select json from lawpersist where name = 'SyncExch365'");
                w.Sql("insert into law1(u_id, last, first, time_stamp) values ('AA00001', 'Smith', 'Anna', '20260101000000')");
                Pass(w);
                // The mailbox is read with the token now stored in accounts.json; one contact
                // there shows the pass got through with the renewed token.
                Assert.Single(w.Graph("GET", "/me/contacts", token: NewToken(w))["value"]);
                Assert.NotEqual(before, w.Scalar("select json from lawpersist where name = 'SyncExch365'"));
            }
        }

        [Fact]
        public void TokenWithoutExpiryIsCheckedWithTheServerAndRenewed()
        {
            using (var w = new SyncWorld())
            using (w.UseGraph(staleNoExpiry: true))
            {
                w.Register();
                // A single contact is enough to force a pass that needs a valid token.
                w.Sql("insert into law1(u_id, last, first, time_stamp) values ('AA00001', 'Smith', 'Anna', '20260101000000')");
                Pass(w);
                Assert.Single(w.Graph("GET", "/me/contacts", token: NewToken(w))["value"]);
            }
        }

        /// <summary>
        /// Reads the access token of the first account in MailRoot/graph/accounts.json.
        /// </summary>
        static string NewToken(SyncWorld w) =>
            (string)Newtonsoft.Json.Linq.JArray.Parse(System.IO.File.ReadAllText(System.IO.Path.Combine(w.MailRoot, "graph", "accounts.json")))[0]["accessToken"];
    }
}
