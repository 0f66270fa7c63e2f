/*
 * Handles one web view content-loaded event for a document and turns its outcome into an awaitable
 * result. The handler checks that the loaded source matches the expected file, except for CrewNet
 * documents. It then updates thumbnail visibility and back/forward availability, restores the page
 * state and waits for the loading indicator to clear. Last, it completes a TaskCompletionSource
 * with true or false. Callers await ResultAsync; Clear completes it with true ahead of time.
 */
using Docunet.Events.Layout;
using Docunet.Extensions;
using Docunet.Model.Documents;
using Docunet.Services;
using Prism.Logging;
using System;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace Docunet.ViewModels
{
    public class WebViewTaskDelegate
    {
        DetailPageViewModel viewModel;
        IDocument document;
        ICurrentDocumentPositionService positionService;
        string fileName;
        string anchor;
        bool loadStateRequired;
        bool tableOfContentsSelected;
        string stateToRestore;


        /// <summary>
        /// Only the first TrySetResult counts; later calls from the handler or Clear are ignored.
        /// </summary>
        private readonly TaskCompletionSource<bool> completionTask = new TaskCompletionSource<bool>();

        public WebViewTaskDelegate(DetailPageViewModel viewModel, IDocument document, ICurrentDocumentPositionService positionService, string fileName, string anchor, bool loadStateRequired, bool tocSelected, string stateToRestore = "")
        {
            this.viewModel = viewModel;
            this.positionService = positionService;
            this.document = document;
            this.fileName = fileName;
            this.anchor = anchor;
            this.loadStateRequired = loadStateRequired;
            this.tableOfContentsSelected = tocSelected;
            this.stateToRestore = stateToRestore;
        }


        /// <summary>
        /// Because this is async void, every exception is caught inside it. The finally block
        /// clears the indicator and completes the result on every path, the early return included.
        /// </summary>
        public async void HandleOnContentLoaded(object sender, EventArgs e)
        {
            bool loaded = false;
            bool isCrewNet = document.IsCrewNet();

            try
            {
                string sourceLoadingLocation = viewModel.GetCurrentSource;
                string docLoadingLocation = viewModel.ResolveFilename(document, fileName, true);
                bool isBranding = document.IsBranding();
                // On a mismatch the method returns early, and the finally block then reports
                // false.
                if (!sourceLoadingLocation.Equals(docLoadingLocation) && !isCrewNet)
                {
                    this.viewModel.LoggerFacade.Log("Webview says it is loaded, but the source is not as expected", Category.Warn, Priority.High);
                    loaded = false;
                    return;
                }
                // Update thumbnails if required
                // We aren't getting any indication if it's a PDF, until we tell it we are, we could just check the document
                // But, this is here to ensure we don't log errors. We can expand it as more specific thumbnail support is added.
                if (viewModel.IsAnnotationaActive || !document.IsPdf)
                {
                    viewModel.CurrentTab.ThumbnailsInView = false;
                    viewModel.EventAggregator.GetEvent<UpdateThumbnailVisibility>().Publish();
                }
                // The thumbnail work is queued on the main thread and not awaited, so the steps
                // below may run before it finishes.
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    if (document.IsPdf)
                    {
                        await viewModel.PrepareThumbnails(document);
                        viewModel.ViewingPdf = true;  // Time to show the thumbnails
                    }
                    else
                    {
                        viewModel.CurrentTab.ThumbnailsInView = false;
                        viewModel.ViewingPdf = false;
                    }
                    viewModel.EventAggregator.GetEvent<UpdateThumbnailVisibility>().Publish();
                });

                viewModel.CanGoBack = positionService.CurrentActiveTab.HasPast(int.MinValue);
                viewModel.CanGoForward = positionService.CurrentActiveTab.HasFuture(int.MinValue);

                // We might be loading more than one page.
                string tabState = await viewModel.GetStateForPage(positionService.CurrentActiveTab, fileName, loadStateRequired, stateToRestore);
                // An empty state is only logged, and the load still goes on to count as
                // successful.
                if (string.IsNullOrEmpty(tabState))
                {
                    this.viewModel.LoggerFacade.Log("Tab sate is empty", Category.Warn, Priority.High);
                }
                else
                {
                    try
                    {
                        // Give it the state
                        await viewModel.SetupDisplay(tabState, tableOfContentsSelected);
                    }
                    catch (Exception ex)
                    {
                        // A SetupDisplay failure is logged with the tab title here, so it does not
                        // turn the load into a failure.
                        viewModel.LoggerFacade.LogException(ex, $"Failed to SetupDisplayWithObject: {positionService.CurrentActiveTab.Title}");
                    }
                }

                // It has loaded, so give it time to call the javascript functions
                await Task.Run(() =>
                {
                    // This blocks a thread-pool thread while polling the indicator flag for up to
                    // 10 seconds. On timeout the false return is ignored, so the load is still
                    // marked as done.
                    SpinWait.SpinUntil(() => viewModel.DisplayWebviewIndicator == false, TimeSpan.FromSeconds(10));
                });
                viewModel.LoggerFacade.Log("Document is loaded", Category.Info, Priority.Medium);
                loaded = true;

                viewModel.ClearDocumentChanged(document);
            }
            catch (Exception ex)
            {
                // The active tab can be null here, and then a message without a title is logged.
                if (positionService.CurrentActiveTab != null)
                {
                    viewModel.LoggerFacade.LogException(ex, $"Failed to HandleOnContentLoaded: {positionService.CurrentActiveTab.Title}");
                }
                else
                {
                    viewModel.LoggerFacade.LogException(ex, $"Failed to HandleOnContentLoaded: On closing tab:");

                }
                loaded = false;
            }
            finally
            {
                viewModel.DisplayWebviewIndicator = false;

                completionTask.TrySetResult(loaded);
            }
        }
        public void Clear()
        {
            // TrySetResult, since the task may already be complete, e.g. after a load finished.
            completionTask.TrySetResult(true);
        }
        /// <summary>
        /// Each call returns the same task, which completes only once.
        /// </summary>
        public Task<bool> ResultAsync()
        {
            return completionTask.Task;
        }
    }
}
