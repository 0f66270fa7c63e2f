/*
 * Tracks the main thread's managed id so code can tell whether it is on that thread and can move
 * work onto it. Initialize must be called with the main thread's id first; until then MainThreadId
 * is 0.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Dordetro.Core.Utilities.Thread
{
    public static class ThreadHelper
    {
        public static int MainThreadId { get; private set; }

        public static void Initialize(int mainThreadId)
        {
            MainThreadId = mainThreadId;
        }

        public static bool IsOnMainThread => Environment.CurrentManagedThreadId == MainThreadId;

        public static void RunOnMainThread(Action function)
        {
            if (IsOnMainThread)
            {
                // On the main thread the action runs synchronously instead of being posted.
                function.Invoke();
                return;
            }
            Device.BeginInvokeOnMainThread(function);
        }

        public static Task<bool> BeginInvokeOnMainThreadAsync(Func<Task> function)
        {
            var tcs = new TaskCompletionSource<bool>();
            // The returned task completes only after the async function has finished on the main
            // thread, and it carries the function's exception if one is thrown. This lets callers
            // await the whole operation, not just its dispatch.
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    await function.Invoke();
                    tcs.SetResult(true);
                }
                catch (Exception ex)
                {
                    tcs.SetException(ex);
                }
            });

            return tcs.Task;
        }
    }
}
