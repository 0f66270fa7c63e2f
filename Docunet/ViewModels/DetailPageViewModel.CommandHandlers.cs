/*
 * Handles the detail page's commands and events: bar pinning and maximising, web view margins, PDF
 * zoom and rotation, link following, history and relative page moves, and page counts. Top and
 * bottom bar state lives in shared DocunetConfiguration flags. Each handler writes those flags
 * first and then reads them back, so pin toggles reach HandleTopPin or HandleBottomPin already
 * flipped. Page movement goes through positionService, and the resulting page is shown through
 * docunetWebViewService and javascriptControllerService. Page counts, file names and anchors come
 * from each document's SQLite databases, opened per call and disposed in a using block.
 */
using Docunet.Constants;
using Docunet.Enumerations;
using Docunet.Events;
using Docunet.Events.Layout;
using Docunet.External;
using Docunet.Extensions;
using Docunet.Model.AppData.Documents;
using Docunet.Model.AppData.Layout;
using Docunet.Model.DataInterfaces;
using Docunet.Model.Documents;
using Docunet.Services;
using Docunet.Services.Extras;
using Microsoft.AppCenter.Analytics;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PCLStorage;
using Prism.Logging;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using Dordetro.Core.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Tab = Docunet.Model.AppData.Layout.Tab;

namespace Docunet.ViewModels
{
    public partial class DetailPageViewModel : ViewModelBase, IPageDisplayer, IDestructible
    {
        /// <summary>
        /// Passes the mode to the page script as the bool's string form, "True" or "False". It then
        /// re-applies zoom for branding documents and notifies every tab with the active tab, so
        /// each tab can refresh its own view.
        /// </summary>
        private async void HandleNightModeChanged(bool mode)
        {
            await javascriptControllerService.NightMode(mode.ToString());

            // Night mode switches values stored in the js localstorage and re-renders the page - resetting the zoom - so we need to reapply the zoom value on switch
            if (CurrentTableState.CurrentDocument?.IsBranding() == true)
            {
                await javascriptControllerService.ZoomReset();
            }

            // Night mode switches values stored in the js localstorage, but doesn't always result in a page re-render. We need to reload the tabs to ensure that the page is updated
            foreach (var tab in Tabs)
            {
                tab.NotifyActive(positionService.CurrentActiveTab);
            }
        }
        /// <summary>
        /// Raises a change for ShowHamburgerIcon so bindings re-read it, then stores the left pane
        /// pin state in configuration.
        /// </summary>
        private void PinOrUnpinLeftPane(bool isPinned)
        {
            RaisePropertyChangeHamburgerIcon();

            DocunetConfiguration.LeftPinned = isPinned;
        }

        /// <summary>
        /// Enum.Parse throws if pin is not a LayoutPin member name. A valid member other than
        /// TopPin or BottomPin flips nothing, but margins are still recomputed. Example: TopPinned
        /// is true and pin is "TopPin", so the flag becomes false, HandleTopPin takes its unpinned
        /// branch, and the top margin drops to 0.
        /// </summary>
        private void TogglePin(string pin)
        {
            var enumPinParam = (LayoutPin)Enum.Parse(typeof(LayoutPin), pin);

            LoggerFacade.LogWithExtra("Toggling pin", new Dictionary<string, string>() { { "pin", pin } }, Category.Debug, Priority.Low);

            if (enumPinParam == LayoutPin.TopPin)
            {
                DocunetConfiguration.TopPinned = !DocunetConfiguration.TopPinned;

                HandleTopPin();
            }
            else if (enumPinParam == LayoutPin.BottomPin)
            {
                DocunetConfiguration.BottomPinned = !DocunetConfiguration.BottomPinned;

                HandleBottomPin();
            }

            // Margins are rebuilt from both pin flags, not only the one that changed, so the
            // container always matches the stored configuration.
            HandleWebViewMargins();
        }

        /// <summary>
        /// A pinned bar gets full opacity and a show event with both flags true. An unpinned bar is
        /// dimmed to 0.5, maximise state is re-applied, and a hide event follows. Its branches
        /// mirror HandleBottomPin.
        /// </summary>
        private void HandleTopPin()
        {
            if (DocunetConfiguration.TopPinned)
            {
                TopPinImage = TopPinned;
                TopPinOpacity = 1;

                EventAggregator.GetEvent<ShowHideTopContainerEvent>().Publish(new PopUpBarStateChange(true, true));
            }
            else
            {
                TopPinImage = TopUnPinned;

                TopPinOpacity = 0.5;

                // Bitwise OR of the two stored ints, for example 1 | 2 gives 3. The two false
                // arguments stop ToggleMaximise from publishing its own show/hide events, so only
                // the hide event below is sent.
                ToggleMaximise(DocunetConfiguration.Maximised | DocunetConfiguration.TopMaximised, false, false);

                EventAggregator.GetEvent<ShowHideTopContainerEvent>().Publish(new PopUpBarStateChange(false, false));
            }
        }

