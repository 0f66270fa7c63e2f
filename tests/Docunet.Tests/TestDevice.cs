using System;
using System.IO;
using Docunet.Host;

namespace Docunet.Tests
{
    /// <summary>
    /// One headless device per test run (Xamarin.Forms on a main thread), and a fresh home folder per test.
    /// </summary>
    public static class TestDevice
    {
        private static readonly Lazy<MainThreadDispatcher> MainThread = new Lazy<MainThreadDispatcher>(() =>
        {
            var dispatcher = MainThreadDispatcher.StartThread();
            HeadlessPlatformServices.Install(dispatcher);
            return dispatcher;
        });

        public static MainThreadDispatcher Main => MainThread.Value;

        public static string NewHome()
        {
            _ = Main;
            var home = Path.Combine(Path.GetTempPath(), "docunet-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(home);
            Environment.SetEnvironmentVariable("HOME", home);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", null);
            return home;
        }
    }
}
