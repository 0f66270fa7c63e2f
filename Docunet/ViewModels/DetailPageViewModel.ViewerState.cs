/*
 * Exposes the detail page's viewer state to bindings and builds the JSON setup payload that the
 * document web view loads. Most properties are backed by fields and raised through SetProperty.
 * Others forward to the web view, layout, theme, user and position services, so this view model
 * and those services read and write the same state. Displaying a page runs
 * PrepareDocumentForViewer and then DisplayDocumentInWebView. GetStateForPage gathers document,
 * search, annotation, PDF, read-and-sign, filter and pin settings into one serialized object.
 * RelativePageLoaded links the two paths: thumbnail navigation sets it, and GetStateForPage reads
 * it and then clears it.
 */
using Docunet.Enumerations;
using Docunet.Events;
using Docunet.Events.Table;
using Docunet.Events.Webview;
using Docunet.Extensions;
using Docunet.Model;
using Docunet.Model.AppData.Documents;
using Docunet.Model.AppData.Layout;
using Docunet.Model.Documents;
using Docunet.Model.Layout;
using Docunet.Model.Search;
using Docunet.Model.Webview;
using Docunet.Services;
using Docunet.Services.Extras;
using static Docunet.Services.StaticMethods;
using Docunet.Views;
using Flex;
using Microsoft.AppCenter.Analytics;
using Newtonsoft.Json;
using Prism.Events;
using Prism.Logging;
using Prism.Navigation;
using Syncfusion.XForms.TreeView;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dordetro.Core.Events;
using Dordetro.Core.Model.Info;
using Dordetro.Core.Services.Interfaces;
using WebView.Events;
using Xamarin.Essentials;
using Xamarin.Forms;
using AppData = Docunet.Model.AppData;
using Tab = Docunet.Model.AppData.Layout.Tab;
using TaskStatus = System.Threading.Tasks.TaskStatus;

namespace Docunet.ViewModels
{
    public partial class DetailPageViewModel : ViewModelBase, IPageDisplayer, IDestructible
    {
        #region properties

        /// <summary>
        /// White wins whenever Layer3Active is true. Otherwise Layer3 chooses between two
        /// application resources, so a missing resource key surfaces here when the binding reads
        /// the value.
        /// </summary>
        public object Layer3BorderColour
            => Layer3Active
                ? Color.White
                : Layer3
                    ? Application.Current.Resources["activeHighlightForLayers"]
                    : Application.Current.Resources["disabledHighlight"];

        public double RevealAudienceCategories
        {
            get => revealAudienceCategories;
            set => SetProperty(ref revealAudienceCategories, value);
        }

        public string AudiencePickerColour
        {
            get => audiencePickerColour;
            set => SetProperty(ref audiencePickerColour, value);
        }

        /// <summary>
        /// The setter stores the flag first and then derives two dependent values, so bindings see
        /// the glyph and the 1/0 value change together with the flag.
        /// </summary>
        public bool ShowAudienceCategories
        {
            get => showAudienceCategories;
            set
            {
                SetProperty(ref showAudienceCategories, value);
                AudiencePickerColour = value ? "∧" : "∨";
                // This reads the backing field just written, so it always matches value: true
                // gives 1 and false gives 0.
                RevealAudienceCategories = showAudienceCategories ? 1 : 0;
            }
        }

        public bool CanGoBack
        {
            get => canGoBack;
            set => SetProperty(ref canGoBack, value);
        }

        public bool CanGoForward
        {
            get => canGoForward;
            set => SetProperty(ref canGoForward, value);
        }

        /// <summary>
        /// This is not backed by a field; it lives on the current tab, so switching tabs changes
        /// the value without any notification from here.
        /// </summary>
        public bool ViewingThumbnails
        {
            get
            {
                // Reading without an active tab logs a high-priority warning and yields false; the
                // setter silently ignores writes in the same case.
                if (CurrentTab == null) LoggerFacade.Log("No Active Tab", Category.Warn, Priority.High);

                return CurrentTab != null && CurrentTab.ThumbnailsInView;
            }
            set
            {
                if (CurrentTab != null) CurrentTab.ThumbnailsInView = value;
            }
        }

        public bool ViewingPdf
        {
            get => viewingPdf;
            set
            {
                SetProperty(ref viewingPdf, value);
                // ShowPDFPageArrows is computed from ViewingPdf, so its binding must be told to
                // re-read whenever this flag changes.
                RaisePropertyChanged("ShowPDFPageArrows");
            }
        }

        public DocunetConfiguration DocunetConfiguration => layoutService.DocunetConfiguration;

        public IList<PDFThumbnail> PdfThumbnails
        {
            get => pdfThumbnails;
            set => SetProperty(ref pdfThumbnails, value);
        }

