/*
 * Detects the end of scrolling by debouncing: every StartOrRestartStopwatch call resets a
 * stopwatch, a PollingTimer checks it every 50 ms, and after 500 ms with no new call
 * OnScrollEndedEvent is published once.
 */
using Docunet.Events;
using Prism.Events;
using Prism.Logging;
using System;
using System.Diagnostics;

namespace Docunet.Utilities
{
    public class ScrollEndedTimer
    {
        private readonly IEventAggregator eventAggregator;
        private readonly ILoggerFacade loggerFacade;

        private Stopwatch stopwatch;
        private PollingTimer pollingTimer;
        private bool isTimerStarted;

        public ScrollEndedTimer(IEventAggregator eventAggregator, 
                                 ILoggerFacade loggerFacade)
        {
            stopwatch = new Stopwatch();

            this.eventAggregator = eventAggregator;
            this.loggerFacade = loggerFacade;

            pollingTimer = new PollingTimer(TimeSpan.FromMilliseconds(50), CheckScrollIdle);
        }

        public void StartOrRestartStopwatch()
        {
            stopwatch.Reset();
            stopwatch.Start();

            // Only one polling loop runs at a time, and the flag is reset when the event fires so
            // that the next scroll call starts polling again.
            if (!isTimerStarted)
            {
                pollingTimer.Start();
                isTimerStarted = true;
            }
        }

        void CheckScrollIdle()
        {
            if (stopwatch.ElapsedMilliseconds >= 500)
            {
                loggerFacade.Log("Scrolling is now Idle.", Category.Info, Priority.Medium);

                eventAggregator.GetEvent<OnScrollEndedEvent>().Publish();

                // Resetting leaves the stopwatch stopped at zero until the next
                // StartOrRestartStopwatch call.
                stopwatch.Reset();
                pollingTimer.Stop();
                isTimerStarted = false;
            }
        }
    }
}
