/*
 * Checks that the cron scheduler runs each task that is due and skips one whose custom condition
 * returns false, even though it is registered first.
 */
using System;
using System.Threading;
using Dordetro.Core.Cron;
using Xunit;

namespace Docunet.Tests.Core
{
    public class CronSchedulerTests
    {
        [Fact]
        public void RunsEveryDueTaskAndSkipsOneWhoseConditionFails()
        {
            var due = new ManualResetEventSlim();
            var alsoDue = new ManualResetEventSlim();
            var skippedRuns = 0;
            // Polling every 20 ms keeps the waits below short.
            var scheduler = CronScheduler.CreateNew().WithPollingRate(TimeSpan.FromMilliseconds(20));
            // The counter is updated with Interlocked because tasks run off the test thread.
            scheduler.AddTask("skipped", () => Interlocked.Increment(ref skippedRuns), new CronCondition { Interval = TimeSpan.FromHours(1), CustomCondition = () => false });
            // A zero interval makes the task due at the first poll.
            scheduler.AddTask("due", () => due.Set(), new CronCondition { Interval = TimeSpan.Zero });
            scheduler.AddTask("alsoDue", () => alsoDue.Set(), new CronCondition { Interval = TimeSpan.Zero });
            scheduler.RequestStart();
            try
            {
                Assert.True(due.Wait(TimeSpan.FromSeconds(5)));
                Assert.True(alsoDue.Wait(TimeSpan.FromSeconds(5)));
                // The 100 ms pause spans five polling periods, giving the skipped task time to run
                // wrongly.
                Thread.Sleep(100);
                Assert.Equal(0, skippedRuns);
            }
            finally
            {
                // The scheduler is stopped even when an assert throws.
                scheduler.RequestStop();
            }
        }
    }
}