        public bool HasNextPage
        {
            get => hasNextPage;
            set => SetProperty(ref hasNextPage, value);
        }

        public bool HasPreviousPage
        {
            get => hasPreviousPage;
            set => SetProperty(ref hasPreviousPage, value);
        }

        public long PageIndex
        {
            get => pageIndex;
            set => SetProperty(ref pageIndex, value);
        }

        public long PageCount
        {
            get => pageCount;
            set => SetProperty(ref pageCount, value);
        }

        public bool DisplayPageInformation
        {
            get => displayPageInformation;
            set => SetProperty(ref displayPageInformation, value);
        }

        /// <summary>
        /// PageIndex is zero-based and PageCount is a total. For example, PageIndex 0 with
        /// PageCount 12 reads "1 of 12". The label is computed on each read.
        /// </summary>
        public string PageCountLabel => $"{PageIndex + 1} of {PageCount}";

        public bool RelativePageLoaded
        {
            get => relativePageLoaded;
            set => SetProperty(ref relativePageLoaded, value);
        }

        public string PdfRotation
        {
            get => pdfRotation;
            set => SetProperty(ref pdfRotation, value);
        }

        public string PdfScale
        {
            get => pdfScale;
            set => SetProperty(ref pdfScale, value);
        }

        public TabHistory LastKnownPage
        {
            get => lastKnownPage;
            set => SetProperty(ref lastKnownPage, value);
        } //This is used to check if the file showing is the same as last loaded, for maintaining state.

        /// <summary>
        /// Both pin names come from the enum's ToString, so renaming the enum members changes these
        /// strings.
        /// </summary>
        public string TopPin => LayoutPin.TopPin.ToString();
        public string BottomPin => LayoutPin.BottomPin.ToString();

        public double TopPinOpacity
        {
            get => topPinOpacity;
            set => SetProperty(ref topPinOpacity, value);
        }

        public double BottomPinOpacity
        {
            get => bottomPinOpacity;
            set => SetProperty(ref bottomPinOpacity, value);
        }

        /// <summary>
        /// On UWP the arrows follow ViewingPdf alone. On other platforms the stored showPDFArrows
        /// flag must also be true. The setter only stores that flag, so on UWP a write has no
        /// visible effect.
        /// </summary>
        public bool ShowPDFPageArrows
        {
            get =>
                (Device.RuntimePlatform != "UWP" && ViewingPdf && showPDFArrows) ||
                (Device.RuntimePlatform == "UWP" && ViewingPdf);
            set => SetProperty(ref showPDFArrows, value);
        }

        #endregion properties

        #region DocunetWebViewService Props and Services

        /// <summary>
        /// Reads from whatever web view was last assigned through CurrentWebView; it throws if none
        /// has been assigned yet.
        /// </summary>
        public string GetCurrentSource => docunetWebViewService.CurrentWebView.Source;

        public bool IsAnnotationaActive => docunetWebViewService.IsAnnotationsActive;

        /// <summary>
        /// This is write-only: assigning it hands the web view to the shared service that the other
        /// forwarding members here read from.
        /// </summary>
        public WebView.FormsWebView CurrentWebView
        {
            set => docunetWebViewService.CurrentWebView = value;
        }

        public string GetApplicationName => dordetroService.CurrentApplication.ApplicationName;

        /// <summary>
        /// The getter asks the theme service, but the setter goes through the layout service, so a
        /// new value is only read back once the layout service has applied it.
        /// </summary>
        public string CurrentTheme
        {
            get => themeService.CurrentTheme();
            set => layoutService.ChangeTheme(value);
        }

        /// <summary>
        /// This assumes the position service has an active tab with a current position; otherwise
        /// it throws on access.
        /// </summary>
        public long CurrentPositionPageIndex => positionService.CurrentActiveTab.CurrentPosition.PageIndex;

        public bool IsSearchActive => docunetWebViewService.IsSearchActive;

        internal DocunetWebViewService.ToggleMax ToggleMaximizeOnScroll
        {
            get => docunetWebViewService.ToggleMaximizeOnScroll;
            set => docunetWebViewService.ToggleMaximizeOnScroll = value;
        }

        AnnotationResults AnnotationResults
        {
            get => docunetWebViewService.AnnotationResults;
            set => docunetWebViewService.AnnotationResults = value;
        }

        bool WebViewIndicatorIsEnabled { get; set; }

        bool RestoreTabs { get; set; }

