using Android.Content.PM;
using Android.Views;
using Docunet.Native;
using System;
using Xamarin.Essentials;

namespace Docunet.Droid.Native
{
    /// <summary>
    /// Keeps the screen on by toggling KeepScreenOn on the current activity's window; both changes
    /// are posted to the main thread because window flags belong to the UI thread.
    /// </summary>
    public class NoSleepService : INoSleepService
    {
        public void Activate()
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                // The null-conditional skips the call when the activity has no window, so Activate
                // does nothing then.
                Xamarin.Essentials.Platform.CurrentActivity.Window?.AddFlags(WindowManagerFlags.KeepScreenOn);
            });
        }

        public void Release()
        {
            if (IsActive())
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    Xamarin.Essentials.Platform.CurrentActivity.Window?.ClearFlags(WindowManagerFlags.KeepScreenOn);
                });
            }
        }

        private bool IsActive()
        {
            bool? keepScreenOn = null;
            // The task is waited on, so the flag has been read on the main thread before it is
            // returned, even when called off the main thread.
            MainThread.InvokeOnMainThreadAsync(() =>
            {
                keepScreenOn = Xamarin.Essentials.Platform.CurrentActivity.Window?.Attributes?.Flags.HasFlag(WindowManagerFlags.KeepScreenOn);
            }).Wait();
            // A missing window or unread flag counts as inactive.
            return keepScreenOn ?? false;
        }
    }
}
