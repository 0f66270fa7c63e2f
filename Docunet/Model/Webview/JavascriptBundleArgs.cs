using System.Threading.Tasks;

namespace Docunet.Model.Webview
{
    /// <summary>
    /// A script for the page in the web view. The publisher awaits ResultAsync; the web view
    /// calls Finished with the script's result (only the first call counts).
    /// </summary>
    public class JavascriptBundleArgs
    {
        private readonly TaskCompletionSource<string> completion = new TaskCompletionSource<string>();

        public JavascriptBundleArgs(string js)
        {
            JScript = js;
        }

        public string JScript { get; }

        public void Finished(string result) => completion.TrySetResult(result);

        public Task<string> ResultAsync() => completion.Task;
    }
}