        /// <summary>
        /// The selection task is started but not awaited. The scroll event is published straight
        /// away with the currently selected index, so listeners may react before the web view
        /// finishes selecting. The caller receives the pending task.
        /// </summary>
        public Task<bool> SearchItemSelected(MarshalledSearchResult searchResult, Tab tab = null)
        {
            var seed = docunetWebViewService.SearchItemSelected(searchResult, tab, true);
            EventAggregator.GetEvent<ScrollToSearchResultEvent>().Publish(SearchResults.GetSelectedItemIndex);

            return seed;
        }

        /// <summary>
        /// Orientation changes can alter the hamburger icon and pin visibility, so both are
        /// re-announced.
        /// </summary>
        public void OnDeviceOriented()
        {
            RaisePropertyChangeHamburgerIcon();
            layoutService.NotifyPinIsVisible();
        }

        /// <summary>
        /// The filter event is only published while a search is active; otherwise the call does
        /// nothing.
        /// </summary>
        public void FireSearchFilterEvent()
        {
            var active = docunetWebViewService.IsSearchActive;
            if (active)
                EventAggregator.GetEvent<SearchFilterEvent>().Publish();
        }

        /// <summary>
        /// The previousStateRestored guard makes this run at most once per view model instance.
        /// Later calls, including after rotation, have no effect.
        /// </summary>
        public void RestoreLastPinnedState()
        {
            if (!previousStateRestored)
            {
                previousStateRestored = true;
                // In portrait the master is hidden in both branches. In landscape a pinned pane
                // keeps the master visible and only the pin event is published.
                if (App.Orientation == DisplayOrientation.Portrait)
                {
                    if (layoutService.IsPinned)
                    {
                        EventAggregator.GetEvent<PinorUnpinLeftPaneEvent>().Publish(true);
                        EventAggregator.GetEvent<Docunet.Events.Layout.HideMasterEvent>().Publish();
                    }
                    else
                    {
                        EventAggregator.GetEvent<ShowLeftPaneUnpinnedEvent>().Publish();
                        EventAggregator.GetEvent<Docunet.Events.Layout.HideMasterEvent>().Publish();
                    }
                }
                else
                {
                    if (layoutService.IsPinned)
                        EventAggregator.GetEvent<PinorUnpinLeftPaneEvent>().Publish(true);
                    else
                    {
                        EventAggregator.GetEvent<ShowLeftPaneUnpinnedEvent>().Publish();
                        EventAggregator.GetEvent<Docunet.Events.Layout.HideMasterEvent>().Publish();
                    }
                }

                // The status bar refresh is published whichever branch ran, but only on the first
                // call.
                EventAggregator.GetEvent<Docunet.Events.Layout.RefreshStatusBar>().Publish();
            }
        }

