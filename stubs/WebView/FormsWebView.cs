// Stand-in for the "WebView" plug-in (a custom variant of Xam.Plugin.WebView: namespaces
// WebView, WebView.Delegates, WebView.Enumerations, WebView.Events), written from the app's
// callers. There is no browser or script engine here: the device stand-in plays the renderer
// through the hooks marked below.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Prism.Events;
using WebView.Delegates;
using WebView.Enumerations;
using WebView.Events;
using Xamarin.Forms;

namespace WebView.Delegates
{
    /// <summary>A navigation about to start; a handler may set Cancel to stop it.</summary>
    public class DecisionHandlerDelegate
    {
        public string Uri { get; set; }
        public bool Cancel { get; set; }
    }
}

namespace WebView.Enumerations
{
    public enum WebViewContentType
    {
        None,
        Internet,
        LocalFile,
        StringData
    }
}

namespace WebView.Events
{
    /// <summary>A message that the page's script sent to the app.</summary>
    public class NotifyScriptReceived : PubSubEvent<string>
    {
    }
}

namespace WebView
{
    /// <summary>
    /// A web view. Setting Source (or calling Refresh) loads it: on the main thread it raises
    /// OnNavigationStarted with the address (a handler may cancel), records the address in
    /// LoadedSource, then raises OnContentLoaded. Nothing is fetched or rendered.
    /// </summary>
    public class FormsWebView : View
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(string), typeof(FormsWebView), null,
            propertyChanged: (b, o, n) => ((FormsWebView)b).Refresh());
        public static readonly BindableProperty BaseUrlProperty = BindableProperty.Create(nameof(BaseUrl), typeof(string), typeof(FormsWebView), null);
        public static readonly BindableProperty ContentTypeProperty = BindableProperty.Create(nameof(ContentType), typeof(WebViewContentType), typeof(FormsWebView), WebViewContentType.Internet);

        readonly object gate = new object();
        readonly List<string> injectedScripts = new List<string>();
        readonly Queue<string> scriptResults = new Queue<string>();
        IEventAggregator eventAggregator;

        public event EventHandler<DecisionHandlerDelegate> OnNavigationStarted;
        public event EventHandler<int> OnNavigationError;
        public event EventHandler OnContentLoaded;

        public string Source { get => (string)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }
        public string BaseUrl { get => (string)GetValue(BaseUrlProperty); set => SetValue(BaseUrlProperty, value); }
        public WebViewContentType ContentType { get => (WebViewContentType)GetValue(ContentTypeProperty); set => SetValue(ContentTypeProperty, value); }

        /// <summary>The address of the last load that was not cancelled.</summary>
        public string LoadedSource { get; private set; }

        /// <summary>Device stand-in hook: the scripts the app injected, newest last.</summary>
        public IReadOnlyList<string> InjectedScripts
        {
            get
            {
                lock (gate)
                {
                    return injectedScripts.ToArray();
                }
            }
        }

        /// <summary>The aggregator through which script messages are published.</summary>
        public void SetEventAggregator(IEventAggregator aggregator)
        {
            eventAggregator = aggregator;
        }

        /// <summary>Loads Source again.</summary>
        public void Refresh()
        {
            string source = Source;
            if (source == null)
            {
                return;
            }
            Device.BeginInvokeOnMainThread(() =>
            {
                var decision = new DecisionHandlerDelegate { Uri = source };
                OnNavigationStarted?.Invoke(this, decision);
                if (decision.Cancel)
                {
                    return;
                }
                LoadedSource = source;
                OnContentLoaded?.Invoke(this, EventArgs.Empty);
            });
        }

        /// <summary>
        /// Runs a script in the page: the script is recorded, and its result is the value the
        /// device stand-in queued for it; with none queued, the script evaluated to nothing and the result is empty.
        /// </summary>
        public Task<string> InjectJavascriptAsync(string script)
        {
            lock (gate)
            {
                injectedScripts.Add(script);
                return Task.FromResult(scriptResults.Count > 0 ? scriptResults.Dequeue() : string.Empty);
            }
        }

        /// <summary>Device stand-in hook: the value the page's script returns to the next InjectJavascriptAsync.</summary>
        public void QueueScriptResult(string value)
        {
            lock (gate)
            {
                scriptResults.Enqueue(value);
            }
        }

        /// <summary>
        /// Device stand-in hook: a message the page's script sends to the app, published as
        /// NotifyScriptReceived through the aggregator given to SetEventAggregator, on the
        /// caller's thread.
        /// </summary>
        public void SendScriptMessage(string message)
        {
            eventAggregator?.GetEvent<NotifyScriptReceived>().Publish(message);
        }
    }
}
