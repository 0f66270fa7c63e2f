/*
 * Runs a callback repeatedly on the Xamarin.Forms device timer at a fixed interval until Stop is
 * called.
 */
using System;
using System.Threading;
using Xamarin.Forms;

namespace Docunet.Utilities
{
    public class PollingTimer
    {
        readonly TimeSpan timespan;
        readonly Action callback;
        CancellationTokenSource cancellation;

        public PollingTimer(TimeSpan timespan, Action callback)
        {
            this.timespan = timespan;
            this.callback = callback;
            this.cancellation = new CancellationTokenSource();
        }

        public void Start()
        {
            // Each loop captures the source that is current at Start, so Stop cancels the loops
            // already running while a later Start gets a fresh, uncancelled source.
            var cts = cancellation;
            Device.StartTimer(timespan, () =>
            {
                if (cts.IsCancellationRequested)
                {
                    return false; // stop the timer
                }

                callback.Invoke();

                return true; // keep repeating
            });
        }

        public void Stop()
        {
            // If Stop is called from inside the callback, that tick still returns true and the
            // loop ends on the next tick.
            Interlocked.Exchange(ref cancellation, new CancellationTokenSource()).Cancel();
        }
    }
}