        /// <summary>
        /// The work is posted to the main thread and the method returns at once. After the delay,
        /// the top pin, bottom pin, web view margins and PDF arrows are handled in that order,
        /// since margins and arrows depend on the pin state just applied.
        /// </summary>
        public void ResetPins()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                await Task.Delay(200); //Wait for left pane to finish animating if needed
                HandleTopPin();
                HandleBottomPin();
                HandleWebViewMargins();
                HandlePDFNavigationArrows();
            });
        }

        /// <summary>
        /// Phones never report a pin, whatever the configuration says. Other idioms read the
        /// matching configuration flag, and an unknown pin value yields false.
        /// </summary>
        public bool IsPinned(LayoutPin pin)
        {
            if (Device.Idiom == TargetIdiom.Phone) return false;

            var config = DocunetConfiguration;

            return pin switch
            {
                LayoutPin.LeftPin => config.LeftPinned,
                LayoutPin.BottomPin => config.BottomPinned,
                LayoutPin.TopPin => config.TopPinned,
                _ => false
            };
        }

        /// <summary>
        /// Because this is async void, every failure is caught and logged here; the caller gets no
        /// result or exception.
        /// </summary>
        public async void OpenPageInOnlineViewer()
        {
            try
            {
                LoggerFacade.Log("Open Page in Online Viewer", Category.Info, Priority.Medium);
                var tabHistoryToOpen = CurrentTab?.CurrentPosition;
                // Nothing opens without a current position, because the anchor and document both
                // come from it.
                if (tabHistoryToOpen == null)
                {
                    LoggerFacade.Log("TabHistory is null", Category.Warn, Priority.Medium);
                    return;
                }

                var onlineViewerRootUrl = userService.CurrentUser.DocunetOnlineEndpoint;
                // When the user has no online endpoint, the fallback root is chosen by matching
                // "test" or "deva" inside the user's main endpoint string.
                if (string.IsNullOrEmpty(onlineViewerRootUrl))
                {
                    LoggerFacade.Log("Using Online viewer domain fallback", Category.Warn, Priority.Medium);
                    onlineViewerRootUrl = userService.CurrentUser.EndPoint.Contains("test") ||
                                          userService.CurrentUser.EndPoint.Contains("deva")
                        ? "https://viewer-deva.example"
                        : "https://online-viewer.example/";
                }

                var docToLoad = tabHistoryToOpen.GetDocument();
                if (docToLoad == null)
                {
                    LoggerFacade.Log("Doc to load externally is null", Category.Warn, Priority.Medium);
                    return;
                }

                // The query carries the document code, revision and anchor. For example, code ABC,
                // revision 5 and anchor p1 give root?manualCode=ABC&preferredRevisionId=5&id=p1.
                // The values are inserted as they are, without encoding.
                var url =
                    $"{onlineViewerRootUrl}?manualCode={docToLoad.Code}&preferredRevisionId={docToLoad.RevisionId}&id={tabHistoryToOpen.Anchor}";
                LoggerFacade.LogWithExtra("Opening URL Externally", new Dictionary<string, string> {{"url", url}},
                    Category.Info,
                    Priority.High);

                // iOS releases below major version 10 use the app's own browser helper instead of
                // Xamarin.Essentials Launcher. Both paths log a failure and return normally rather
                // than throwing.
                if (Device.RuntimePlatform == Device.iOS && DeviceInfo.Version.Major < 10)
                {
                    var success = AppService.OpenUrlInBrowser(url);
                    if (!success)
                        LoggerFacade.LogWithExtra("Opening iOS9 URL Externally Failed",
                            new Dictionary<string, string> {{"url", url}}, Category.Warn,
                            Priority.High);
                }
                else
                {
                    var success = await Launcher.TryOpenAsync(url);
                    if (!success)
                        LoggerFacade.LogWithExtra("Opening URL Externally Failed",
                            new Dictionary<string, string> {{"url", url}}, Category.Warn,
                            Priority.High);
                }
            }
            catch (Exception e)
            {
                LoggerFacade.LogException(e, "Unable to open page in online viewer");
            }
        }

        /// <summary>
        /// Documents without the Changed flag are left alone. Otherwise the stored instance
        /// matching code and revision is preferred, so the flag is cleared on the copy the document
        /// service holds, falling back to the passed object.
        /// </summary>
        public void ClearDocumentChanged(IDocument document)
        {
            if (document.Changed)
            {
                var doc = documentService.GetDocument(document.Code, document.RevisionId);
                if (doc != null)
                    docunetManualService.ClearChangedFlagOnDocument(doc);
                else
                    docunetManualService.ClearChangedFlagOnDocument(document);
            }
        }

        /// <summary>
        /// This is async void, so callers cannot await it and exceptions are not returned to them.
        /// </summary>
        public async void LoadPageFromThumbnail(PDFThumbnail pdfThumbnail)
        {
            var start = DateTime.Now;
            LoggerFacade.Log("Loading page from thumbnail", Category.Debug, Priority.Low);
            // Thumbnail indexes are one-based and page indexes zero-based. For example, thumbnail
            // 3 maps to page index 2.
            var pageIndexToShow = pdfThumbnail.Index - 1;

            var currentPage = CurrentTab.CurrentPosition;
            var anchor = docunetManualService.GetAnchorFromIndexPDF(currentPage.GetDocument(), pageIndexToShow);

            // If the document has no anchor for that page, nothing is loaded and
            // RelativePageLoaded stays unchanged.
            if (anchor == null) return;

            // This must be set before the navigation so the next GetStateForPage skips
            // UpdatePdfState and resets the rotation to zero instead of restoring it.
            RelativePageLoaded = true;

            await positionService.UserFollowsLink(currentPage.GetDocument(), anchor.Filename, anchor.Anchor, "");

            // The tab's page index is only updated after navigation completes, so a navigation
            // that throws leaves it unchanged.
            tabService.UpdateTabCurrentPageIndex(CurrentTab, pageIndexToShow);
            LoggerFacade.LogWithExtra("Loading page from thumbnail complete",
                new Dictionary<string, string> {{"time", Math.Round((DateTime.Now - start).TotalSeconds, 1).ToString()}},
                Category.Debug, Priority.Low);
        }

        /// <summary>
        /// This requires an active tab with a current position; a null CurrentTab throws here.
        /// </summary>
        public async Task ResetCurrentThumbnails()
        {
            await ResetThumbnails(CurrentTab.CurrentPosition.GetDocument());
        }

        public void EnableWebViewIndicator(bool enable)
        {
            WebViewIndicatorIsEnabled = enable;
        }

        /// <summary>
        /// Builds one SetupDisplayObject for the tab's current position and returns it as JSON.
        /// Later steps may overwrite earlier ones: a matching search result replaces the anchor,
        /// page index and IsPdf, and an explicit restoreState replaces the saved state. The method
        /// also changes view model state: it sets LastKnownPage, clears RelativePageLoaded, may
        /// reset PdfRotation, and can fill the user's FilterTypePairs.
        /// </summary>
        public async Task<string> GetStateForPage(Tab tab, string fileName, bool loadStateRequired,
            string restoreState = null)
        {
            var start = DateTime.Now;

            var display = new SetupDisplayObject();

            var currentPage = tab.CurrentPosition as TabHistory;

            display.IsCrewnet = tab.CurrentPosition.GetDocument() is CrewNetDocument;

            if (display.IsCrewnet)
            {
                // The CrewNet notice PDF is embedded directly as Base64 in the payload, so its
                // size adds to the JSON handed to the web view.
                var pdfByte = await storageService.GetByteArrayFromCrewnetNotice(fileName);
                display.CrewnetPdf = Convert.ToBase64String(pdfByte);
                if (tab.CurrentPosition.GetDocument().Response is CrewNetDocumentResponse crewDocResponse)
                {
                    var crewDoc = tab.CurrentPosition.GetDocument() as CrewNetDocument;
                    var dateTime = Convert.ToDouble(crewDoc.dateRead);
                    DateTime dateTimeVar = UnixTimestampToDateTime(dateTime);
                    string dateString = dateTimeVar.ToString("s");

                    // Without a read date the read-and-sign setup has no DateTime; with one it
                    // carries the read date formatted as a sortable "s" string, for example
                    // 2021-03-04T05:06:07.
                    if (crewDoc.dateRead == null)
                    {
                        display.ReadAndSignSetup = new ReadAndSignSetup
                        {
                            Code = crewDocResponse.Code,
                            RevisionID = crewDocResponse.RevisionId,
                            S3Key = crewDocResponse.S3Key
                        };
                    }
                    else if (crewDoc != null)
                    {
                        display.ReadAndSignSetup = new ReadAndSignSetup
                        {
                            Code = crewDocResponse.Code,
                            RevisionID = crewDocResponse.RevisionId,
                            S3Key = crewDocResponse.S3Key,
                            DateTime = dateString
                        };
                    }

                    // CrewNet notices served with a CrewNet response are always marked mandatory
                    // and read-and-sign.
                    display.MandatoryRead = true;
                    display.ReadAndSign = "true";
                }
            }
            else
            {
                // The BRANDING document gets no DocInfo; other HDocuments send their code,
                // revision and last-update text.
                if (tab.CurrentPosition.GetDocument() is HDocument hDoc && hDoc.Code != "BRANDING")
                {
                    display.DocInfo = new DocInfo
                    {
                        Code = hDoc.Code,
                        RevisionId = hDoc.RevisionId,
                        LastUpdated = hDoc.Response.LastUpdate.ToString()
                    };
                }
            }

            // A layer of 0 is sent as 3, so the web view never receives layer 0.
            display.SelectedLayer = tab.SelectedLayer == 0 ? 3 : tab.SelectedLayer;

            if (userService.CurrentUser.MessageOfTheDay != null)
                display.MessageOfTheDay = userService.CurrentUser.MessageOfTheDay;

            display.IsPdf = currentPage.GetDocument().IsPdf;
            display.Anchor = currentPage.Anchor;
            display.PageIndex = currentPage.PageIndex.ToString();
            display.PageCount = currentPage.PageCount.ToString();
            display.ChunkName = currentPage.Filename;
            // MetaData defaults to empty and is replaced by the contents JSON only for HDocuments.
            display.MetaData = string.Empty;

            var doc = currentPage.GetDocument();
            if (doc is HDocument document)
            {
                display.MetaData = document.Contents.JSON;
            }

            display.OSVersion = DeviceInfo.VersionString;

            display.NightMode = layoutService.NightMode;
            display.IsPhone = Device.Idiom == TargetIdiom.Phone;

            // The zoom is sent as a percentage string, for example 110 becomes "110%".
            display.ZoomLevel = $"{DocunetConfiguration.HtmlTextZoom}%";

            //Check if search result exists and apply relevant data to webview           
            if (tab.SelectedSearchItem != null && tab.SelectedSearchItem.ReferencedDocument.Code == doc.Code &&
                tab.SelectedSearchItem.ReferencedDocument.RevisionId == doc.RevisionId)
            {
                LoggerFacade.LogWithExtra("Search result found", new Dictionary<string, string>
                {
                    {"IsPdf", tab.SelectedSearchItem.ReferencedDocument.IsPdf.ToString()},
                    {"Doc", tab.SelectedSearchItem.ReferencedDocument.ToString()},
                    {"Display Index", tab.SelectedSearchItem.PageSequence.ToString()}
                }, Category.Info, Priority.Medium);

                // A selected search item only applies when it points to this exact code and
                // revision, so a result from another revision of the same document is ignored.
                display.IsPdf = tab.SelectedSearchItem.ReferencedDocument.IsPdf;
                //HDocs dont retain Mark.js highlight when page is reloaded unless position is UNKWN
                //PDFs retain Mark.js highlight when page is reloaded unless position is UNKWN
                var searchPosition = tab.SelectedSearchItem.ReferencedDocument.IsPdf ? "0" : "UNKWN";

                display.SearchPosition = searchPosition;
                // PDFs locate the hit by page index, so the anchor is cleared for them; HTML
                // documents use the table-of-contents identifier.
                display.Anchor = tab.SelectedSearchItem.ReferencedDocument.IsPdf
                    ? null
                    : tab.SelectedSearchItem.TableOfContentsIdentifier;
                display.PageIndex = tab.SelectedSearchItem.PageSequence.ToString();
            }
            else
            {
                display.SearchPosition = "-1"; //-1 indicates no search
            }

            display.Version = AppService.GetVersion();

            // With annotations disabled the web view receives an empty string rather than null.
            if (!DocunetConfiguration.DisableAnnotations)
            {
                display.AnnotationInfo =
                    annotateService.GetAnnotationInfo(currentPage.GetDocument().Code, currentPage.GetDocument().RevisionId,
                        currentPage.Filename);
            }
            else
                display.AnnotationInfo = string.Empty;

            if (currentPage.GetDocument().IsPdf)
            {
                if (!RelativePageLoaded)
                    UpdatePdfState(currentPage);

                // int.Parse throws if PdfScale is null or not numeric, so PdfScale must hold a
                // number by this point.
                display.PdfFitState = int.Parse(PdfScale);

                // On a relative page load the saved rotation is not sent; the stored value is
                // reset to "0" to match the web view.
                if (!RelativePageLoaded)
                    display.CurrentRotation = int.Parse(PdfRotation);
                else
                    PdfRotation = "0"; //Reset as a relative page load will reset it to zero in webview
            }

            if (tab.CurrentPosition.GetDocument().Response is HDocumentResponse hResponse)
            {
                // When read-and-sign is set to anything other than "false", a user without a token
                // for this document gets a setup without a date. A user who holds a token gets a
                // setup carrying the token's DateTime. The else belongs to the token check.
                if (!string.IsNullOrEmpty(hResponse.ReadAndSign) && hResponse.ReadAndSign != "false")
                    if (!userService.CurrentUser.DocumentTokens.ContainsKey(
                        (tab.CurrentPosition.GetDocument() as HDocument).DocumentTokenKey))
                        display.ReadAndSignSetup = new ReadAndSignSetup
                        {
                            Code = hResponse.Code,
                            RevisionID = hResponse.RevisionId,
                            S3Key = hResponse.S3Key
                        };
                    else if (!string.IsNullOrEmpty(hResponse.ReadAndSign) && hResponse.ReadAndSign != "false" &&
                             userService.CurrentUser.DocumentTokens.TryGetValue(
                                 (tab.CurrentPosition.GetDocument() as HDocument).DocumentTokenKey,
                                 out DocumentToken token))
                        display.ReadAndSignSetup = new ReadAndSignSetup
                        {
                            Code = hResponse.Code,
                            RevisionID = hResponse.RevisionId,
                            S3Key = hResponse.S3Key,
                            DateTime = token.DateTime
                        };

                // These are taken from the response even when read-and-sign is off, so the web
                // view always receives the response's own values.
                display.MandatoryRead = hResponse.MandatoryRead;
                display.ReadAndSign = hResponse.ReadAndSign;
            }

            //Branding page flag
            if (currentPage.GetDocument().Code.Equals("BRANDING"))
                display.isBranding = true;
            else
                display.isBranding = false;

            display.PendingMessageCount = docunetUpdateService.MessagesInQueue;

            // An anchor starting with "annotationID" is a link to an annotation, and in that case
            // the saved scroll state is not restored.
            var annotation = currentPage.Anchor;
            //Is this a link to an annotation?
            var linkToAnnotation = annotation != null &&
                                   annotation.StartsWith("annotationID");

            // An explicit restoreState is always used when non-empty, even if loadStateRequired is
            // false. The saved page state is used only when required and not following an
            // annotation link.
            if (string.IsNullOrEmpty(restoreState))
            {
                if ((currentPage.State != null) & loadStateRequired && !linkToAnnotation)
                    display.RestoreState = currentPage.State;
            }
            else
            {
                display.RestoreState = restoreState;
            }

            // convert FilterTypePairsJSON into 'FilterTypePairs'
            if (!string.IsNullOrEmpty(userService.CurrentUser.FilterTypePairsJSON) &&
                userService.CurrentUser.FilterTypePairs.Count == 0)
            {
                userService.CurrentUser.FilterTypePairs = JsonConvert
                    .DeserializeObject<Dictionary<string, string>>(userService.CurrentUser.FilterTypePairsJSON);
            }

            // This is a two-step lookup: the response's FilterType gives an audience type through
            // the user's pairs, and that type must also exist in the web view service's Audiences
            // before the filter is set. If either lookup misses, display.filter stays unset.
            if (userService.CurrentUser.FilterTypePairs.Count > 0)
            {
                var filter = tab.CurrentPosition.GetDocument().Response.FilterType;
                if (filter != null)
                {
                    var found = userService.CurrentUser.FilterTypePairs.ContainsKey(filter);
                    if (found)
                    {
                        if (docunetWebViewService.Audiences.ContainsKey(userService.CurrentUser.FilterTypePairs[filter]))
                        {
                            var type = userService.CurrentUser.FilterTypePairs[filter];
                            display.filter = docunetWebViewService.Audiences[type];
                        }
                    }
                }
            }

            // The pin configuration is read inside a main-thread call and awaited, so the rest of
            // the method only continues after those values are copied.
            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                var pinConfiguration = new PinConfiguration(DocunetConfiguration);
                display.LeftPinned = pinConfiguration.LeftPinned;
                display.BottomPinned = pinConfiguration.BottomPinned;
                display.TopPinned = pinConfiguration.TopPinned;
                display.BottomBarHeight = pinConfiguration.BottomBarHeight;
                display.TopBarHeight = pinConfiguration.TopBarHeight;
                display.BottomHidden = pinConfiguration.BottomHidden;
                display.TopHidden = pinConfiguration.TopHidden;
            });

            display.AvailableTags = DocunetConfiguration.AvailableTags;
            display.SelectedTags = DocunetConfiguration.SelectedTags;
            display.IncludeDocumentsWithNoTags = DocunetConfiguration.IncludeDocumentsWithNoTags;

            // Recording the page here lets later loads compare against it to keep state. Clearing
            // RelativePageLoaded means the next ordinary load restores scale and rotation again.
            LastKnownPage = currentPage;
            RelativePageLoaded = false; //Once content is loaded set this false so we dont reset the scale and rotatiion

            LoggerFacade.LogWithExtra("Setting deviceConfig",
                new Dictionary<string, string> {{"config", userService.CurrentUser.DeviceConfig}}, Category.Debug,
                Priority.High);

            display.DeviceConfig = userService.CurrentUser.DeviceConfig;
            display.EnableScroll = DocunetConfiguration.EnableScroll;

            LoggerFacade.LogWithExtra("State for page retrieved",
                new Dictionary<string, string> {{"time", Math.Round((DateTime.Now - start).TotalSeconds, 3).ToString()}},
                Category.Info, Priority.Medium);
            // The elapsed time is logged to three decimals just before the object is serialized
            // with Json.NET defaults.
            return JsonConvert.SerializeObject(display);
        }

        /// <summary>
        /// The input is read as milliseconds since 1970-01-01. For example, 86400000 gives
        /// 1970-01-02 00:00:00. The result has Unspecified kind. Values outside the DateTime range
        /// make AddMilliseconds throw, and the current UTC time is returned instead.
        /// </summary>
        public DateTime UnixTimestampToDateTime(double unixTimeStamp)
        {
            try
            {
                // Unix timestamp is milliseconds past epoch
                System.DateTime dtDateTime = new DateTime(1970, 1, 1, 0, 0, 0, 0);
                dtDateTime = dtDateTime.AddMilliseconds(unixTimeStamp);

                return dtDateTime;
            }
            catch (Exception)
            {
                return DateTime.UtcNow;
            }
        }

        /// <summary>
        /// The base cleanup runs first, then every service event handler and event aggregator
        /// subscription listed here is removed by delegate. Handlers hooked elsewhere that are not
        /// listed here keep this instance reachable and running.
        /// </summary>
        public override void Destroy()
        {
            base.Destroy();
            tabService.TabAdded -= TabService_TabAdded;
            tabService.TabRemoved -= TabService_TabRemoved;
            positionService.TabActivated -= PositionService_TabActivated;
            positionService.UpdateTOCPosition -= PositionService_UpdateTOCPosition;
            positionService.CurrentTabPositionChanged -= PositionService_CurrentTabPositionChanged;
            layoutService.PropertyChanged -= LayoutService_PropertyChanged;
            CurrentTableState.PropertyChanged -= OnTableStatePropertyChanged;
            docunetWebViewService.PropertyChanged -= DocunetWebViewService_OnPropertyChanged;
            docunetUpdateService.PropertyChanged -= DocunetWebViewService_OnPropertyChanged;
            docunetUpdateService.PendingMessageChanged -= DocunetUpdateService_PendingMessageChanged;
            LoggerFacade.NewLineAdded -= LoggingService_NewLineAdded;
            EventAggregator.GetEvent<HandleTextZoomEvent>().Unsubscribe(HandleTextZoom);
            EventAggregator.GetEvent<HandleNightModeChangedEvent>().Unsubscribe(HandleNightModeChanged);
            EventAggregator.GetEvent<NotifyScriptReceived>().Unsubscribe(HandleActionHandler);
            EventAggregator.GetEvent<ClosePopupEvent>().Unsubscribe(ClosePopup);
            EventAggregator.GetEvent<DefaultPdfScaleEvent>().Unsubscribe(DefaultPdfScale);
            EventAggregator.GetEvent<PinorUnpinLeftPaneEvent>().Unsubscribe(PinOrUnpinLeftPane);
            EventAggregator.GetEvent<Docunet.Events.Layout.ResetPinsEvent>().Unsubscribe(ResetPins);
            EventAggregator.GetEvent<Docunet.Events.Layout.WebViewMarginsEvent>()
                .Unsubscribe(HandleWebViewMargins);
            EventAggregator.GetEvent<ReloadWebviewEvent>().Unsubscribe(ReloadPage);
            EventAggregator.GetEvent<ShowPubHubPopup>().Unsubscribe(HandleShowPubHubPopup);
            EventAggregator.GetEvent<Docunet.Events.Layout.ShowBreadcrumbsEvent>()
                .Unsubscribe(HandleShowBreadcrumbChanged);
            EventAggregator.GetEvent<Docunet.Events.Layout.ShowHideBottomContainerEvent>()
                .Unsubscribe(NotifyShowPDFPageArrows);
            EventAggregator.GetEvent<Docunet.Events.Layout.PinChangedEvent>()
                .Unsubscribe(PinChangedByRenderer);
            EventAggregator.GetEvent<SplitModeChangedEvent>().Unsubscribe(SplitChanged);
            EventAggregator.GetEvent<OnResumeEvent>().Unsubscribe(HandleResumeFromSleep);

            EventAggregator.GetEvent<Docunet.Events.Layout.ReloadTabsFromMetadataEvent>()
                .Unsubscribe(HandleMetaDataChange);

            EventAggregator.GetEvent<Docunet.Events.Layout.CloseImageViewer>().Unsubscribe(HandleCloseImageViewer);

            EventAggregator.GetEvent<StorageServiceInitialisedEvent>().Unsubscribe(HandleStorageServiceInitialised);
        }

        /// <summary>
        /// Two steps run in order: the document is prepared, and only if that succeeds is it shown
        /// in the web view with the given anchor and state. The method returns true only when both
        /// succeed; either failure logs "failed" with the elapsed time and returns false.
        /// </summary>
        public async Task<bool> DisplayPageAndRestoreStateAsync(IDocument document, string fileName,
            string anchor, string state, bool wantedAnchorNotFound = false)
        {
            LoggerFacade.LogWithExtra("DisplayPageAsync",
                new Dictionary<string, string> {{"message", "Displaying Page : " + document.Code + " " + fileName + " " + anchor}},
                Category.Info,
                Priority.Medium);

            var start = DateTime.Now;

            var result = await PrepareDocumentForViewer(document, fileName);

            if (result)
            {
                // The boolean arguments are positional, and branding and CrewNet status are taken
                // from the document itself. Reordering them changes behaviour without any compile
                // error.
                result = await DisplayDocumentInWebView(document, fileName, anchor, true, true, false, false,
                    true, document.IsBranding(), document.IsCrewNet(), state, wantedAnchorNotFound);
                if (result)
                {
                    LoggerFacade.LogWithExtra("DisplayPageAsync",
                        new Dictionary<string, string>{{"message", "DisplayPageAsync completed"}, {"time", Math.Round((DateTime.Now - start).TotalSeconds, 1).ToString()}},
                        Category.Info, Priority.Medium);
                    return true;
                }
            }

            LoggerFacade.LogWithExtra("DisplayPageAsync",
                new Dictionary<string, string> {{"message", "DisplayPageAsync failed"}, {"time", Math.Round((DateTime.Now - start).TotalSeconds, 1).ToString()}},
                Category.Info, Priority.Medium);
            return false;
        }

        #endregion Methods
    }
}