        private void HandleBottomPin()
        {
            if (DocunetConfiguration.BottomPinned)
            {
                BottomPinImage = BottomPinned;

                BottomPinOpacity = 1;

                EventAggregator.GetEvent<ShowHideBottomContainerEvent>().Publish(new PopUpBarStateChange(true, true));
            }
            else
            {
                BottomPinImage = BottomUnPinned;

                BottomPinOpacity = 0.5;

                // Same pattern as the top bar: OR the general and bottom maximise values, and
                // suppress ToggleMaximise's own events so the single hide event below is the one
                // published.
                ToggleMaximise(DocunetConfiguration.Maximised | DocunetConfiguration.BottomMaximised, false, false);

                EventAggregator.GetEvent<ShowHideBottomContainerEvent>().Publish(new PopUpBarStateChange(false, false));
            }
        }

        /// <summary>
        /// Only hides the PDF page arrows; ToggleMaximise is the code that can turn them back on.
        /// </summary>
        private void HandlePDFNavigationArrows()
        {
            ShowPDFPageArrows = false;
        }
        /// <summary>
        /// Awaiting a one-millisecond delay makes the rest run as a continuation instead of
        /// synchronously inside the caller. The reopen comes first so the audience is then loaded
        /// for the tab's new position. The `as` cast passes null when the position is not a
        /// TabHistory.
        /// </summary>
        private async void ReloadPage()
        {
            await Task.Delay(1);

            await positionService.ReopenDocumentAtCurrentPosition(CurrentTab, CurrentTab.CurrentPosition as TabHistory, true);
            await docunetWebViewService.LoadAudienceAsync(CurrentTab);
        }

        /// <summary>
        /// Delegates the left pane pin change to the web view service.
        /// </summary>
        private void HandleLeftPin()
        {
            docunetWebViewService.PinOrUnpinLeftPane();
        }

        /// <summary>
        /// Builds margins from the stored pin flags; a pinned bar reserves space above or below the
        /// web view.
        /// </summary>
        private void HandleWebViewMargins()
        {
            HandleWebViewMargins(DocunetConfiguration.TopPinned, DocunetConfiguration.BottomPinned);
        }

        /// <summary>
        /// Builds margins from flags carried in an event instead of the stored configuration.
        /// </summary>
        private void HandleWebViewMargins(WebViewMarginsEventArgs args)
        {
            HandleWebViewMargins(args.TopMargin, args.BottomMargin);
        }

        private void HandleWebViewMargins(bool topMargin, bool bottomMargin)
        {
            // Thickness takes left, top, right, bottom. Example: top pinned and bottom not gives
            // (0, 48, 0, 0); both pinned gives (0, 48, 0, 50).
            DocunetWebviewContainerMargin = new Thickness(0, topMargin ? 48 : 0, 0, bottomMargin ? 50 : 0);
        }

        private async void HandleTextZoom(double val)
        {
            // With no web view or no loaded source there is no page script to receive the zoom, so
            // the call is skipped.
            if (docunetWebViewService.CurrentWebView is null || docunetWebViewService.CurrentWebView.Source is null)
            {
                return;
            }

            await javascriptControllerService.HtmlTextZoom(val);
        }

        private void TogglePdfDisplay()
        {
            // The flag lives on the tab, and the event has no payload. Subscribers have to read
            // the current tab to learn the new visibility.
            CurrentTab.ThumbnailsInView = !CurrentTab.ThumbnailsInView;

            EventAggregator.GetEvent<UpdateThumbnailVisibility>().Publish();
        }

        private void HandleMetaDataChange(ReloadTabsFromMetadataArgs metadata)
        {
            // Each updated document is matched on both code and revision id. Only the first
            // matching tab is retitled, and documents with no open tab are ignored.
            foreach (var response in metadata.Documents)
            {
                var tab = Tabs.Where(t => t.CurrentPosition.GetDocument().Code == response.Code && t.CurrentPosition.GetDocument().RevisionId == response.RevisionId).FirstOrDefault();

                if (tab != null)
                {
                    LoggerFacade.LogWithExtra("Updating Tab title on Meta change", new Dictionary<string, string>() { { "tab", tab.ToString() }, { "new title", response.Title } }, Category.Info, Priority.Medium);

                    // The title is changed through the tab service first, then the tab raises its
                    // title notification so the header shows the stored value.
                    tabService.UpdateTabTitle(tab, response.Title);
                    tab.NotifyTitleUpdate();
                }
            }
        }

        private void HandleCloseImageViewer()
        {
            // Clears the flag that records an open image viewer.
            imageViewerOpen = false;
        }

