/*
 * Opens documents in the web viewer and manages the detail page's tabs, thumbnails, breadcrumbs
 * and audience filters. A page request first goes through PrepareDocumentForViewer and, only if
 * that succeeds, through DisplayDocumentInWebView, with the elapsed time logged either way.
 * Thumbnails are rebuilt when the document code or revision changes and are expanded through the
 * manual service under cancellable tokens. Tabs are restored at start-up or on waking, and are
 * opened, loaded, reordered and closed through the tab and position services, falling back to the
 * branding document in a new tab when none can be reopened. Event handlers from the web view,
 * layout and position services are turned into property-change notifications, audience lists and
 * hamburger icon updates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Docunet.Events;
using Docunet.Events.Layout;
using Docunet.Events.Navigation;
using Docunet.Events.Table;
using Docunet.Extensions;
using Docunet.Model.AppData.Layout;
using Docunet.Model.DataInterfaces;
using Docunet.Model.Documents;
using Docunet.Model.Layout;
using Docunet.Services;
using Prism.Events;
using Prism.Logging;
using Prism.Navigation;
using Syncfusion.DataSource.Extensions;
using Dordetro.Core.Model.AppData;
using Xamarin.Essentials;
using Xamarin.Forms;
using Newtonsoft.Json;
using static Docunet.Services.StaticMethods;
using Tab = Docunet.Model.AppData.Layout.Tab;

namespace Docunet.ViewModels
{
    public partial class DetailPageViewModel : ViewModelBase, IPageDisplayer, IDestructible
    {
        #region Display Page Methods

        /// <summary>
        ///     Calls on the viewer to open a PDF Page
        /// </summary>
        /// <param name="document"></param>
        /// <param name="fileName"></param>
        /// <param name="anchor"></param>
        /// <param name="getPositionFromWebview"></param>
        /// <param name="wantedAnchorNotFound"></param>
        /// <returns></returns>
        public async Task<bool> DisplayPageAsync(IDocument document,
                                                 string fileName,
                                                 string anchor,
                                                 bool getPositionFromWebview = false,
                                                 bool wantedAnchorNotFound = false)
        {
            // The first log entry records the document code, file name and anchor before any work
            // starts, so a request that later hangs still leaves a trace of what was asked for.
            LoggerFacade.LogWithExtra(
                        nameof(DisplayPageAsync),
                        new Dictionary<string, string> { { "message", $"Displaying Page : {document.Code} {fileName} {anchor}" } },
                        Category.Info,
                        Priority.Medium);

            // The start time is taken once and reused by both the success and failure logs, which
            // report elapsed seconds rounded to one decimal place; for example 2.347 seconds is
            // logged as "2.3".
            var start = DateTime.Now;

            // PrepareDocumentForViewer must succeed before anything is sent to the web view; when
            // it returns false the display step is skipped entirely and the method falls through
            // to the failure log and returns false.
            var doPdfConversion = await PrepareDocumentForViewer(document, fileName);
            if (doPdfConversion)
            {
                // Saved state is always written, but previous state is loaded only when the caller
                // does not want the position taken from the web view: getPositionFromWebview true
                // gives loadStateRequired false. Branding and CrewNet flags are read from the
                // document itself on every call.
                var success = await DisplayDocumentInWebView(document,
                                                             fileName,
                                                             anchor,
                                                             saveStateRequired: true,
                                                             loadStateRequired: !getPositionFromWebview,
                                                             scrollSamePage: false,
                                                             doNotLoad: false,
                                                             tocSelected: false,
                                                             isBranding: document.IsBranding(),
                                                             isCrewNet: document.IsCrewNet(),
                                                             wantedAnchorNotFound: wantedAnchorNotFound);
                if (success)
                {
                    LoggerFacade.LogWithExtra(
                            nameof(DisplayPageAsync),
                            new Dictionary<string, string> { { "message", "DisplayPageAsync completed" }, { "time", Math.Round(DateTime.Now.Subtract(start).TotalSeconds, 1).ToString() } },
                            Category.Info,
                            Priority.Medium);

                    return true;
                }
            }
            // Reached both when preparation fails and when the web view reports failure, so the
            // log does not say which of the two steps went wrong; callers only see the false
            // result.
            LoggerFacade.LogWithExtra(
                        nameof(DisplayPageAsync),
                        new Dictionary<string, string> { { "message", "DisplayPageAsync failed" }, { "time", Math.Round(DateTime.Now.Subtract(start).TotalSeconds, 1).ToString() } },
                        Category.Info,
                        Priority.Medium);
            return false;
        }

        /// <summary>
        /// Runs exactly the same prepare-then-display sequence and flags as DisplayPageAsync, and
        /// its log entries are written under DisplayPageAsync's name.
        /// </summary>
        public async Task<bool> DisplayPageInSameDocumentAsync(IDocument document,
                                                               string fileName,
                                                               string anchor,
                                                               bool getPositionFromWebview = false,
                                                               bool wantedAnchorNotFound = false)
        {
            LoggerFacade.LogWithExtra(
                        nameof(DisplayPageAsync),
                        new Dictionary<string, string> { { "message", $"Displaying Page : {document.Code} {fileName} {anchor}" } },
                        Category.Info,
                        Priority.Medium);

            var start = DateTime.Now;

            var doPdfConversion = await PrepareDocumentForViewer(document, fileName);
            if (doPdfConversion)
            {
                var success = await DisplayDocumentInWebView(document,
                                                             fileName,
                                                             anchor,
                                                             saveStateRequired: true,
                                                             loadStateRequired: !getPositionFromWebview,
                                                             scrollSamePage: false,
                                                             doNotLoad: false,
                                                             tocSelected: false,
                                                             isBranding: document.IsBranding(),
                                                             isCrewNet: document.IsCrewNet(),
                                                             wantedAnchorNotFound: wantedAnchorNotFound);
                if (success)
                {
                    LoggerFacade.LogWithExtra(
                            nameof(DisplayPageAsync),
                            new Dictionary<string, string> { { "message", "DisplayPageAsync completed" }, { "time", Math.Round(DateTime.Now.Subtract(start).TotalSeconds, 1).ToString() } },
                            Category.Info,
                            Priority.Medium);

                    return true;
                }
            }
            LoggerFacade.LogWithExtra(
                        nameof(DisplayPageAsync),
                        new Dictionary<string, string> { { "message", "DisplayPageAsync failed" }, { "time", Math.Round(DateTime.Now.Subtract(start).TotalSeconds, 1).ToString() } },
                        Category.Info,
                        Priority.Medium);
            return false;
        }

        public async Task DisplayPageFailMessage()
        {
            // The alert is raised on the main thread because callers may be on a background
            // thread; if no dialog service is available the message is silently skipped and the
            // task still completes.
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                if (pageDialogService != null)
                {
                    await pageDialogService.DisplayAlertAsync("Error", "The requested document could not be opened.", "Dismiss");
                }
            });
        }

        public async Task DisplayPageTimeoutMessage()
        {
            // Same main-thread pattern as DisplayPageFailMessage, with text that invites the user
            // to retry after a timeout rather than reporting a hard failure.
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                if (pageDialogService != null)
                {
                    await pageDialogService.DisplayAlertAsync("Error", "The document could not be opened. Please try again", "Dismiss");
                }
            });
        }

        #endregion Display Page Methods

        public async Task DisplayTooManyTabsMessage()
        {
            // Shown on the main thread like the other alerts; nothing here limits tabs itself, it
            // only reports the condition to the user.
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                if (pageDialogService != null)
                {
                    await pageDialogService.DisplayAlertAsync("Create new tab", "You have too many tabs open", "Dismiss");
                }
            });
        }
        internal async Task LoadPdfThumbnailAsync(List<PDFThumbnail> thumbnails)
        {
            // The page is read from the current tab before the try block so the catch can still
            // name its file in the log; with no current tab nothing is loaded and no error is
            // raised.
            var page = CurrentTab?.CurrentPosition;
            try
            {
                if (page != null)
                {
                    // Recreating the token source under this method's name cancels any thumbnail
                    // expansion still running from an earlier call, so only the most recent
                    // request keeps working.
                    var ctx = tokenService.CancelAndRecreateTokenSource(nameof(LoadPdfThumbnailAsync));
                    var thumbnailLoad =
                        docunetManualService.ExpandThumbnailVffDataAsync(page.GetDocument(), thumbnails, ctx.Token);
                    await thumbnailLoad;
                }
            }
            catch (Exception e)
            {
                // Any failure, including cancellation by a newer call, is logged and swallowed, so
                // callers such as ResetThumbnails always continue.
                LoggerFacade.LogException(e, $"An error occurred loading thumbnail for {page?.Filename}.");
            }
        }

        internal async Task LoadPDFThumbnail(PDFThumbnail thumbnail)
        {
            var page = CurrentTab?.CurrentPosition;
            // A thumbnail whose Source is already set is left alone, so repeated requests for the
            // same thumbnail do not reload it.
            if (thumbnail.Source == null)
            {
                try
                {
                    if (page != null)
                    {
                        // A fresh token source is kept on the thumbnail while its image loads;
                        // after a successful load it is disposed and cleared, and Notify tells
                        // bindings that the new Source is available.
                        thumbnail.TokenSource = new CancellationTokenSource();
                        thumbnail.Source =
                           await docunetManualService.LoadThumbnail(page.GetDocument(), thumbnail, thumbnail.TokenSource.Token);
                        thumbnail.TokenSource?.Dispose();
                        thumbnail.TokenSource = null;
                        thumbnail.Notify();
                    }
                }
                catch (OperationCanceledException)
                {
                    //Ignore
                }
                catch (Exception e)
                {
                    LoggerFacade.LogException(e, $"An error occurred loading thumbnail for {page?.Filename}.");
                }
            }
        }
        
        internal async Task PrepareThumbnails(IDocument document)
        {
            // The web view service remembers which document the current thumbnails belong to;
            // ResetThumbnails sets it after each rebuild.
            var currentDocument = docunetWebViewService.CurrentThumbnailDocument;

            // Thumbnails are rebuilt only when the code or revision differs; the same code at a
            // new revision still triggers a rebuild, since its pages may have changed.
            if (currentDocument != null && document.Code.Equals(currentDocument.Code) &&
                document.RevisionId.Equals(currentDocument.RevisionId))
            {
                return;
            }

            await ResetThumbnails(document);
        }

        internal string RotatePdf()
        {
            // Rotation cycles through the four quarter turns stored as strings: "0" to "90" to
            // "180" to "270" and back to "0". The new value is both stored and returned.
            switch (PdfRotation)
            {
                case "0":
                    PdfRotation = "90";
                    break;
                case "90":
                    PdfRotation = "180";
                    break;
                case "180":
                    PdfRotation = "270";
                    break;
                case "270":
                    PdfRotation = "0";
                    break;
                default:
                    // Any other value, for example "45", is logged as an exception-level entry and
                    // rotation is reset to "0", so the cycle always resumes from a known angle.
                    LoggerFacade.LogWithExtra("Unexpected rotate angle",
                                              new Dictionary<string, string> { { "angle", PdfRotation.ToString() } },
                                              Category.Exception,
                                              Priority.High);
                    PdfRotation = "0";
                    break;
            }
            return PdfRotation;
        }

        internal string ScalePdf()
        {
            // Scale cycles "1" to "2" to "3" and back to "1"; any other value, such as "1.5",
            // matches no case and is returned unchanged.
            switch (PdfScale)
            {
                case "1":
                    PdfScale = "2";
                    break;
                case "2":
                    PdfScale = "3";
                    break;
                case "3":
                    PdfScale = "1";
                    break;
            }
            return PdfScale;
        }
        internal void BottomBarHeight(double height)
        {
            // Bar heights are stored in the shared configuration rather than on this view model,
            // so other code reading DocunetConfiguration sees the measured layout.
            DocunetConfiguration.BottomBarHeight = height;
        }
        internal async Task ResetThumbnails(IDocument document)
        {
            LoggerFacade.Log("Loading new thumbnails", Category.Debug, Priority.Medium);
            // One placeholder is created per page, numbered from 1 and tagged with the document
            // code; a document with a count of 0 gives an empty list.
            var thumbnails = new List<PDFThumbnail>();
            var documentPageCount = GetThumbnailCountForDocument(document);
            for (var i = 1; i <= documentPageCount; i++)
            {
                thumbnails.Add(new PDFThumbnail(i, document.Code));
            }

            // Expansion is awaited before the list is published to PdfThumbnails, and the document
            // is recorded afterwards so that PrepareThumbnails can skip the next rebuild for the
            // same code and revision.
            await LoadPdfThumbnailAsync(thumbnails);
            PdfThumbnails = thumbnails;
            docunetWebViewService.CurrentThumbnailDocument = document;
        }

        internal async Task NavigateToUpdatesPage()
        {
            await NavigationService.NavigateAsync("UpdatesDetailPage");
        }

        internal async Task NavigateToInstallsPage()
        {
            await NavigationService.NavigateAsync("InstallsDetailPage");
        }
        internal void TopBarHeight(double height)
        {
            DocunetConfiguration.TopBarHeight = height;
        }
        internal async Task SetupDisplay(string state, bool tocSelected)
        {
            // Passes the saved state string and the table-of-contents flag straight to the
            // JavaScript controller, which applies them in the web view.
            await javascriptControllerService.SetupDisplayWithObject(state, tocSelected);
        }

        internal string ResolveFilename(IDocument document, string fileName, bool pdf)
        {
            // Delegates to the manual service; the pdf flag chooses which form of file name is
            // resolved for the document.
            return docunetManualService.ResolveFilename(document, fileName, pdf);
        }
        internal async Task<bool> UserOpensDocumentInNewTab(IDocument doc)
        {
            // The position service does the actual tab creation and document opening; its success
            // flag is returned unchanged.
            var success = await positionService.UserOpensDocumentInNewTab(doc);
            return success;
        }
        internal void ReorderTab(int oldIndex, int newIndex)
        {

            // A copy of the tab list is reordered, so the Tabs collection itself is not moved; the
            // new order reaches it only through each tab's Order value and the saved tab.
            var list = Tabs.ToList();
            list.MoveTo(oldIndex, newIndex);
            // Every tab is renumbered from 0 in list order and saved, even those whose position
            // did not change. For example, if MoveTo leaves tabs B, C and A in that order, they
            // are saved with orders 0, 1 and 2.
            var order = 0;
            foreach (var item in list)
            {
                LoggerFacade.LogWithExtra("Tab order changed",
                                          new Dictionary<string, string> { { "tab", item.Title }, { "old", item.Order.ToString() }, { "new", order.ToString() } },
                                          Category.Debug, Priority.Medium);
                item.Order = order;
                tabService.SaveTab(item);
                order++;
            }
        }
        internal async Task FixForSimulatorTouch()
        {
            // Runs the JavaScript controller's touch-callout adjustment in the web view.
            await javascriptControllerService.WebkitTouchCallout();
        }

        internal string GetAndroidExternalStoragePath()
        {
            // Delegates to the core app service, which supplies the Android external storage path.
            return coreAppService.GetAndroidExternalStoragePath();
        }

        internal void RaisePropertyChangedOnPin()
        {
            // Delegates to the web view service so that bindings watching its pin state are
            // refreshed.
            docunetWebViewService.RaisePropertyChangedOnPin();
        }
        /// <summary>
        /// This is async void, so callers cannot await it and any exception is contained by the
        /// handler's own catch blocks.
        /// </summary>
        internal async void HandleActionHandler(string obj)
        {
            //Simple event blocker so that multiple fast clicks don't clash
            var acquired = await eventControl.WaitAsync(5000);

            if (acquired)
            {
                try
                {
                    // With no web view there is nothing to act on, so the instruction is dropped;
                    // the finally block still releases the semaphore.
                    if (docunetWebViewService.CurrentWebView == null)
                    {
                        return;
                    }
                    // The instruction runs on a background task that is not awaited, so the
                    // semaphore is released as soon as that task has been queued.
                    _ = Task.Run(
                            async () =>
                            {
                                try
                                {
                                    // Only input that does not start with "{" after trimming is
                                    // treated as an interop instruction; for example " {\"x\":1}"
                                    // is ignored, while "back" is passed on.
                                    if (!obj.Trim().StartsWith("{", StringComparison.InvariantCulture))
                                    {
                                        await HandleInteropHandlerInstruction(new InteropHandlerInstruction { Instruction = obj });
                                    }

                                }
                                catch(Exception e)
                                {
                                    LoggerFacade.LogException(e, $"Error handling bridge event: {obj}");
                                }
                    });
                }
                catch (Exception e)
                {
                    LoggerFacade.LogException(e, $"Error handling bridge event: {obj}");
                }
                finally
                {
                    eventControl.Release();
                }
            }
            else
            {
                // After a timeout nothing is released, since this call never took the semaphore.
                LoggerFacade.Log("Failed to acquire semaphore to handle action", Category.Debug, Priority.Medium);
            }
        }

        private async Task RestorePreviousTabs()
        {
            // Yeild here so that this returns before the async tasks are done
            await Task.Yield();

            LoggerFacade.Log("Restoring previous tabs", Category.Info, Priority.High);
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                // Previous tabs are loaded into the tab service first, and a snapshot list is
                // taken so that tabs can be dropped from the local count without changing the
                // service's collection.
                tabService.LoadPreviousTabs();
                var tabs = tabService.Tabs.ToList();

                IsInSafeMode = App.SafeMode;

                // In safe mode every saved tab is removed and only the branding document is
                // opened, so no previously open document is reloaded at start-up.
                if (IsInSafeMode)
                {
                    LoggerFacade.Log("Safe mode - clearing tabs", Category.Info, Priority.High);

                    // The loop walks a second copy of the snapshot because RemoveTab changes the
                    // service's collection.
                    foreach (var item in tabs.ToList())
                    {
                        tabService.RemoveTab(item);
                    }

                    LoggerFacade.Log("Safe mode - tabs cleared", Category.Info, Priority.High);

                    await positionService.OpenBrandingDocumentInNewTab();
                    LoggerFacade.Log("Safe mode - branding opened", Category.Info, Priority.High);
                }
                else if (Tabs.Count > 0)
                {
                    LoggerFacade.LogWithExtra("There are tabs to restore",
                                              new Dictionary<string, string> { { "count", tabs.Count.ToString() } },
                                              Category.Info, Priority.High);

                    //restore the active tab
                    var tab = Tabs.OrderByDescending(t => t.LastActive)
                                  .FirstOrDefault();

                    // The most recently active tab is reopened at its saved position; the cast
                    // yields null if that position is not a TabHistory.
                    var tabHistory = tab.CurrentPosition as TabHistory;
                    if (tab.CurrentPosition != null)
                    {
                        try
                        {
                            var success = await positionService.ReopenDocumentAtCurrentPosition(tab, tabHistory);
                            // When reopening fails, the tab is dropped only from the local count,
                            // and the branding document is opened if no other tab is left; the
                            // audience is still loaded for the tab afterwards.
                            if (!success)
                            {
                                tabs.Remove(tab);
                                if (tabs.Count == 0)
                                {
                                    await positionService.OpenBrandingDocumentInNewTab();
                                }
                            }
                            await docunetWebViewService.LoadAudienceAsync(tab);
                        }
                        catch (Exception e)
                        {
                            // An exception also removes the tab from the tab service, so a tab
                            // that fails to reopen is not restored again on the next start.
                            LoggerFacade.LogException(e, "Failed to reopen tab");
                            tabService.RemoveTab(tab);
                            tabs.Remove(tab);
                            if (tabs.Count == 0)
                            {
                                await positionService.OpenBrandingDocumentInNewTab();
                            }
                        }
                    }
                    else
                    {
                        LoggerFacade.Log("Failed to restore tab", Category.Warn, Priority.High);
                        await positionService.OpenBrandingDocumentInNewTab();
                    }
                }
                else
                {
                    LoggerFacade.Log("no tabs open branding", Category.Info, Priority.High);
                    await positionService.OpenBrandingDocumentInNewTab();
                }
                // The close button is shown only while more than one tab exists, so the last tab
                // can never be closed from the UI.
                ShowCloseTab = Tabs.Count > 1;
            });
        }

        private void TabService_TabRemoved(object sender, TabEventArgs args)
        {
            // Ensure this is done on the main thread so all the stuff that subscribes to this updates
            MainThread.BeginInvokeOnMainThread(() =>
            {
                // Both the add and remove handlers recompute the same flag, so ShowCloseTab
                // follows the tab count whichever way it changes.
                ShowCloseTab = Tabs.Count > 1;
            });
        }

        private void TabService_TabAdded(object sender, TabEventArgs args)
        {
            // Ensure this is done on the main thread so all the stuff that subscribes to this updates
            MainThread.BeginInvokeOnMainThread(() =>
            {
                ShowCloseTab = Tabs.Count > 1;
            });
        }

        private async Task AddTab()
        {
            // A new tab always starts on the branding document; the notifications then refresh the
            // tab strip and the add-tab button image.
            await positionService.OpenBrandingDocumentInNewTab();
            RaisePropertyChanged(nameof(Tabs));
            RaisePropertyChanged(nameof(AddTabButtonImage));
        }

        private async Task LoadTab(Tab tab)
        {
            try
            {
                // Thumbnails are hidden before the switch so that the previous tab's thumbnails
                // are not shown over the new document.
                EventAggregator.GetEvent<HideThumbnailsEvent>().Publish();

                // Selecting the tab that is already active does nothing, which avoids reloading
                // the page that is on screen.
                if (tab != positionService.CurrentActiveTab)
                {
                    // Get the intended label from the tab so if there is a heading anchor load it doesn't the open tab label will override the hover that displays when linked from another document
                    var desiredLabel = tab.RevisionsAndNoticesLabel ?? "Document";
                    // Reopens the tab's document at its saved position; audience and notices
                    // handling run only if this succeeds.
                    var success = await positionService.ReopenDocumentAtCurrentPosition(tab, tab.CurrentPosition as TabHistory);

                    if (success)
                    {
                        await docunetWebViewService.LoadAudienceAsync(tab);
                        HandleNoticesAndRevisions(desiredLabel);
                    }

                    // The search filter, breadcrumbs and thumbnail visibility are refreshed even
                    // when reopening failed, so the UI still matches the selected tab.
                    FireSearchFilterEvent();

                    HandleShowBreadcrumbChanged();

                    // Make sure the thumbnail visibility is set to whatever the active tab was with the last selection
                    EventAggregator.GetEvent<UpdateThumbnailVisibility>().Publish();
                }
            }
            catch (Exception e)
            {
                LoggerFacade.LogException(e, "failed to load tab");
                // A tab that throws while loading is removed from the tab service so it cannot
                // keep failing.
                tabService.RemoveTab(tab);
            }
        }

        private async Task CloseTab(Tab tabToClose)
        {
            // tabsCloseable is cleared while a close is in progress and set again later, which
            // lets other code hold off further closes during that time.
            tabsCloseable = false;
            try
            {
                // Closing is refused when only one tab remains or no tab is given; the property
                // notifications and the delayed re-enable below still run.
                if (Tabs.Count > 1 && tabToClose != null)
                {
                    LoggerFacade.LogWithExtra("Close Tab",
                                              new Dictionary<string, string> { { "tab", tabToClose.ToString() } },
                                              Category.Info, Priority.Medium);

                    if (tabService.RemoveTab(tabToClose))
                    {
                        LoggerFacade.LogWithExtra("Close Tab",
                                                  new Dictionary<string, string> { { "tab", tabToClose.ToString() } },
                                                  Category.Info, Priority.Medium);

                        // After a successful removal, the remaining tab with the latest LastActive
                        // is loaded; for example, closing the newest of three tabs switches to the
                        // second newest.
                        var nextTab = Tabs.OrderByDescending(nt => nt.LastActive)
                                          .FirstOrDefault();

                        LoggerFacade.LogWithExtra("Next Tab",
                                                  new Dictionary<string, string> { { "tab", nextTab.ToString() } },
                                                  Category.Info, Priority.Medium);
                        await LoadTab(nextTab);
                    }
                    else
                    {
                        LoggerFacade.LogWithExtra("Tab not deleted",
                                              new Dictionary<string, string> { { "tab", tabToClose.ToString() } },
                                              Category.Info, Priority.Medium);
                    }
                }

                RaisePropertyChanged(nameof(Tabs));
                RaisePropertyChanged(nameof(AddTabButtonImage));

                // Closing is re-enabled 333 ms later on a background task that is not awaited, so
                // the method returns before that; on an exception it is re-enabled at once
                // instead.
                _ = Task.Run(async () =>
                {
                    await Task.Delay(333);
                    tabsCloseable = true;
                });
            }
            catch (Exception e)
            {
                LoggerFacade.LogException(e, "Failed to close tab");
                tabsCloseable = true;
            }
        }
                
        private void PositionService_CurrentTabPositionChanged(object sender, EventArgs e)
        {
            // A position change within the current tab may show a different document, so the
            // audience filters are rebuilt.
            UpdateAudiencesForCurrentTab();
        }

        private async void DocunetUpdateService_PendingMessageChanged(object sender, int e)
        {
            // The queue count is pushed to the web view first and then shown as text; for example
            // 4 becomes "Number of messages in queue 4".
            await javascriptControllerService.UpdatePendingMessages(e);
            RemainingMessages = string.Format("Number of messages in queue {0}", e);
        }

        private async void HandleStorageServiceInitialised()
        {
            //Only restore the tabs at load not subsequent initialisation of the database
            if (RestoreTabs)
            {
                // The flag is cleared before the await, so another initialisation arriving during
                // the restore does not start a second restore.
                RestoreTabs = false;
                await RestorePreviousTabs();
                // Annotation filters are requested only after the restore has finished, when the
                // active tab's document is open.
                EventAggregator.GetEvent<RequestAnnotationFilterEvent>().Publish();
            }
        }

        private async void HandleResumeFromSleep()
        {
            // After waking without a user a login is attempted; if it fails, the later check finds
            // no user and only a warning is logged.
            if (userService.CurrentUser == null)
            {
                LoggerFacade.Log("Woken from sleep no user", Category.Info, Priority.High);
                if (!userService.AttemptToLogin())
                {
                    LoggerFacade.Log("Unable to login user", Category.Info, Priority.High);
                }
            }

            if (userService.CurrentUser != null)
            {
                // If the tabs were lost while asleep they are restored as at start-up before the
                // web view is checked.
                if (Tabs.Count == 0)
                {
                    LoggerFacade.Log("Woken from sleep no tabs", Category.Info, Priority.High);
                    await RestorePreviousTabs();
                }

                await MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    // An empty or null reply from the JavaScript probe is treated as a dead web
                    // view, and the document is reloaded.
                    var jsAlive = await javascriptControllerService.IsAlive();

                    if (string.IsNullOrEmpty(jsAlive))
                    {
                        LoggerFacade.Log("Webview is not alive", Category.Warn, Priority.High);
                        // The active tab is reopened if there is one, otherwise the most recently
                        // active tab, otherwise branding. allowRestoreAfterFailure is false here,
                        // which is passed to the position service for these reloads after waking.
                        if (positionService.CurrentActiveTab != null)
                        {
                            LoggerFacade.Log("Found active tab and restoring", Category.Warn, Priority.High);
                            await positionService.ReopenDocumentAtCurrentPosition(
                                    positionService.CurrentActiveTab,
                                    positionService.CurrentActiveTab.CurrentPosition as TabHistory,
                                    allowRestoreAfterFailure: false);
                        }
                        else
                        {
                            var tab = Tabs.OrderByDescending(t => t.LastActive)
                                          .FirstOrDefault();
                            if (tab == null)
                            {
                                LoggerFacade.Log("no tab found, using branding", Category.Warn, Priority.High);
                                await positionService.OpenBrandingDocumentInNewTab();
                            }
                            else
                            {
                                LoggerFacade.Log("Tab found to make active", Category.Warn, Priority.High);
                                await positionService.ReopenDocumentAtCurrentPosition(tab, tab.CurrentPosition as TabHistory,
                                        allowRestoreAfterFailure: false);
                            }
                        }
                        return;
                    }

                    // When the web view answers, nothing is reloaded; the current tab, document
                    // type, document and expected file name are logged so its state can be
                    // compared with the app's.
                    LoggerFacade.LogWithExtra("WebViewAlive",
                                              new Dictionary<string, string> { { "IsAlive", jsAlive },
                                                                               { "Current Tab", positionService.CurrentActiveTab?.Title },
                                                                               { "Doc Type", GetCurrentDocTypeForLog() },
                                                                               { "Doc", positionService.CurrentActiveTab?.CurrentPosition?.GetDocument()?.ToString() },
                                                                               { "Expected Filename", positionService.CurrentActiveTab?.CurrentPosition?.Filename } },
                                              Category.Info, Priority.Medium);
                });
            }
            else
            {
                LoggerFacade.Log("no loaded user", Category.Warn, Priority.High);
            }
        }


        private async Task TriggerDelayedIndicator(bool value, CancellationToken token)
        {
            // Showing the indicator waits one second unless it is already shown, and is dropped if
            // the token is cancelled in that time; for example, a load that finishes within the
            // second cancels the token and the indicator never appears. Hiding (value false) takes
            // effect at once.
            if (!DelayedDisplayWebviewIndicator && value)
            {
                await Task.Delay(1000);
                if (token.IsCancellationRequested)
                {
                    return;
                }
            }
            // The value is applied only while the indicator is enabled; otherwise the delayed flag
            // is left as it was.
            if (WebViewIndicatorIsEnabled)
            {
                DelayedDisplayWebviewIndicator = value;
            }
        }
        private void SplitChanged(ScreenSplitMode splitMode)
        {
            // The hamburger icon is refreshed only when the split mode actually changes.
            if (CurrentSplitMode != splitMode)
            {
                CurrentSplitMode = splitMode;
                RaisePropertyChangeHamburgerIcon();
            }
        }
        private void PinChangedByRenderer(bool rendererSaysScreenIsPinned)
        {
            // The renderer's pin state is ignored until previousStateRestored is set; after that a
            // change is applied to the layout service and saved as LeftPinned. The icon is
            // refreshed in either case.
            if (layoutService.IsPinned != rendererSaysScreenIsPinned && previousStateRestored)
            {
                layoutService.IsPinned = rendererSaysScreenIsPinned;
                DocunetConfiguration.LeftPinned = rendererSaysScreenIsPinned;
            }

            RaisePropertyChangeHamburgerIcon();
        }

        private void NotifyShowPDFPageArrows(PopUpBarStateChange obj)
        {
            // The popup bar state argument is not used; any change simply re-evaluates whether the
            // page arrows are shown.
            RaisePropertyChanged(nameof(ShowPDFPageArrows));
        }

        private void ToggleBreadcrumbDisplay()
        {
            // The new state is reported through UodateUIForBreadcrumbChange, and breadcrumbs are
            // rebuilt only when they become visible.
            ShowBreadcrumbs = !ShowBreadcrumbs;
            UodateUIForBreadcrumbChange?.Invoke(this, ShowBreadcrumbs);
            if (ShowBreadcrumbs)
            {
                BuildBreadcrumbs();
            }
        }
        private async void HandleBreadcrumbSelected(BreadcrumbItem crumb)
        {
            if (crumb != null)
            {
                // Home shows the document library in the left pane; the root crumb shows the
                // document's sections; any other crumb follows the link to its section's file and
                // anchor.
                if (crumb.IsHome)
                {
                    docunetWebViewService.ShowDocumentLibrary = true;
                    EventAggregator.GetEvent<ShowLeftPaneEvent>().Publish();
                    EventAggregator.GetEvent<ShowLibraryAndDisplayDocumentEvent>().Publish(null);
                }
                else if (crumb.IsRoot)
                {
                    //for documents dispaly the table of contents from the root of the doc
                    EventAggregator.GetEvent<DisplayDocumentSectionsEvent>().Publish(crumb.Document);
                }
                else
                {
                    await positionService.UserFollowsLink(crumb.Document,
                                                          crumb.TableContentSection.FileName,
                                                          crumb.TableContentSection.Anchor, "");
                }
            }
        }
        private void HandleShowBreadcrumbChanged()
        {
            // Rebuilding is skipped while breadcrumbs are hidden; ToggleBreadcrumbDisplay builds
            // them when they are shown again.
            if (ShowBreadcrumbs)
            {
                BuildBreadcrumbs();
            }
        }
        private void DocunetWebViewService_OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Some web view properties map to derived properties of this view model; every other
            // name is forwarded under the same name, and the hamburger badge is updated after any
            // change.
            switch (e.PropertyName)
            {
                case nameof(docunetWebViewService.InstallingUpdates):
                    RaisePropertyChanged(nameof(FilterUpdatesBlocked));
                    break;
                case nameof(docunetWebViewService.SplitMode):
                    RaisePropertyChangeHamburgerIcon();
                    break;
                case nameof(docunetWebViewService.IsMasterPresented):
                case nameof(docunetWebViewService.IsSearchActive):
                case nameof(docunetWebViewService.IsPinned):
                    RaisePropertyChanged(nameof(ShowSearchButtons));
                    break;
                default:
                    // Names are matched without regard to case; for example "ActiveLayers" lowers
                    // to "activelayers", which contains "layer", so layer selection and the layer
                    // list are refreshed before the name is forwarded.
                    var lower = e.PropertyName?.ToLower() ?? string.Empty;
                    if (lower.Contains("layer"))
                    {
                        RaisePropertyChanged(nameof(EnableLayerSelection));
                        NotifyLayers();

                    }
                    RaisePropertyChanged(e.PropertyName);
                    break;
            }
            UpdateHamburgerBadgeNumber();
        }


        private void LayoutService_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only IsPinned matters here, because it changes whether the search buttons are shown;
            // other layout properties are ignored.
            switch (e.PropertyName)
            {
                case nameof(layoutService.IsPinned):
                    RaisePropertyChanged(nameof(ShowSearchButtons));

                    break;
            }
        }
        private void PositionService_TabActivated(object sender, TabEventArgs args)
        {
            // The activation is passed on to this view model's own TabActivated subscribers with
            // the same arguments before the dependent properties, audiences and thumbnail mask are
            // refreshed.
            TabActivated?.Invoke(this, args);
            RaisePropertyChanged(nameof(ShowSearchButtons));
            RaisePropertyChanged(nameof(ViewingThumbnails));
            RaisePropertyChanged(nameof(EnableLayerSelection));
            UpdateAudiencesForCurrentTab();
            EventAggregator.GetEvent<MaskThumbnailsEvent>().Publish();
        }


        private void UpdateAudiencesForCurrentTab()
        {
            try
            {
                var document = CurrentTab?.CurrentPosition?.GetDocument();

                if (document != null && (!document.IsBranding() || !document.IsCrewNet()) )
                {
                    // The picker state is reset before the new list is built, so filters from the
                    // previous document never remain when the new one has none.
                    Audiences.Clear();
                    AudiencePickerKeys.Clear();
                    ShowAudiencePicker = false;
                    AudienceSearchText = string.Empty;
                    RevealAudienceCategories = 0;
                    ShowAudienceCategories = false;

                    var audiences = manualService.GetAudienceFiltersForDocument(document);
                    if (audiences != null)
                    {
                        // "All" is always added first, mapping to the key "all", so the picker and
                        // DefaultAudienceKey start with it whenever the document has filters.
                        Audiences.Add("All", "all");

                        foreach (var ar in audiences)
                        {
                            Audiences.Add(ar.Text, ar.Key);
                        }
                        // The picker shows the display texts, and an unfiltered copy is kept so
                        // that searches can be applied to it and undone.
                        AudiencePickerKeys = Audiences.Keys.ToList();
                        UnfilteredAudiencePickerKeys.Clear();
                        UnfilteredAudiencePickerKeys.AddRange(AudiencePickerKeys);
                        DefaultAudienceKey = UnfilteredAudiencePickerKeys.FirstOrDefault() ?? string.Empty;
                        // The picker is shown only when there is at least one real filter besides
                        // "All", that is, more than one entry.
                        ShowAudiencePicker = AudiencePickerKeys.Count > 1;

                        var filterType = document.Response.FilterType;
                        if (filterType != null)
                        {
                            // A filter type of "other" is labelled "Audience"; any other type is
                            // used as given, so "Fleet" becomes "Fleet: ".
                            if (filterType.Equals("other"))
                            {
                                filterType = "Audience";
                            }
                            PageFilterType = filterType + ": ";
                        }
                    }
                }
                else
                {
                    Audiences.Clear();
                    AudiencePickerKeys.Clear();
                    ShowAudiencePicker = false;
                    AudienceSearchText = string.Empty;
                }
            }
            catch (Exception e)
            {
                // Any error while building the list is logged and the collections are left as they
                // were when it happened.
                LoggerFacade.LogException(e, "Error populating Audience filter");
            }
        }

        private void PositionService_UpdateTOCPosition(object sender, UpdateTOCArgs e)
        {
            // A new table-of-contents position can change both the breadcrumb trail and whether
            // the open-online button applies.
            HandleShowBreadcrumbChanged();
            RaisePropertyChanged(nameof(ShowOpenOnlineButton));
        }

        /// <summary>
        /// This method invokes the document change over popup navigation action.
        /// As a <see cref="Device.BeginInvokeOnMainThread(Action)"/> must be invoked this method does not return anything based on navigating to the popup.
        /// </summary>
        private void HandleShowPubHubPopup()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                // Navigation is started from the main thread and not awaited by the caller, so any
                // navigation failure is not reported back.
                await NavigationService.NavigateAsync("DocumentChangeOverPopup");
            });
        }
    }
}
