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
            // The task is not awaited, so when called off the main thread the flag may still be
            // null on return and Release then reads it as false.
            MainThread.InvokeOnMainThreadAsync(() =>
            {
                keepScreenOn = Xamarin.Essentials.Platform.CurrentActivity.Window?.Attributes?.Flags.HasFlag(WindowManagerFlags.KeepScreenOn);
            });
            // A missing window or unread flag counts as inactive.
            return keepScreenOn ?? false;
        }
    }
}
