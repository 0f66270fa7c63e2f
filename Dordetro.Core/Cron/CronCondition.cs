using System;

namespace Dordetro.Core.Cron
{
    /// <summary>
    /// Represents the condition by which a scheduled task
    /// should be executed.
    /// </summary>
    public class CronCondition
    {
        #region Properties

        /// <summary>
        /// Indicates the time interval in which
        /// the task should be executed.
        /// </summary>
        public TimeSpan Interval
        {
            get
            {
                return this.Interval_;
            }
            set
            {
                this.Interval_ = value;
            }
        }

        /// <summary>
        /// Defaults to three seconds, so a condition built without setting Interval fires at most
        /// about once every three seconds.
        /// </summary>
        private TimeSpan Interval_ = TimeSpan
            .FromSeconds(3);

        /// <summary>
        /// Indicates the custom condition
        /// controlling if the task should
        /// be executed
        /// </summary>
        public Func<bool> CustomCondition
        {
            get
            {
                return this.CustomCondition_;
            }
            set
            {
                this.CustomCondition_ = value;
            }
        }

        /// <summary>
        /// Optional; when null only the interval decides whether the condition is met.
        /// </summary>
        private Func<bool> CustomCondition_;

        /// <summary>
        /// Tells us when the condition was last met.
        /// </summary>
        public DateTimeOffset ConditionLastMet
        {
            get;
            private set;
        } = DateTime.Now;

        #endregion

        #region Methods

        /// <summary>
        /// Checks the cron condition.
        /// </summary>
        /// <returns></returns>
        public bool CheckCondition()
        {
            // Check regular time based condition
            if (this.CheckLastMetCondition())
            {
                // Either branch resets ConditionLastMet, so a custom-condition hit also pushes
                // back the next time-based firing by a full Interval.
                this.NotifyMet();
                return true;
            }

            // Check custom condition
            if ((this.CustomCondition != null) && this.CustomCondition())
            {
                this.NotifyMet();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Checks if the time condition has been met.
        /// </summary>
        /// <returns></returns>
        private bool CheckLastMetCondition()
        {
            // Starts at construction time, so the first time-based firing comes only after one
            // full Interval has passed.
            var lastMet = this.ConditionLastMet;

            // Strictly greater, so with a zero Interval the condition is met on every check after
            // the clock advances.
            return (DateTime.Now > lastMet.Add(this.Interval));
        }

        /// <summary>
        /// Updates the last met
        /// attribute, to eliminate multiple execution.
        /// </summary>
        private void NotifyMet()
        {
            this.ConditionLastMet = DateTime.Now;
        }

        #endregion
    }
}
