/*
 * Debounces thumbnail activity: each StartOrRestartStopwatch call pushes back a deadline, and once
 * 100 ms pass with no further call, HandlePDFThumbnailsEvent is published once and polling stops.
 * A PollingTimer checks the stopwatch every 50 ms, so the event fires roughly 100 to 150 ms after
 * the last call.
 */
using Docunet.Events.Layout;
using Prism.Events;
using Prism.Logging;
using System;
using System.Diagnostics;

namespace Docunet.Utilities
{
    public class PDFThumbnailTimer
    {
        private readonly IEventAggregator eventAggregator;
        private readonly ILoggerFacade loggerFacade;

        private Stopwatch stopwatch;
        private PollingTimer pollingTimer;
        private bool isTimerStarted;

        public PDFThumbnailTimer(IEventAggregator eventAggregator, 
                                 ILoggerFacade loggerFacade)
        {
            stopwatch = new Stopwatch();

            this.eventAggregator = eventAggregator;
            this.loggerFacade = loggerFacade;

            pollingTimer = new PollingTimer(TimeSpan.FromMilliseconds(50), CheckThumbnailsIdle);
        }

        public void StartOrRestartStopwatch()
        {
            stopwatch.Reset();
            stopwatch.Start();

            // The flag stops repeated calls from starting extra polling loops, and it is cleared
            // when the event fires so that the next call starts a fresh loop.
            if (!isTimerStarted)
            {
                pollingTimer.Start();
                isTimerStarted = true;
            }
        }

        void CheckThumbnailsIdle()
        {
            if (stopwatch.ElapsedMilliseconds >= 100)
            {
                loggerFacade.Log("Thumbnail Container is Idle. Load all of the Thumbnails.", Category.Info, Priority.Medium);

                eventAggregator.GetEvent<HandlePDFThumbnailsEvent>().Publish();

                stopwatch.Reset();
                pollingTimer.Stop();
                isTimerStarted = false;
            }
        }
    }
}