        /// <summary>
        /// Lines that arrive while ShowDebugOutput is off are dropped, not buffered. Each accepted
        /// line copies the whole log text into a builder, appends the line and a newline, and
        /// assigns the result back.
        /// </summary>
        private void LoggingService_NewLineAdded(object sender, string e)
        {
            if (this.ShowDebugOutput == true)
            {
                this.LogsMessage = new StringBuilder(this.LogsMessage).AppendLine(e).ToString();
            }
        }

        private void RaisePropertyChangeHamburgerIcon()
        {
            RaisePropertyChanged(nameof(ShowHamburgerIcon));
        }

        /// <summary>
        /// Follows a link clicked in page content. An internal reference stays in the current
        /// document. An external one is resolved by code and preferred revision, with an alert when
        /// it is missing or filtered out by tags. A right click opens a new tab while under the tab
        /// limit; any other click navigates the current tab. PDFs then get their thumbnail
        /// highlight refreshed.
        /// </summary>
        private async Task HandleReference(JObject handlerJson)
        {
            // Link handling is serialised through flowControl. A link arriving while another is
            // being handled waits, and if the wait returns false it is only logged and dropped.
            var semaphore = await flowControl.WaitAsync(2000);

            if (semaphore)
            {
                try
                {
                    HandlerReference linkInformation = handlerJson.ToObject<HandlerReference>();

                    IDocument document = null;
                    string filename = null;
                    string anchor = null;
                    if (linkInformation.IsInternalReference)
                    {
                        LoggerFacade.LogWithExtra("Handling internal reference", new Dictionary<string, string>() { { "page", linkInformation.Page } }, Category.Info, Priority.Medium);
                        document = CurrentTab.CurrentPosition?.GetDocument();
                        // The page path from the script carries a root directory that is removed,
                        // leaving a file name as used in the document's tables.
                        filename = linkInformation.Page.RemoveRootDirectory();
                        anchor = linkInformation.Id;
                    }
                    else if (linkInformation.IsExternalReference)
                    {
                        LoggerFacade.LogWithExtra("Handling external refernce", new Dictionary<string, string>() { { "reference", linkInformation.Code } }, Category.Info, Priority.Medium);
                        // The returned flag tells whether tag filtering caused the miss. It only
                        // changes which alert text is shown.
                        var (document1, tagFiltering) = docunetManualService.GetDocumentWithEffectiveRevisionID(linkInformation.Code, null, linkInformation.PreferredRevisionId);
                        document = document1;
                        if (document == null)
                        {
                            if (tagFiltering)
                            {
                                await pageDialogService.DisplayAlertAsync("Error", $"The destination document {linkInformation.Code} is not available\ndue to the current Tag selection", "Ok");
                            }
                            else
                            {
                                await pageDialogService.DisplayAlertAsync("Error", $"The destination document {linkInformation.Code} is not in your library", "Ok");
                            }
                        }
                        else
                        {
                            var anchorTable = docunetManualService.GetAnchorTableFromAnchor(linkInformation.Id, document);

                            // An unknown anchor ends the handling with an alert. The return is
                            // inside the try, so the finally block still releases flowControl.
                            if (anchorTable == null)
                            {
                                anchorTable = docunetManualService.GetFirstAnchorTable(document);
                                await pageDialogService.DisplayAlertAsync("Error", $"Destination link not found", "Ok");
                                return;
                            }

                            filename = anchorTable.Filename;
                            anchor = anchorTable.Anchor;
                        }
                    }
                    else
                    {
                        LoggerFacade.LogWithExtra("Unknown handler type", new Dictionary<string, string>() { { "json", handlerJson.ToString() } }, Category.Debug, Priority.Medium);
                    }

                    // The external-miss and unknown-type paths both leave filename and anchor
                    // null, so they end here without navigating.
                    if (document is null || filename is null || anchor is null)
                    {
                        return;
                    }

                    if (linkInformation.IsRightClick)
                    {
                        // At or above MAXTABCOUNT no tab is opened, and only the too-many-tabs
                        // message is shown.
                        if (Tabs.Count < DocunetConstants.MAXTABCOUNT)
                        {
                            await positionService.UserFollowsLinkInNewTab(document, filename, anchor);
                            await docunetWebViewService.LoadAudienceAsync(document, docunetWebViewService.DefaultAudienceKey);
                        }
                        else
                        {
                            await DisplayTooManyTabsMessage();
                        }
                    }
                    else
                    {
                        bool displayed = false;
                        // Handles filename linkInformation
                        if (anchor != null)
                        {
                            docunetWebViewService.ClearSelectedSearch();

                            // The result is true only when the destination was displayed. A false
                            // result leads to the not-found alert naming the anchor.
                            displayed = await positionService.UserFollowsLink(document, filename, anchor);

                            await docunetWebViewService.LoadAudienceAsync(CurrentTab);
                        }

                        if (!displayed)
                        {
                            await pageDialogService.DisplayAlertAsync("Error", $"The destination {anchor} was not found on the system", "Ok");
                        }
                    }

                    // The thumbnail highlight is published for every PDF destination, including
                    // the new-tab path and after a not-found alert.
                    if (document.IsPdf)
                    {
                        EventAggregator.GetEvent<HighlightThumbnailEvent>().Publish();
                    }
                }
                catch (Exception e)
                {
                    // The link fields are parsed again here only to enrich the exception log.
                    string details = string.Empty;
                    if (handlerJson == null)
                    {
                        details = "handlerJson is null";
                    }
                    else
                    {
                        HandlerReference linkInformation = handlerJson.ToObject<HandlerReference>();
                        details = $"Id: {linkInformation.Id} Code: {linkInformation.Code} RevisionId: {linkInformation.PreferredRevisionId} Library: {linkInformation.Library} Page: {linkInformation.Page} RightClick: {linkInformation.IsRightClick}";
                    }
                    LoggerFacade.LogException(e, details);
                }
                finally
                {
                    // Runs on every path inside the try, early returns included, so the next
                    // queued link can proceed.
                    flowControl.Release();
                }
            }
            else
            {
                LoggerFacade.Log("Unale to aquire mutex for handle reference", Category.Debug, Priority.Medium);
            }
        }

