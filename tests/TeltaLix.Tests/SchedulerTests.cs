/*
 * Runs one scheduler pass against a SyncWorld customer. It checks that a customer whose ServerIDs
 * no longer match is dropped, and that an unreadable registry value is logged and skipped.
 */
using Xunit;

namespace TeltaLix.Tests
{
    /// <summary>The scheduler's handling of the customers it reads from the registry.</summary>
    public class SchedulerTests
    {
        [Fact]
        public void CustomerWhoseServerIdNoLongerMatchesIsDisabled()
        {
            using (var w = new SyncWorld())
            {
                w.UseEws();
                // The registry value still carries the world's Guid, which this ServerIDs row no
                // longer contains.
                w.Sql("update lawsysini set value = 'another-server|x' where key = 'ServerIDs'");
                w.Register();
                w.Pass();
                Assert.False(w.Registered());
                // Only the registry value goes; the database's Enabled setting is left at "1".
                Assert.Equal("1", w.Scalar("select value from lawsysini where key = 'Enabled'"));
            }
        }

        [Fact]
        public void BadRegistryValueIsLoggedAndSkipped()
        {
            using (var w = new SyncWorld())
            {
                w.Register("{ not a customer");
                w.Pass();
                Assert.Contains("Exception while procesing registry", w.Log.ToString());
                Assert.DoesNotContain("running synch for " + w.ValueName, w.Log.ToString());
            }
        }
    }
}
