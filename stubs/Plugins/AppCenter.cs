// Stand-in for the Microsoft.AppCenter, Microsoft.AppCenter.Analytics and Microsoft.AppCenter.Crashes packages.
// Crash reporting and analytics are not rebuilt: each call writes one line to standard error.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        /// <summary>
        /// The app secret is ignored and no service is really started: AppCenter would register the
        /// given services and begin sending data.
        /// </summary>
        public static void Start(string appSecret, params Type[] services)
        {
            Log($"Start({string.Join(", ", services.Select(s => s.Name))})");
        }

        public static void SetUserId(string userId)
        {
            Log($"SetUserId({userId})");
        }

        public static void SetCustomProperties(CustomProperties properties)
        {
            Log($"SetCustomProperties({Describe(properties.Values)})");
        }

        internal static void Log(string line)
        {
            Console.Error.WriteLine("appcenter: " + line);
        }

        internal static string Describe(IDictionary<string, string> properties)
        {
            return properties == null ? "" : string.Join(", ", properties.Select(p => $"{p.Key}={p.Value}"));
        }
    }

    public class CustomProperties
    {
        internal readonly Dictionary<string, string> Values = new Dictionary<string, string>();

        public CustomProperties Set(string key, string value)
        {
            Values[key] = value;
            return this;
        }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        /// <summary>
        /// Nothing is stored, so turning analytics off has no effect on later TrackEvent calls,
        /// which still log.
        /// </summary>
        public static Task SetEnabledAsync(bool enabled)
        {
            AppCenter.Log($"Analytics.SetEnabledAsync({enabled})");
            return Task.CompletedTask;
        }

        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
            AppCenter.Log($"TrackEvent({name}; {AppCenter.Describe(properties)})");
        }
    }
}

namespace Microsoft.AppCenter.Crashes
{
    /// <summary>Never raises its events: no crash report is ever sent.</summary>
    public static class Crashes
    {
        public static event EventHandler<SendingErrorReportEventArgs> SendingErrorReport;

        public static event EventHandler<SentErrorReportEventArgs> SentErrorReport;

        public static event EventHandler<FailedToSendErrorReportEventArgs> FailedToSendErrorReport;

        /// <summary>
        /// Never called here, since no crash report is ever built; AppCenter calls it while
        /// preparing a report to send.
        /// </summary>
        public static Func<ErrorReport, IEnumerable<ErrorAttachmentLog>> GetErrorAttachments { get; set; }

        public static Task SetEnabledAsync(bool enabled)
        {
            AppCenter.Log($"Crashes.SetEnabledAsync({enabled})");
            return Task.CompletedTask;
        }

        public static void TrackError(Exception exception, IDictionary<string, string> properties = null, params ErrorAttachmentLog[] attachments)
        {
            var attached = attachments == null ? "" : string.Join(", ", attachments.Select(a => a.FileName));
            AppCenter.Log($"TrackError({exception?.GetType().Name}: {exception?.Message}; {AppCenter.Describe(properties)}; attachments: {attached})");
        }
    }

    public class ErrorReport
    {
        public string StackTrace { get; set; }

        public ErrorReportDevice Device { get; set; } = new ErrorReportDevice();
    }

    /// <summary>The device of a report (its own name here, so that it does not clash with Xamarin.Forms.Device).</summary>
    public class ErrorReportDevice
    {
        public string OemName { get; set; }
    }

    public class ErrorAttachmentLog
    {
        public string Text { get; private set; }

        public string FileName { get; private set; }

        public static ErrorAttachmentLog AttachmentWithText(string text, string fileName)
        {
            return new ErrorAttachmentLog { Text = text, FileName = fileName };
        }
    }

    public class SendingErrorReportEventArgs : EventArgs
    {
        public ErrorReport Report { get; set; }
    }

    public class SentErrorReportEventArgs : EventArgs
    {
        public ErrorReport Report { get; set; }
    }

    public class FailedToSendErrorReportEventArgs : EventArgs
    {
        public ErrorReport Report { get; set; }

        public object Exception { get; set; }
    }
}