        /// <summary>
        /// Parses the script's annotation JSON, which uses the keys id, text and category, with
        /// category as an integer. It filters the current document's annotations by text and
        /// category and returns the one whose Id matches. It returns null when there is no tab,
        /// position or document, or when nothing matches.
        /// </summary>
        private MarshalledAnnotationResult FindAnnotation(string annotationJson)
        {
            var handlerJson = JObject.Parse(annotationJson);
            var annotationId = (string)handlerJson["id"];
            var annotationText = (string)handlerJson["text"];
            var categoryText = (int)handlerJson["category"];

            var document = CurrentTab?.CurrentPosition?.GetDocument();
            if (document != null)
            {

                var annotations = annotateService.FilterAnnotations(document,
                                                                    true,
                                                                    annotationText,
                                                                    AnnotationCategory.GetCategory(categoryText));

                foreach (var annotation in annotations)
                {
                    if (annotation.Id.Equals(annotationId))
                    {
                        return annotation;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// With no value, maximise toggles: anything above Min drops to Min, otherwise it jumps to
        /// Max. Callers passing a value set it directly, as the unpin handlers do with their
        /// OR-combined values.
        /// </summary>
        private void ToggleMaximise(int? value = null, bool showHideTop = true, bool showHideBottom = true)
        {
            if (value == null)
            {
                value = DocunetConfiguration.Maximised > DocunetConfiguration.Min ? DocunetConfiguration.Min : DocunetConfiguration.Max;
            }

            LoggerFacade.Log("Toggling Maximise", Category.Debug, Priority.Low);

            DocunetConfiguration.Maximised = value.Value;

            if (showHideTop)
            {
                // The show flag is the inverse of the TopHidden configuration value read after
                // Maximised has been stored.
                EventAggregator.GetEvent<ShowHideTopContainerEvent>().Publish(new PopUpBarStateChange(!DocunetConfiguration.TopHidden));
            }

            if (showHideBottom)
            {
                EventAggregator.GetEvent<ShowHideBottomContainerEvent>().Publish(new PopUpBarStateChange(!DocunetConfiguration.BottomHidden));
            }


            // With the bottom bar pinned the arrows simply flip, for example true becomes false.
            // Otherwise they are shown exactly when the bottom bar is not hidden.
            ShowPDFPageArrows = DocunetConfiguration.BottomPinned ? !ShowPDFPageArrows : !DocunetConfiguration.BottomHidden;
        }

        private void CloseMasterDisplayIfNotPinned()
        {
            // The master pane is hidden when it is not pinned, in compact split mode, or on a
            // phone. The event is published on the main thread because subscribers touch UI.
            if (!layoutService.IsPinned || CurrentSplitMode == StaticMethods.ScreenSplitMode.Compact || Device.Idiom == TargetIdiom.Phone)
            {
                MainThread.BeginInvokeOnMainThread(() => EventAggregator.GetEvent<HideMasterEvent>().Publish());
            }
        }

        /// <summary>
        /// Non-PDF documents report zero. PDFs are counted from the document's content database,
        /// not the manual database.
        /// </summary>
        private int GetThumbnailCountForDocument(IDocument document)
        {
            if (!document.IsPdf)
            {
                return 0;
            }

            using (var manualDb = new SQLiteConnection(storageService.GetAbsolutePathOfContentSqLite(document.Response.Code, document.Response.RevisionId), nameof(GetThumbnailCountForDocument)))
            {
                // The argument joins a table name and a WHERE clause, so only index rows whose
                // vff_filename starts with "thumbnails" are counted.
                return manualDb.GetRowCount("vff_index where vff_index.vff_filename like 'thumbnails%'");
            }
        }

        /// <summary>
        /// Refreshes the page indicator properties from the tab's current position. Branding and
        /// CrewNet documents are shown as a single page with no page navigation. Other documents
        /// get their page count from the rows of page_table in the manual database, and the count
        /// is stored back on the position.
        /// </summary>
        private void UpdatePageInformation(Tab tab)
        {
            LoggerFacade.Log("Updating page information", Category.Debug, Priority.Medium);

            // Positions that are not history records have no page data, so the indicator is left
            // as it was.
            if (!(tab.CurrentPosition is ITabHistoryRecord currentPosition))
            {
                return;
            }

            if (currentPosition.GetDocument().Code.Equals("BRANDING") || currentPosition.GetDocument() is CrewNetDocument)
            {
                PageIndex = 0;
                PageCount = 1;
                HasNextPage = false;
                HasPreviousPage = false;
                DisplayPageInformation = false;
                RaisePropertyChanged(nameof(PageCountLabel));

                return;
            }

            var lastPage = currentPosition.GetDocument().Response;

            var path = storageService.GetAbsolutePathOfManualSqLite(lastPage.Code, lastPage.RevisionId);
            int pageCount = 0;

            using (var manualDb = new SQLiteConnection(path, nameof(UpdatePageInformation)))
            {
                pageCount = manualDb.GetRowCount("page_table");
            }

            currentPosition.PageCount = pageCount;

            LoggerFacade.Log("Updating Page Count", Category.Debug, Priority.Medium);

            PageIndex = currentPosition.PageIndex;
            PageCount = currentPosition.PageCount;
            // Example: PageIndex 0 with 5 pages gives HasNextPage true (0 < 4) and HasPreviousPage
            // false. PageIndex 4 gives the reverse. An empty page_table gives a count of 0, so
            // HasNextPage is false.
            HasNextPage = currentPosition.PageIndex < currentPosition.PageCount - 1;
            HasPreviousPage = currentPosition.PageIndex != 0;
            DisplayPageInformation = currentPosition.GetDocument().IsPdf;
            ViewingPdf = currentPosition.GetDocument().IsPdf;

            RaisePropertyChanged(nameof(PageCountLabel));
        }

        private async void DefaultPdfScale()
        {
            // Resets the scale to the configured fit value and pushes it to the page script.
            PdfScale = DocunetConfiguration.PDFZoomToFit;
            await javascriptControllerService.ZoomToFit(PdfScale);
        }

        /// <summary>
        /// Steps the rotation through "0", "90", "180", "270" and back to "0". Any other stored
        /// string is logged and reset to "0". The angle is then applied in the page, and the web
        /// view service is asked to save the page's current state.
        /// </summary>
        private async void PdfRotate()
        {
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
                    LoggerFacade.Log("Unexpected rotate angle " + PdfRotation + ", resetting to 0", Category.Exception, Priority.High);
                    PdfRotation = "0";
                    break;
            }

            await javascriptControllerService.RotatePageToAngle(PdfRotation);

            await docunetWebViewService.SaveCurrentPageStateBeforeNavigation();
        }

        private async void HandleScalePdf()
        {
            // The scale string comes from ScalePdf and is handed straight to the page script's
            // zoom-to-fit.
            string scale = ScalePdf();

            await javascriptControllerService.ZoomToFit(scale);
        }

        /// <summary>
        /// Moves the current tab through its history by the delta in param. The strings "-1" and
        /// "1" are gated by CanGoBack and CanGoForward. Other strings skip those gates and rely on
        /// CanNavigateOnHistoricDelta.
        /// </summary>
        private async Task LoadHistoricPage(string param)
        {
            if (param == "-1" && !CanGoBack)
            {
                return;
            }

            if (param == "1" && !CanGoForward)
            {
                return;
            }

            if (docunetWebViewService?.CurrentWebView is null)
            {
                LoggerFacade.Log("LoadHistoric Page - DocunetWebViewService is null", Category.Warn, Priority.High);

                return;
            }

            try
            {
                LoggerFacade.LogWithExtra("Loading historic page", new Dictionary<string, string>() { { "direction", param } }, Category.Debug, Priority.Medium);

                // A non-numeric param leaves delta at 0. Whether that is allowed is then decided
                // by CanNavigateOnHistoricDelta.
                int.TryParse(param, out int delta);

                if (CurrentTab is null)
                {
                    LoggerFacade.Log("LoadHistoric Page - No current Tab", Category.Warn, Priority.High);

                    return;
                }

                var firstPage = CurrentTab.CurrentPosition;
                if (firstPage is null)
                {
                    LoggerFacade.Log("LoadHistoric Page - No first page", Category.Warn, Priority.High);

                    return;
                }

                var firstDocument = firstPage.GetDocument();

                if (firstDocument is null)
                {
                    LoggerFacade.Log("LoadHistoric Page - No first document", Category.Warn, Priority.High);

                    return;
                }

                if (!CurrentTab.CanNavigateOnHistoricDelta(delta))
                {
                    return;
                }

                var destinationPage = CurrentTab.GetPostionforHistoricDelta(delta);

                if (destinationPage is null)
                {
                    LoggerFacade.Log("LoadHistoric Page - destination page", Category.Warn, Priority.High);

                    return;
                }

                bool displayed = await positionService.UserNavigatesHistory(destinationPage);

                if (displayed)
                {
                    IDocument nextDocument = destinationPage.GetDocument();
                    // Notices and revisions are refreshed in the web view service only when
                    // SetDocument reports a change. The label update below runs either way.
                    if (CurrentTableState.SetDocument(nextDocument))
                    {
                        docunetWebViewService.UpdateNoticesAndRevisions();
                    }

                    HandleNoticesAndRevisions();

                    EventAggregator.GetEvent<RequestAnnotationFilterEvent>().Publish();

                    // Thumbnails are hidden only when the document code changes; moving between
                    // pages of the same code keeps them.
                    if (firstDocument.Code != destinationPage.GetDocument().Code)
                    {
                        CurrentTab.ThumbnailsInView = false;
                        EventAggregator.GetEvent<UpdateThumbnailVisibility>().Publish();
                    }

                    // The active tab's selected filter wins, and the service default is used when
                    // there is no tab or no filter.
                    string audience = positionService.CurrentActiveTab?.SelectedFilter ?? docunetWebViewService.DefaultAudienceKey;

                    await docunetWebViewService.LoadAudienceAsync(destinationPage.GetDocument(), audience);
                    EventAggregator.GetEvent<HighlightThumbnailEvent>().Publish();
                    return;
                }

                LoggerFacade.Log("LoadHistoric Page -failed to display page", Category.Warn, Priority.High);
            }
            catch (Exception ex)
            {
                LoggerFacade.LogWithExtra("LoadHistoricPageAsync Fail", new Dictionary<string, string>() { { "direction", param } }, Category.Warn, Priority.High);
                LoggerFacade.LogException(ex, "Unable to navigate historic stack");
            }
        }

        /// <summary>
        /// An empty label is replaced by the active tab's label. When there is no active tab or its
        /// label is null, "Document" is used.
        /// </summary>
        private void HandleNoticesAndRevisions(string label = "")
        {
            if (string.IsNullOrEmpty(label))
            {
                Tab tab = positionService.CurrentActiveTab;
                label = tab?.RevisionsAndNoticesLabel ?? "Document";
            }
            docunetWebViewService.HandleNoticesAndRevisions(label);
        }

        /// <summary>
        /// Ignores delta. Returns false only while LoadRelativePage is running, because that method
        /// sets the flag at its start and clears it in its finally block.
        /// </summary>
        private bool CanLoadRelativePage(string delta)
        {
            return !loadingRelativePage;
        }

        /// <summary>
        /// Steps a PDF by a relative page count. The page is looked up by sequence number, and the
        /// link to that page's first "page-" anchor is followed. The tab's page index is then
        /// updated and the zoom re-applied. Any exception is logged, and the loading flag is always
        /// cleared.
        /// </summary>
        private async void LoadRelativePage(string delta)
        {
            try
            {
                loadingRelativePage = true;
                LoggerFacade.LogWithExtra("Loading relative page", new Dictionary<string, string>() { { "delta", delta } }, Category.Debug, Priority.Medium);
                docunetWebViewService.ToggleMaximizeOnScroll = DocunetWebViewService.ToggleMax.True;

                var deltaIsNumber = int.TryParse(delta, out int deltaIndex);
                // The position is captured before navigating, so the new index is computed from
                // the old one. Example: PageIndex 3 with delta "-1" queries page_seq 2 and stores
                // index 2.
                var page = CurrentTab.CurrentPosition;

                var anchorTable = GetRelativePDFPage(deltaIndex);

                // A non-numeric delta parses as 0 and looks up the current page, but the load
                // still stops here because deltaIsNumber is false.
                if (!deltaIsNumber || anchorTable is null)
                {
                    return;
                }

                RelativePageLoaded = true;

                await positionService.UserFollowsLink(page.GetDocument(), anchorTable.Filename, anchorTable.Anchor);
                tabService.UpdateTabCurrentPageIndex(CurrentTab, page.PageIndex + deltaIndex);

                UpdatePageInformation(CurrentTab);

                await javascriptControllerService.ZoomToFit(PdfScale);

                EventAggregator.GetEvent<HighlightThumbnailEvent>().Publish();
            }
            catch (Exception ex)
            {
                LoggerFacade.LogException(ex, "Exception LoadRelativePage");
            }
            finally
            {
                loadingRelativePage = false;
            }
        }

        /// <summary>
        /// Finds the anchor for the page deltaIndex away from the current one. It returns null when
        /// there is no manual database path, no page_table row with that sequence, or no matching
        /// anchor.
        /// </summary>
        private AnchorTable GetRelativePDFPage(int deltaIndex)
        {
            var lastPage = CurrentTab.CurrentPosition;
            var response = lastPage.GetDocument().Response;
            var path = storageService.GetAbsolutePathOfManualSqLite(response.Code, response.RevisionId);

            if (path is null)
            {
                return null;
            }

            using (var manualDb = new SQLiteConnection(path, nameof(GetRelativePDFPage)))
            {
                // SQLite's IS compares like = for the integer sequence, and LIMIT 1 takes a single
                // page row.
                IList<PageTable> pageTables = manualDb.Query<PageTable>($"select * from page_table where page_table.page_seq is {lastPage.PageIndex + deltaIndex} limit 1;");
                PageTable query = pageTables.FirstOrDefault();

                if (query is null)
                {
                    return null;
                }

                // Single quotes in the file name are doubled so the name stays inside the quoted
                // SQL literal below.
                var safeFileName = query.FileName?.Replace("'", "''");
                // The LIKE pattern keeps only anchors whose name contains "page-". The first such
                // row is returned.
                var anchorTableQuery = manualDb.Query<AnchorTable>($"select * from anchor_table where anchor_table.filename is '{safeFileName}' and anchor_table.anchor like '%page-%';");
                AnchorTable anchorTable = anchorTableQuery is null ? null : anchorTableQuery.FirstOrDefault();

                return anchorTable;
            }
        }

        /// <summary>
        /// Adds a history entry to the tab for a newly shown page. Branding pages and pages whose
        /// state will be loaded are skipped. A page is recorded only when its file and anchor, or
        /// its document code and revision, differ from the tab's current history entry.
        /// </summary>
        private void UpdateTabHistory(Tab currentTab, IDocument document, string fileName, string anchor, bool loadStateRequired, bool isBranding)
        {
            currentTab.NotifyTitleUpdate();

            var history = currentTab.CurrentPosition as TabHistory;

            if (!isBranding && !loadStateRequired)
            {
                // The page index is looked up with the file name as passed, before any "_search"
                // marker is removed below.
                var pageTable = docunetManualService.GetIndexForPage(document, fileName);

                // A null anchor on the current entry makes isSameFile false, so the page counts as
                // new even when the file name matches.
                bool isSameFile = history.Filename.Equals(fileName) && (history?.Anchor?.Equals(anchor) ?? false);
                var sameDocument = history.GetDocument().Code.Equals(document.Code) && history.GetDocument().RevisionId.Equals(document.RevisionId);

                long pageSequence = 0;
                if (!isSameFile || !sameDocument)
                {
                    var tagSuffix = "_search";
                    int nIndex = fileName.IndexOf(tagSuffix);

                    if (nIndex > -1)
                    {
                        // Replace removes every occurrence of the marker, not only a trailing one.
                        // Example: "p_search" is stored as "p".
                        fileName = fileName.Replace("_search", string.Empty);
                    }


                    if (pageTable != null)
                    {
                        pageSequence = pageTable.PageSequence;
                    }

                    // The concrete document type selects the matching AddHistoryToTab overload.
                    // Every new entry gets 0 for the value before the page sequence, and a
                    // sequence of 0 when no page index was found.
                    if (document is Document)
                    {
                        tabService.AddHistoryToTab(currentTab, document as Document, fileName, anchor, 0, pageSequence);
                    }
                    else if (document is CrewNetDocument)
                    {
                        tabService.AddHistoryToTab(currentTab, document as CrewNetDocument, fileName, anchor, 0, pageSequence);
                    }
                    else
                    {
                        tabService.AddHistoryToTab(currentTab, document as HDocument, fileName, anchor, 0, pageSequence);
                    }
                }
            }
        }

        /// <summary>
        /// "-1" zooms out and "1" zooms in; any other string resets the zoom.
        /// </summary>
        private async Task HandleZoomRequestAsync(string zoom)
        {
            if (zoom.Equals("-1"))
            {
                LoggerFacade?.Log("Zooming out", Category.Info, Priority.Low);
                await javascriptControllerService.ZoomOut();
            }
            else if (zoom.Equals("1"))
            {
                LoggerFacade?.Log("Zooming in", Category.Info, Priority.Low);
                await javascriptControllerService.ZoomIn();
            }
            else
            {
                LoggerFacade?.Log("Resetting zoom", Category.Info, Priority.Low);
                await javascriptControllerService.ZoomReset();
            }
        }

        /// <summary>
        /// Restores PDF scale and rotation from a history entry's saved state JSON, using the keys
        /// lastZoomToFit and rotation. An empty state gives the configured fit scale and "0". A
        /// blank key keeps the previous value. A parse failure is logged and leaves both values
        /// unchanged.
        /// </summary>
        private void UpdatePdfState(TabHistory page)
        {
            if (string.IsNullOrEmpty(page.State))
            {
                PdfScale = DocunetConfiguration.PDFZoomToFit;
                PdfRotation = "0";
            }
            else
            {
                try
                {
                    JObject pdfState = JObject.Parse(page.State);

                    string lastZoom = (string)pdfState["lastZoomToFit"];
                    string rotation = (string)pdfState["rotation"];

                    if (!string.IsNullOrWhiteSpace(lastZoom))
                    {
                        PdfScale = lastZoom;
                    }

                    if (!string.IsNullOrWhiteSpace(rotation))
                    {
                        PdfRotation = rotation;
                    }
                }
                catch (Exception ex)
                {
                    LoggerFacade.LogException(ex, $"Page State: {page.State}");
                }
            }
        }

        /// <summary>
        /// Any property change on the table state is forwarded as a CurrentTableState change, so
        /// bindings that go through it re-evaluate.
        /// </summary>
        private void OnTableStatePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RaisePropertyChanged(nameof(CurrentTableState));
        }

        /// <summary>
        /// Each focus toggles the audience categories. Opening navigates to the audiences popup and
        /// passes the focused view under "layout". Closing clears the search text.
        /// </summary>
        private async void AudienceFocused(View layout)
        {
            ShowAudienceCategories = !ShowAudienceCategories;

            if (ShowAudienceCategories)
            {
                var parameters = new NavigationParameters
                {
                    { "layout", layout }
                };
                await NavigationService.NavigateAsync("AudiencesPopup", parameters);
            }
            else
            {
                AudienceSearchText = string.Empty;
            }
        }

        /// <summary>
        /// Raises changes for all six layer colour properties so bound backgrounds and borders
        /// re-read them together.
        /// </summary>
        private void NotifyLayers()
        {
            RaisePropertyChanged(nameof(Layer1BackGroundColour));
            RaisePropertyChanged(nameof(Layer2BackGroundColour));
            RaisePropertyChanged(nameof(Layer3BackGroundColour));
            RaisePropertyChanged(nameof(Layer1BorderColour));
            RaisePropertyChanged(nameof(Layer2BorderColour));
            RaisePropertyChanged(nameof(Layer3BorderColour));
        }

        /// <summary>
        /// Returns the file name of the page with the given sequence in the manual database, or
        /// null when no row matches.
        /// </summary>
        private string GetFileNameForPage(long pageNumber, TabHistory currentPage)
        {
            string fileName = null;
            var response = currentPage.GetDocument().Response;
            var path = storageService.GetAbsolutePathOfManualSqLite(response.Code, response.RevisionId);

            using (var manualDb = new SQLiteConnection(path, nameof(GetFileNameForPage)))
            {
                var query = $"select * from page_table where page_table.page_seq = {pageNumber};";
                var pageTables = manualDb.Query<PageTable>(query);
                if (pageTables.FirstOrDefault() is PageTable pageTable)
                {
                    fileName = pageTable?.FileName;
                }
            }
            return fileName;
        }

        /// <summary>
        /// Runs reference-data expansion for this file before reading it. The page's full text is
        /// returned, and any failure in expansion, lookup or reading is logged and gives an empty
        /// string.
        /// </summary>
        private async Task<string> GetPageHtml(string fileName, IDocument document)
        {
            try
            {
                await dataExpansionService.ExpandReferenceDataAsync(document, fileName);

                IFile file;
                var audience = await docunetManualService.GetPageFromDocumentAsync(document.Response, fileName);

                file = audience;

                var pageContent = await file.ReadAllTextAsync();
                return pageContent;
            }
            catch (Exception ex)
            {
                LoggerFacade.LogException(ex, "Failed to get html content");
                return string.Empty;
            }
        }

        private void ShowMaster()
        {
            // The left pane is shown unless it is pinned on a non-phone device in landscape.
            // Example: a pinned tablet in portrait still gets the event.
            if (!DocunetConfiguration.LeftPinned || Device.Idiom == TargetIdiom.Phone || App.Orientation == DisplayOrientation.Portrait)
            {
                EventAggregator.GetEvent<ShowLeftPaneEvent>().Publish();
            }
        }

        private void ClosePopup()
        {
            // Closes the audience categories without clearing AudienceSearchText, unlike the close
            // branch of AudienceFocused.
            ShowAudienceCategories = false;
        }
    }
}
