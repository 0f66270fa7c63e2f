// Device stand-in: the Android platform services that Xamarin.Forms needs (a single main thread with its
// dispatcher, timers, named sizes, system resources), so the app's pages and bindings run headless.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Docunet.Host
{
    /// <summary>
    /// The main thread: runs posted work in order, with itself as the SynchronizationContext.
    /// </summary>
    public sealed class MainThreadDispatcher : SynchronizationContext
    {
        private readonly BlockingCollection<(SendOrPostCallback, object)> queue = new BlockingCollection<(SendOrPostCallback, object)>();
        private Thread thread;

        public bool IsCurrent => Thread.CurrentThread == thread;

        /// <summary>Runs the loop on a new thread.</summary>
        public static MainThreadDispatcher StartThread()
        {
            var dispatcher = new MainThreadDispatcher();
            var started = new ManualResetEventSlim();
            var thread = new Thread(() => { dispatcher.thread = Thread.CurrentThread; started.Set(); dispatcher.Run(); }) { IsBackground = true, Name = "main" };
            thread.Start();
            started.Wait();
            return dispatcher;
        }

        /// <summary>Runs the loop on the calling thread until Stop.</summary>
        public void Run()
        {
            thread = Thread.CurrentThread;
            SetSynchronizationContext(this);
            foreach (var (callback, state) in queue.GetConsumingEnumerable())
            {
                try
                {
                    callback(state);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("main thread: " + e);
                }
            }
        }

        public void Stop() => queue.CompleteAdding();

        public override void Post(SendOrPostCallback d, object state)
        {
            if (!queue.IsAddingCompleted)
            {
                queue.Add((d, state));
            }
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsCurrent)
            {
                d(state);
                return;
            }
            using (var done = new ManualResetEventSlim())
            {
                Post(s => { try { d(s); } finally { done.Set(); } }, state);
                done.Wait();
            }
        }

        public override SynchronizationContext CreateCopy() => this;

        /// <summary>Runs work on the main thread and waits for it, including its awaits.</summary>
        public T Invoke<T>(Func<Task<T>> work)
        {
            var result = new TaskCompletionSource<T>();
            Post(async _ =>
            {
                try
                {
                    result.SetResult(await work());
                }
                catch (Exception e)
                {
                    result.SetException(e);
                }
            }, null);
            return result.Task.GetAwaiter().GetResult();
        }

        public void Invoke(Action work) => Invoke(() => { work(); return Task.FromResult(true); });
    }

    /// <summary>
    /// Xamarin.Forms' platform services as the Android device offers them.
    /// </summary>
    public class HeadlessPlatformServices : IPlatformServices
    {
        private readonly MainThreadDispatcher dispatcher;

        public HeadlessPlatformServices(MainThreadDispatcher dispatcher)
        {
            this.dispatcher = dispatcher;
        }

        /// <summary>Sets up Xamarin.Forms for this process on the given main thread.</summary>
        public static void Install(MainThreadDispatcher dispatcher)
        {
            Device.PlatformServices = new HeadlessPlatformServices(dispatcher);
            Device.Info = new HeadlessDeviceInfo();
            DependencyService.Register<ISystemResourcesProvider, SystemResources>();
        }

        public bool IsInvokeRequired => !dispatcher.IsCurrent;

        public string RuntimePlatform => Device.Android;

        /// <summary>
        /// Always Light here, whereas Xamarin.Forms on Android reports the device's night mode
        /// setting.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => dispatcher.Post(_ => action(), null);

        public Ticker CreateTicker() => new HeadlessTicker(dispatcher);

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).ToArray();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
            {
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
            }
        }

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 12;
                case NamedSize.Caption: return 12;
                case NamedSize.Medium: return 16;
                case NamedSize.Subtitle: return 18;
                case NamedSize.Large: return 20;
                case NamedSize.Header: return 22;
                case NamedSize.Title: return 24;
                default: return 14;
            }
        }

        /// <summary>
        /// Every name gives Color.Default here, whereas Android looks up the named system and theme
        /// colours.
        /// </summary>
        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            using (var client = new System.Net.Http.HttpClient())
            {
                return new MemoryStream(await client.GetByteArrayAsync(uri));
            }
        }

        /// <summary>
        /// Throws here, whereas the Android platform services hand out the app's isolated storage.
        /// </summary>
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();

        /// <summary>
        /// Only prints the URI, whereas Android starts a view intent so that another app opens it.
        /// </summary>
        public void OpenUriAction(Uri uri) => Console.WriteLine("launcher: " + uri);

        /// <summary>
        /// Ticks come at a fixed rate from a thread-pool timer and are posted to the main thread,
        /// whereas Android posts the next run only after the callback has returned true.
        /// </summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => BeginInvokeOnMainThread(() =>
            {
                if (!callback())
                {
                    timer.Dispose();
                }
            }), null, interval, interval);
        }

        public void QuitApplication() => Environment.Exit(0);

        /// <summary>No renderer measures here: text is 8 by 20 per character, other views 40 by 40.</summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            var text = (view as Label)?.Text ?? (view as Button)?.Text ?? (view as Entry)?.Text;
            return text != null ? new SizeRequest(new Size(Math.Min(text.Length * 8, widthConstraint), 20)) : new SizeRequest(new Size(40, 40));
        }

        private class HeadlessTicker : Ticker
        {
            private readonly MainThreadDispatcher dispatcher;
            private Timer timer;

            public HeadlessTicker(MainThreadDispatcher dispatcher)
            {
                this.dispatcher = dispatcher;
            }

            /// <summary>
            /// Signals every 16 ms from a thread-pool timer, whereas Android drives the ticker from
            /// an animator in step with the display's frames.
            /// </summary>
            protected override void EnableTimer() => timer = new Timer(_ => dispatcher.Post(s => SendSignals(16), null), null, 16, 16);

            protected override void DisableTimer() => timer?.Dispose();
        }

        /// <summary>
        /// Fixed sizes here, whereas Android reads them from the real display.
        /// </summary>
        private class HeadlessDeviceInfo : DeviceInfo
        {
            public override Size PixelScreenSize => new Size(2560, 1600);

            public override Size ScaledScreenSize => new Size(1280, 800);

            public override double ScalingFactor => 2;
        }

        private class SystemResources : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }
    }
}
