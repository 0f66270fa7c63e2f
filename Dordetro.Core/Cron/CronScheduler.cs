using Dordetro.Core.Cron.Exceptions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Dordetro.Core.Cron
{
    /// <summary>
    /// A busy loop pattern implementation of a task
    /// scheduler, which allows iteration after
    /// a set number of seconds is met, and
    /// evaluates tasks to be executed.
    /// </summary>
    public class CronScheduler : IDisposable
    {
        #region Static Properties

        /// <summary>
        /// Returns an instance of the statically created
        /// cron scheduler.
        /// </summary>
        public static CronScheduler Default
        {
            get
            {
                return CronScheduler
                    .Default_;
            }
        }

        /// <summary>
        /// Static instance of the cron scheduler.
        /// </summary>
        private static readonly CronScheduler Default_ =
            CronScheduler.CreateDefaultScheduler();

        /// <summary>
        /// Source for the loop's cancellation; replaced with a fresh one when a stopped
        /// scheduler is started again.
        /// </summary>
        private CancellationTokenSource TokenSource = new CancellationTokenSource();

        #endregion

        #region Constructor

        private CronScheduler()
        {
            this.ScheduledTasks = new Dictionary<string, Action>();
            this.TaskConditions = new Dictionary<string, IList<CronCondition>>();
        }

        #endregion

        #region Static Methods

        private static CronScheduler CreateDefaultScheduler()
        {
            // The shared instance starts polling every ten seconds as soon as the type is first
            // touched.
            return CronScheduler.CreateNew()
                .WithPollingRate(TimeSpan.FromSeconds(10))
                .RequestStart();
        }

        /// <summary>
        /// Creates a new cron scheduler.
        /// </summary>
        /// <returns></returns>
        public static CronScheduler CreateNew()
        {
            return new CronScheduler();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Tells us the polling rate
        /// in which the cron
        /// will check the task
        /// conditions.
        /// </summary>
        public TimeSpan PollingFrequency
        {
            get;
            private set;
        }

        /// <summary>
        /// Tells us if the scheduler is
        /// running.
        /// </summary>
        public bool IsRunning
        {
            get;
            private set;
        }

        /// <summary>
        /// Tells us if the scheduler is
        /// asleep. If set to true,
        /// the condition check,
        /// and action execution are skipped.
        /// </summary>
        static bool Sleeping
        {
            get;
            set;
        }

        /// <summary>
        /// Indicates a mapping between the
        /// available keys and their action.
        /// </summary>
        IDictionary<String, Action> ScheduledTasks
        {
            get;
            set;
        }

        /// <summary>
        /// Indicates a mapping between the
        /// available keys and their conditions.
        /// </summary>
        IDictionary<String, IList<CronCondition>> TaskConditions
        {
            get;
            set;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Adds a new task for looping.
        /// </summary>
        /// <param name="key">Indicates the key unique string of the task.</param>
        /// <param name="action">Indicates the action to be executed.</param>
        /// <param name="conditions">Indicates the conditions by which the task should be executed.</param>
        /// <returns></returns>
        public CronScheduler AddTask(string key, Action action, params CronCondition[] conditions)
        {
            // If conditions are empty throw error
            if (conditions.Length == 0)
            {
                // Rejects an empty array; a task must be able to fire through at least one
                // condition.
                throw new NoConditionsSuppliedException();
            }

            // If task already exists, throw error
            if (this.ScheduledTasks.ContainsKey(key))
            {
                // Only ScheduledTasks is checked; both dictionaries are added to together, so the
                // key sets stay equal.
                throw new KeyAlreadyExistsException();
            }

            // Copies the conditions, so later changes to the caller's array do not affect the
            // task.
            this.TaskConditions.Add(key,
                new List<CronCondition>(conditions));
            this.ScheduledTasks.Add(key, action);

            return this;
        }

        /// <summary>
        /// Removes a task which is running
        /// in a loop within the cron.
        /// </summary>
        /// <param name="key">The key indicating the task for removal.</param>
        /// <returns></returns>
        public CronScheduler RemoveTask(string key)
        {
            // Both dictionaries are removed from together so the loop never looks up conditions
            // for a key without an action.
            if ((this.ScheduledTasks != null) && (this.TaskConditions != null) &&
                this.ScheduledTasks.ContainsKey(key))
            {
                this.ScheduledTasks.Remove(key);
                this.TaskConditions.Remove(key);
            }

            return this;
        }

        /// <summary>
        /// Removes all tasks.
        /// </summary>
        /// <returns></returns>
        public CronScheduler RemoveAllTasks()
        {
            if ((this.ScheduledTasks != null) && (this.TaskConditions != null))
            {
                this.ScheduledTasks.Clear();
                this.TaskConditions.Clear();
            }

            return this;
        }

        /// <summary>
        /// Checks wether or not, a task exist.
        /// </summary>
        /// <param name="key">The key indicating the task for check.</param>
        public Boolean HasTask(string key)
        {
            return this.ScheduledTasks.ContainsKey(key);
        }

        /// <summary>
        /// Gets the registered cron condition for a given task.
        /// </summary>
        /// <param name="key">The key indicating the task for fetching.</param>
        public IList<CronCondition> GetConditions(string key)
        {
            if (!this.TaskConditions.ContainsKey(key))
            {
                // Returns null rather than throwing for an unknown key; callers must check.
                return null;
            }

            return this.TaskConditions[key];
        }

        /// <summary>
        /// Gets the registered cron action for a given task.
        /// </summary>
        /// <param name="key">The key indicating the task for fetching.</param>
        public Action GetAction(string key)
        {
            if (!this.ScheduledTasks.ContainsKey(key))
            {
                return null;
            }

            return this.ScheduledTasks[key];
        }


        /// <summary>
        /// Sets the polling rate.
        /// </summary>
        /// <param name="pollingFrequency"></param>
        public CronScheduler WithPollingRate(TimeSpan pollingFrequency)
        {
            this.PollingFrequency = pollingFrequency;
            return this;
        }

        /// <summary>
        /// Requests a start of the cron scheduler.
        /// </summary>
        public CronScheduler RequestStart()
        {
            if (this.IsRunning)
            {
                throw new SchedulerAlreadyRunningException();
            }

            // A stopped scheduler gets a fresh token so the loop can run again.
            if (this.TokenSource.IsCancellationRequested)
            {
                this.TokenSource = new CancellationTokenSource();
            }

            // LongRunning asks for a dedicated thread for the loop. The loop itself watches the
            // token, so a stop requested before it starts still lets it end and clear IsRunning.
            Task.Factory.StartNew(this.IterateForeverAsync,
                CancellationToken.None,
                TaskCreationOptions.LongRunning, TaskScheduler.Default);

            // Set after StartNew, so a second RequestStart throws even while the loop is still
            // starting.
            this.IsRunning = true;

            return this;
        }

        /// <summary>
        /// Iterate forever, performing the required actions.
        /// </summary>
        /// <returns></returns>
        async Task IterateForeverAsync()
        {
            while (true)
            {
                // Cancellation is seen at the top of each poll, asleep or not, so stopping can take
                // up to one PollingFrequency.
                if (this.TokenSource.IsCancellationRequested)
                {
                    this.IsRunning = false;

                    return;
                }

                // Sleeping is static, so Sleep and Resume pause or wake every scheduler instance
                // at once. While asleep, the loop keeps delaying.
                if (!CronScheduler.Sleeping)
                {
                    // Attempt
                    try
                    {
                        // A snapshot, so the loop does not enumerate a dictionary that AddTask or
                        // RemoveTask change at the same time. A task removed after the snapshot
                        // makes the lookup below throw, which ends this poll.
                        foreach (var entry in this.ScheduledTasks.ToList())
                        {
                            // If fired, break
                            foreach (var conditions in this.TaskConditions[entry.Key])
                            {
                                // The first met condition runs the action once. Later conditions
                                // are not checked, so they keep their old last-met time.
                                if (conditions.CheckCondition())
                                {
                                    entry.Value?.Invoke();
                                    break;
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {

                    }
                }

                {
                    // Runs even while asleep, so a paused loop still wakes once per
                    // PollingFrequency. A zero rate gives a loop that never pauses.
                    await Task.Delay(this.PollingFrequency);
                }
            }
        }

        /// <summary>
        /// Requests for a cancellation of all
        /// scheduled tasks.
        /// </summary>
        public CronScheduler RequestStop()
        {
            if (this.TokenSource != null)
            {
                this.TokenSource.Cancel();
            }

            return this;
        }

        /// <summary>
        /// Sets the scheduler to sleep.
        /// </summary>
        internal static void Sleep()
        {
            CronScheduler.Sleeping = true;
        }

        /// <summary>
        /// Sets the sceduler to awaken.
        /// </summary>
        internal static void Resume()
        {
            CronScheduler.Sleeping = false;
        }

        /// <summary>
        /// Disposes of the current cron instance.
        /// </summary>
        public void Dispose()
        {
            // The loop clears IsRunning only after it sees cancellation on its next poll.
            this.RequestStop();
            this.RemoveAllTasks();

            // Blocks the caller, spinning until the loop exits, for up to one polling interval,
            // asleep or not. If the loop was never started, IsRunning is already false.
            SpinWait.SpinUntil(
                () => !this.IsRunning
            );
        }

        #endregion
    }
}
