/*
 * Backs the detail page that shows documents in tabs, with breadcrumbs, PDF controls,
 * search-highlight navigation, an audience picker and layer selection. Most bindable properties
 * hold no state of their own and read or write through to injected services, chiefly the web view,
 * position, tab and layout services. The constructor stores every service first, then registers
 * this instance as the page displayer, builds the commands, and subscribes handlers to aggregator
 * events and to service events. It ends by raising change notifications so the first bindings read
 * values that already come from the services.
 */
using Docunet.Constants;
using Docunet.Events;
using Docunet.Events.Layout;
using Docunet.Events.Updates;
using Docunet.Events.Webview;
using Docunet.Model.AppData.Documents;
using Docunet.Model.AppData.Layout;
using Docunet.Model.Documents;
using Docunet.Model.Layout;
using Docunet.Model.Search;
using Docunet.Services;
using static Docunet.Services.StaticMethods;
using Docunet.Services.Wrappers;
using Newtonsoft.Json;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using Dordetro.Core.Events;
using Dordetro.Core.Services.Interfaces;
using WebView.Enumerations;
using WebView.Events;
using Xamarin.Essentials;
using Xamarin.Forms;
using Tab = Docunet.Model.AppData.Layout.Tab;
using IAppService = Docunet.Services.IAppService;

namespace Docunet.ViewModels {
    /// <summary>
    /// Detail page view model.
    /// </summary>
    public partial class DetailPageViewModel : ViewModelBase, IPageDisplayer, IDestructible {
        #region Private Fields

        private const int BreadcrumbDelay = 1;

        #region services
        /// <summary>
        /// Each service is injected once in the constructor and is readonly, so every handler and
        /// property sees the same instances for the view model's lifetime.
        /// </summary>
        private readonly IDordetroService dordetroService;
        private readonly ITokenService tokenService;
        private readonly ISearchService searchService;
        private readonly IPageDialogService pageDialogService;
        private readonly IStorageService storageService;
        private readonly ICurrentDocumentPositionService positionService;
        private readonly IJavascriptControllerService javascriptControllerService;
        private readonly IDocunetUpdateService docunetUpdateService;
        private readonly IDocunetManualService docunetManualService;
        private readonly IThemeService themeService;
        private readonly IDocumentService documentService;
        private readonly IDataExpansionService dataExpansionService;
        private readonly ILayoutService layoutService;
        private readonly IManualService manualService;
        private readonly ITabService tabService;
        private readonly IAnnotateService annotateService;
        private readonly IUserService userService;
        private readonly Dordetro.Core.Services.Interfaces.IAppService coreAppService;
        private readonly IDocunetWebViewService docunetWebViewService;
        #endregion services

        private bool previousStateRestored;
        /// <summary>
        /// Each SemaphoreSlim starts with one free slot and so admits one holder at a time; keeping
        /// four separate instances means waiting on one guard never blocks work behind another.
        /// </summary>
        private readonly SemaphoreSlim flowControl = new SemaphoreSlim(1);
        private readonly SemaphoreSlim eventControl = new SemaphoreSlim(1);
        private readonly SemaphoreSlim pageControl = new SemaphoreSlim(1);
        private readonly SemaphoreSlim breadcrumbControl = new SemaphoreSlim(1);
        private bool enableTabsClick;
        private bool imageViewerOpen;

        private string logsMessage;

        private string pageFilterType;

        private bool displayWebviewIndicator;
        private string remainingMessages;
        private bool loadingRelativePage;

        private bool showCloseTab;

        private bool hasNextPage;
        private bool hasPreviousPage;
        private long pageIndex;
        private long pageCount;
        private bool displayPageInformation;
        private bool showBreadcrumbs;
        private bool delayedDisplayWebviewIndicator;
        private double pageWidth;
        private double pageHeight;
        private double revealAudienceCategories;
        private bool showAudienceCategories;

        private bool canGoBack;
        private bool canGoForward;
        private bool viewingPdf;

        private bool relativePageLoaded = false;
        private TabHistory lastKnownPage;

        /// <summary>
        /// Starts as an empty list, so reads made before any thumbnails are loaded see zero items
        /// rather than null.
        /// </summary>
        private IList<PDFThumbnail> pdfThumbnails = new List<PDFThumbnail>();

        private bool showPDFArrows;

        /// <summary>
        /// CloseTabCommand reads this as its CanExecute predicate; it starts true so tabs can be
        /// closed by default, and a DelegateCommand only re-queries it when RaiseCanExecuteChanged
        /// is called.
        /// </summary>
        private bool tabsCloseable = true;

        private string audiencePickerColour = "∨";
        /// <summary>
        /// Rotation and scale are held as strings, starting at "0" and "1".
        /// </summary>
        private string pdfRotation = "0";
        private string pdfScale = "1";
        /// <summary>
        /// Both pin images start fully opaque at 1.
        /// </summary>
        private double topPinOpacity = 1d;
        private double bottomPinOpacity = 1d;
        #endregion

        #region Events
        public event EventHandler<bool> UodateUIForBreadcrumbChange;
        public event EventHandler<double> OnTabMaxSizeChanged;
        public event EventHandler<TabEventArgs> TabActivated;
        #endregion Events

        #region Public members

        #region Commands
        /// <summary>
        /// Command properties have public setters but are each assigned once in the constructor, so
        /// a view binding to them sees the delegates built there.
        /// </summary>
        public DelegateCommand ShowMasterCommand { get; set; }
        public DelegateCommand<string> TogglePinCommand { get; set; }

        public DelegateCommand OpenOnlineViewerCommand { get; set; }
        public DelegateCommand ClearLog { get; set; }
        public DelegateCommand CloseAllTabs { get; set; }
        public DelegateCommand<Tab> CloseAllButThisTab { get; set; }
        public DelegateCommand ToggleDebugView { get; set; }
        #endregion Commands

        #region Exposing strings
        /// <summary>
        /// ClearLog resets this to an empty string; the constructor also hooks
        /// LoggingService_NewLineAdded onto LoggerFacade.NewLineAdded.
        /// </summary>
        public string LogsMessage {
            get => this.logsMessage;

            set {
                SetProperty(ref logsMessage, value);
            }
        }

        #endregion

        #region Image Source

        /// <summary>
        /// Each image getter forwards to a like-named source, so the view binds here and never
        /// needs to know where the images come from.
        /// </summary>
        public ImageSource CloseImage => CloseImageSource;

        public ImageSource ReadUnderstoodImage => ReadUnderstoodImageSource;

        public ImageSource ZoomInImage => ZoomInImageSource;

        public ImageSource ZoomOutImage => ZoomOutImageSource;

        public ImageSource ZoomResetImage => ZoomResetImageSource;

        public ImageSource OnlineViewerImage => OnlineViewerImageSource;

        public ImageSource NavigateBackImage => NavigateBackImageSource;

        public ImageSource PreviousPagePDFControlImage => PreviousPagePDFControlImageSource;
        public ImageSource NavigateForwardImage => NavigateForwardImageSource;
        public ImageSource NavigatePreviousImage => NavigatePreviousImageSource;
        public ImageSource NavigateNextImage => NavigateNextImageSource;

        public ImageSource NextPagePDFControlImage => NextPagePDFControlImageSource;
        public ImageSource PdfThumbnailEnableImage => PdfThumbnailEnableImageSource;

        public ImageSource PdfScaleFullImage => PdfScaleFullImageSource;
        public ImageSource PdfScaleWidthImage => PdfScaleWidthImageSource;
        public ImageSource PdfScaleHeightImage => PdfScaleHeightImageSource;
        public ImageSource PdfRotateImage => PdfRotateImageSource;

        /// <summary>
        /// The enabled image is returned only while Tabs.Count is below
        /// DocunetConstants.MAXTABCOUNT; at the limit or above it, the disabled image is returned.
        /// The value is computed on each read, so the view only updates when PropertyChanged is
        /// raised for this name.
        /// </summary>
        public ImageSource AddTabButtonImage {
            get {
                if (Tabs.Count < DocunetConstants.MAXTABCOUNT) {
                    return AddTabButtonImageSource;
                } else {
                    return AddTabButtonImageDisabledSource;
                }
            }
        }

        /// <summary>
        /// True only with two or more tabs open; with a single tab there is nothing else for "close
        /// all but this" to close.
        /// </summary>
        public bool CanCloseOtherTabs {
            get {
                return tabService.Tabs.Count > 1;
            }
        }
        public ImageSource BreadCrumbImage => BreadcrumbImageSource;
        #endregion

        /// <summary>
        /// Returns false while the web view service is missing. In portrait, or on any phone, the
        /// icon always shows. On a landscape tablet it shows only when the left pane is not pinned
        /// and the split mode is Regular, so a pinned left pane or a non-Regular split hides it.
        /// </summary>
        public bool ShowHamburgerIcon {
            get {
                if (docunetWebViewService == null) {
                    return false;
                }

                if (DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Portrait || Device.Idiom == TargetIdiom.Phone) {
                    return true;
                }

                if (!DocunetConfiguration.LeftPinned && CurrentSplitMode == ScreenSplitMode.Regular) {
                    return true;
                }

                return false;
            }
        }

        public string CurrentDetailView {
            get { return this.docunetWebViewService.CurrentDetailView; }
        }

        /// <summary>
        /// Starts at None until a content type is assigned.
        /// </summary>
        private WebViewContentType currentWebViewContentType = WebViewContentType.None;
        public WebViewContentType CurrentWebViewContentType {
            get {
                return this.currentWebViewContentType;
            }
            set {
                SetProperty(ref currentWebViewContentType, value);
            }
        }
        public bool IsInstallsActive {
            get {
                return docunetWebViewService.IsInstallsActive;
            }
            set {
                docunetWebViewService.IsInstallsActive = value;
            }
        }
        public string PageFilterType {
            get => this.pageFilterType;

            set {
                SetProperty(ref pageFilterType, value);
            }
        }

        #region Commands
        public DelegateCommand<Tab> LoadTabCommand { get; set; }
        public DelegateCommand AddTabCommand { get; set; }
        public DelegateCommand<Tab> CloseTabCommand { get; set; }
        public DelegateCommand TogglePdfThumbnailCommand { get; set; }

        public DelegateCommand<string> LoadRelativePageCommand { get; set; }

        public DelegateCommand<string> LoadHistoricPageCommand { get; set; }

        public DelegateCommand<string> ZoomDocumentCommand { get; set; }

        public DelegateCommand PdfScaleCommand { get; set; }

        public DelegateCommand PdfRotateCommand { get; set; }

        public DelegateCommand SelectLayerCommand { get; set; }

        public DelegateCommand<View> AudienceFocusedCommand { get; set; }

        public DelegateCommand BreadCrumbsCommand { get; set; }

        #endregion Commands

        #region Exposing services

        /// <summary>
        /// These forwarding getters hold no state, so a binding to them refreshes only when
        /// PropertyChanged is raised for that name on this view model.
        /// </summary>
        public SearchResults SearchResults => docunetWebViewService.SearchResults;

        public string DocumentSearchString => docunetWebViewService.DocumentSearchString;

        public bool ExactPhrase => docunetWebViewService.ExactPhrase;

        public bool TitlesOnly => docunetWebViewService.TitlesOnly;
        /// <summary>
        /// This is the tab service's own ObservableCollection, not a copy, so tabs the service adds
        /// or removes reach the view without any further notification.
        /// </summary>
        public ObservableCollection<Tab> Tabs => tabService.Tabs;

        public bool EnableTabsClick {
            get => enableTabsClick;
            set {
                SetProperty(ref enableTabsClick, value);
            }
        }


        public bool ShowCloseTab {
            get => showCloseTab; set {
                SetProperty(ref showCloseTab, value);
            }
        }

        public Tab CurrentTab => positionService.CurrentActiveTab;

        public TableState CurrentTableState => docunetWebViewService.CurrentTableState;

        #endregion Exposing services
        /// <summary>
        /// The setter raises the change and then always posts the delayed update, even when the
        /// value has not changed. Each set asks the token service for a fresh token source under
        /// the key nameof(DisplayWebviewIndicator). TriggerDelayedIndicator is posted to the main
        /// thread with that token and is not awaited, so the setter returns at once.
        /// </summary>
        public bool DisplayWebviewIndicator {
            get => displayWebviewIndicator;
            set {
                SetProperty(ref displayWebviewIndicator, value);
                var cts = tokenService.CancelAndRecreateTokenSource(nameof(DisplayWebviewIndicator));
                var token = cts.Token;
                Device.BeginInvokeOnMainThread(async () => await TriggerDelayedIndicator(value, token));
            }
        }

        /// <summary>
        /// The checks run in this order: a user without an online endpoint, no current document, a
        /// CrewNetDocument, or a document whose Code equals "BRANDING" each return false. Documents
        /// that reach the last check need a non-null Code, since Equals is called on it.
        /// </summary>
        public bool ShowOpenOnlineButton {
            get {
                if (!userService.CurrentUser.HasOnlineEndpoint) {
                    return false;
                }

                IDocument document = positionService.CurrentDocument;

                if (document == null) {
                    return false;
                }

                if (document is CrewNetDocument) {
                    return false;
                }

                if (document.Code.Equals("BRANDING")) {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Both pin images start in their pinned state.
        /// </summary>
        private ImageSource topPinImage = TopPinned;

        public ImageSource TopPinImage {
            get => this.topPinImage;
            set {
                SetProperty(ref topPinImage, value);
            }
        }

        private ImageSource bottomPinImage = BottomPinned;

        public ImageSource BottomPinImage {
            get => this.bottomPinImage;
            set {
                SetProperty(ref bottomPinImage, value);
            }
        }

        private Thickness docunetWebviewContainerMargin = new Thickness(0, 48, 0, 50);

        public Thickness DocunetWebviewContainerMargin {
            get => new Thickness(0);
            set {
                SetProperty(ref docunetWebviewContainerMargin, value);
            }
        }

        /// <summary>
        /// True while the update service reports that it is installing updates.
        /// </summary>
        public bool FilterUpdatesBlocked => docunetUpdateService.InstallingUpdates;

        public DelegateCommand<BreadcrumbItem> BreadcrumbSelected { get; set; }
        /// <summary>
        /// This is a get-only collection created once, so code must change its items rather than
        /// replace it; bindings stay attached to this one instance.
        /// </summary>
        public ObservableCollection<BreadcrumbItem> BreadcrumbItems { get; } = new ObservableCollection<BreadcrumbItem>();
        public ObservableCollection<IHGroupResponse> HUpdates => docunetUpdateService.HUpdates;

        /// <summary>
        /// The width starts as Star until PageWidth is first set.
        /// </summary>
        private GridLength tableColumnWidth = GridLength.Star;
        /// <summary>
        /// Setting the page width also sets TableColumnWidth to an absolute GridLength of the same
        /// value. For example, a width of 768 gives a table column fixed at 768 units instead of
        /// the initial Star.
        /// </summary>
        public double PageWidth {
            get => pageWidth;
            set {
                SetProperty(ref pageWidth, value);
                TableColumnWidth = new GridLength(PageWidth);
            }
        }

        public double PageHeight {
            get => pageHeight;
            set {
                SetProperty(ref pageHeight, value);
            }
        }

        public GridLength TableColumnWidth {
            get => this.tableColumnWidth;
            set {
                SetProperty(ref tableColumnWidth, value);
            }
        }
        /// <summary>
        /// The private setter writes each value through to DocunetConfiguration.ShowBreadCrumbs, so
        /// the choice is kept in the app-wide setting. The constructor seeds this property from
        /// that same setting.
        /// </summary>
        public bool ShowBreadcrumbs {
            get => this.showBreadcrumbs;
            private set {
                SetProperty(ref showBreadcrumbs, value);
                DocunetConfiguration.ShowBreadCrumbs = value;
            }
        }

        /// <summary>
        /// All four conditions must hold: search is active, the device is a phone or the layout is
        /// not pinned, results exist, and a table item is selected. On a tablet with a pinned
        /// layout, for example, the result is false even when matches exist.
        /// </summary>
        public bool ShowSearchButtons {
            get {
                var hasResults = this.docunetWebViewService.SearchResults.HasSearchResults;
                var selectedIndex = this.docunetWebViewService.SearchResults.SelectedTableItem != null;
                var onPhone = Device.Idiom == TargetIdiom.Phone;
                return docunetWebViewService.IsSearchActive && (onPhone || !layoutService.IsPinned) && hasResults && selectedIndex;
            }
        }

        public DelegateCommand OnNextSearchHighlightCommand { get; set; }

        public DelegateCommand OnPreviousSearchHighlightCommand { get; set; }

        public string PreviousFilename { get; private set; }

        public string RemainingMessages {
            get => this.remainingMessages;
            set {
                SetProperty(ref remainingMessages, value);
            }
        }

        public bool DelayedDisplayWebviewIndicator {
            get => delayedDisplayWebviewIndicator;
            set {
                SetProperty(ref delayedDisplayWebviewIndicator, value);
            }
        }

        #region Audience picker properties

        /// <summary>
        /// The audience picker properties read and write the web view service's state directly, so
        /// this view model keeps no copy that could drift from it.
        /// </summary>
        public string AudienceSearchText {
            get => docunetWebViewService.AudienceSearchText;
            set {
                docunetWebViewService.AudienceSearchText = value;
            }
        }

        public Dictionary<string, string> Audiences => docunetWebViewService.Audiences;

        public List<string> UnfilteredAudiencePickerKeys => docunetWebViewService.UnfilteredAudiencePickerKeys;

        public IList<string> AudiencePickerKeys {
            get => docunetWebViewService.AudiencePickerKeys;
            set {
                docunetWebViewService.AudiencePickerKeys = value;
            }
        }

        /// <summary>
        /// Unlike the other audience setters, this one raises PropertyChanged itself, with the
        /// caller name ShowAudiencePicker, after updating the service.
        /// </summary>
        public bool ShowAudiencePicker {
            get {

                return docunetWebViewService.ShowAudiencePicker;
            }
            set {
                docunetWebViewService.ShowAudiencePicker = value;
                RaisePropertyChanged();
            }
        }

        public bool IsAudienceVisible {
            get {
                return docunetWebViewService.IsAudienceVisible;
            }
            set {
                docunetWebViewService.IsAudienceVisible = value;
            }
        }

        public bool IsPickerEnabled {
            get {
                return docunetWebViewService.IsPickerEnabled;
            }
            set {
                docunetWebViewService.IsPickerEnabled = value;
            }
        }

        public string DefaultAudienceKey {
            get {
                return docunetWebViewService.DefaultAudienceKey;
            }
            set {
                docunetWebViewService.DefaultAudienceKey = value;
            }
        }

        public string SelectedAudience {
            get {
                return docunetWebViewService.SelectedAudience;
            }
            set {
                docunetWebViewService.SelectedAudience = value;
            }
        }

        /// <summary>
        /// Layer selection is enabled only when layer 2 or layer 3 is available; layer 1 alone
        /// never enables it.
        /// </summary>
        public bool EnableLayerSelection {
            get {
                return Layer2 || Layer3;
            }
        }

        /// <summary>
        /// Availability flags (Layer1..3) are read and written on the service; the LayerNActive
        /// getters below report which available layer is currently active.
        /// </summary>
        public bool Layer1 {
            get {
                return docunetWebViewService.Layer1;
            }

            set {
                docunetWebViewService.Layer1 = value;
            }
        }
        public bool Layer2 {
            get {
                return docunetWebViewService.Layer2;
            }

            set {
                docunetWebViewService.Layer2 = value;
            }
        }
        public bool Layer3 {
            get {
                return docunetWebViewService.Layer3;
            }

            set {
                docunetWebViewService.Layer3 = value;
            }
        }

        public bool Layer1Active => docunetWebViewService.Layer1Active;

        public bool Layer2Active => docunetWebViewService.Layer2Active;

        public bool Layer3Active => docunetWebViewService.Layer3Active;

        /// <summary>
        /// Each layer has three colour states. An active layer gets the layer highlight as its
        /// background with a white border. An available but inactive layer gets the reverse: white
        /// background and highlight border. An unavailable layer uses disabledHighlight for both.
        /// The result is typed object because it is either a Color or a resource value.
        /// </summary>
        public object Layer1BackGroundColour {
            get {
                if (Layer1Active) {
                    // The keys "activeHighlightForLayers" and "disabledHighlight" must exist in
                    // the application resources for these lookups to succeed.
                    return Application.Current.Resources["activeHighlightForLayers"];
                } else if (Layer1) {
                    return Color.White;
                }
                return Application.Current.Resources["disabledHighlight"];
            }
        }

        public object Layer1BorderColour {
            get {
                if (Layer1Active) {
                    return Color.White;
                } else if (Layer1) {
                    return Application.Current.Resources["activeHighlightForLayers"];
                }
                return Application.Current.Resources["disabledHighlight"];
            }
        }

        public object Layer2BackGroundColour {
            get {
                if (Layer2Active) {
                    return Application.Current.Resources["activeHighlightForLayers"];
                } else if (Layer2) {
                    return Color.White;
                }
                return Application.Current.Resources["disabledHighlight"];
            }
        }

        public object Layer2BorderColour {
            get {
                if (Layer2Active) {
                    return Color.White;
                } else if (Layer2) {
                    return Application.Current.Resources["activeHighlightForLayers"];
                }
                return Application.Current.Resources["disabledHighlight"];
            }
        }

        /// <summary>
        /// Layer 3 uses the same three-state background rule as layers 1 and 2.
        /// </summary>
        public object Layer3BackGroundColour {
            get {
                if (Layer3Active) {
                    return Application.Current.Resources["activeHighlightForLayers"];
                } else if (Layer3) {
                    return Color.White;
                }
                return Application.Current.Resources["disabledHighlight"];
            }
        }

        #endregion

        #endregion Public members

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="T:DetailPageViewModel"/> class.
        /// </summary>
        /// <param name="navigationService">Navigation service.</param>
        /// <param name="loggingService">Logging service.</param>
        /// <param name="documentService">Document service.</param>
        /// <param name="searchService">Search service.</param>
        /// <param name="annotateService">Annotate service.</param>
        /// <param name="layoutService">Layout service.</param>
        /// <param name="manualService">Manual service.</param>
        /// <param name="appService">Application service.</param>
        /// <param name="eventAggregator">Event Aggregator</param>
        public DetailPageViewModel(INavigationService navigationService,
                                   IEventAggregator eventAggregator,
                                   IDocunetUpdateService docunetUpdateService,
                                   IDocunetManualService docunetManualService,
                                   ILoggingService loggingService,
                                   IAnnotateService annotateService,
                                   IDordetroService dordetroService,
                                   IUserService userService,
                                   IAppService appService,
                                   ITokenService tokenService,
                                   IDocunetWebViewService docunetWebViewService,
                                   IJavascriptControllerService javascriptControllerService,
                                   ISearchService searchService,
                                   IPageDialogService pageDialogService,
                                   IStorageService storageService,
                                   IThemeService themeService,
                                   Dordetro.Core.Services.Interfaces.IAppService coreAppService,
                                   ITabService tabService,
                                   IDocumentService documentService,
                                   ICurrentDocumentPositionService currentDocumentPositionService,
                                   IDataExpansionService dataExpansionService,
                                   ILayoutService layoutService,
                                   IManualService manualService)
            : base(navigationService, appService, loggingService, eventAggregator) {
            // All services are stored before any event is subscribed, so handlers fired during the
            // rest of the constructor already find their services set.
            Title = "Main Page";
            this.javascriptControllerService = javascriptControllerService;
            this.dordetroService = dordetroService;
            this.tokenService = tokenService;
            this.docunetManualService = docunetManualService;
            this.docunetUpdateService = docunetUpdateService;
            this.annotateService = annotateService;
            this.userService = userService;
            this.coreAppService = coreAppService;
            this.docunetWebViewService = docunetWebViewService;
            this.searchService = searchService;
            this.pageDialogService = pageDialogService;
            this.storageService = storageService;
            this.themeService = themeService;
            this.tabService = tabService;
            this.documentService = documentService;
            this.dataExpansionService = dataExpansionService;
            this.layoutService = layoutService;
            this.positionService = currentDocumentPositionService;
            this.manualService = manualService;

            // These hook the tab service's add and remove notifications to this view model.
            tabService.TabAdded += TabService_TabAdded;
            tabService.TabRemoved += TabService_TabRemoved;

            // Registers this instance, as an IPageDisplayer, with the position service;
            // ShowBreadcrumbs is then seeded from the stored configuration.
            positionService.SetPageDisplayer(this);
            ShowBreadcrumbs = DocunetConfiguration.ShowBreadCrumbs;

            ShowMasterCommand = new DelegateCommand(ShowMaster);
            // Several execute delegates are async lambdas. Executing the command starts the
            // awaited work and returns before that work finishes.
            CloseTabCommand = new DelegateCommand<Tab>(async t => await CloseTab(t), t => tabsCloseable);
            LoadTabCommand = new DelegateCommand<Tab>(async tab => await LoadTab(tab));
            AddTabCommand = new DelegateCommand(async () => await AddTab());
            TogglePdfThumbnailCommand = new DelegateCommand(TogglePdfDisplay);
            // CanLoadRelativePage gates relative page loads; the view sees a change in that gate
            // only after RaiseCanExecuteChanged is called.
            LoadRelativePageCommand = new DelegateCommand<string>(LoadRelativePage, CanLoadRelativePage);
            LoadHistoricPageCommand = new DelegateCommand<string>(async s => await LoadHistoricPage(s));
            ZoomDocumentCommand = new DelegateCommand<string>(async zoom => await HandleZoomRequestAsync(zoom));
            PdfScaleCommand = new DelegateCommand(HandleScalePdf);
            // Layer selection goes straight to the web view service, with no state kept here.
            SelectLayerCommand = new DelegateCommand(async () => await this.docunetWebViewService.SelectAndUpdateLayerAsync());
            OpenOnlineViewerCommand = new DelegateCommand(OpenPageInOnlineViewer);
            AudienceFocusedCommand = new DelegateCommand<View>(AudienceFocused);
            TogglePinCommand = new DelegateCommand<string>(TogglePin);
            PdfRotateCommand = new DelegateCommand(PdfRotate);
            BreadcrumbSelected = new DelegateCommand<BreadcrumbItem>(HandleBreadcrumbSelected);
            BreadCrumbsCommand = new DelegateCommand(ToggleBreadcrumbDisplay);
            // Search-highlight stepping publishes payload-less aggregator events; the subscribers
            // to those events do the actual moving between matches.
            OnNextSearchHighlightCommand = new DelegateCommand(() => this.EventAggregator.GetEvent<NextHighlightSearchEvent>().Publish());
            OnPreviousSearchHighlightCommand = new DelegateCommand(() => this.EventAggregator.GetEvent<PreviousHighlightSearchEvent>().Publish());
            // Clearing sets the log to an empty string rather than null.
            ClearLog = new DelegateCommand(() => LogsMessage = string.Empty);
            // The confirmation text includes the current tab count. If the user cancels, nothing
            // changes. If the user confirms, every tab is closed and the branding document is then
            // opened in a new tab, so the page is left showing that document rather than no tab at
            // all.
            CloseAllTabs = new DelegateCommand(async () => {
                var confirmed = await this.pageDialogService.DisplayAlertAsync("Close all", $"Are you sure you want to close all {Tabs.Count} of the tabs?", "Close", "Cancel");
                if (confirmed) {
                    this.tabService.CloseAllTabs();
                    await positionService.OpenBrandingDocumentInNewTab();
                }
            });
            // The tab must be non-null, since its Title is used in the prompt. After the other
            // tabs are closed, the tab is loaded only if it is not already the active one,
            // compared by reference, so the page already on screen is not reloaded.
            CloseAllButThisTab = new DelegateCommand<Tab>(async t => {
                var confirmed = await this.pageDialogService.DisplayAlertAsync("Close all but this tab", "Are you sure you want to close all tabs, except " + t.Title + "?", "Close", "Cancel");
                if (confirmed) {
                    this.tabService.CloseAllButThisTab(t);
                    if (!ReferenceEquals(positionService.CurrentActiveTab, t)) {
                        await LoadTab(t);
                    }
                }
            });
            // Flips ShowDebugOutput on each execution.
            ToggleDebugView = new DelegateCommand(() => ShowDebugOutput = !ShowDebugOutput);

            // Prism's Subscribe(Action) overload runs each handler on the publisher's thread and
            // keeps only a weak reference to the subscriber; UI work in these handlers must
            // therefore cope with being called off the main thread.
            this.EventAggregator.GetEvent<HandleTextZoomEvent>().Subscribe(HandleTextZoom);

            this.EventAggregator.GetEvent<HandleNightModeChangedEvent>().Subscribe(HandleNightModeChanged);

            this.EventAggregator.GetEvent<NotifyScriptReceived>().Subscribe(HandleActionHandler);
            this.EventAggregator.GetEvent<ClosePopupEvent>().Subscribe(ClosePopup);
            this.EventAggregator.GetEvent<DefaultPdfScaleEvent>().Subscribe(DefaultPdfScale);
            this.EventAggregator.GetEvent<PinorUnpinLeftPaneEvent>().Subscribe(PinOrUnpinLeftPane);
            this.EventAggregator.GetEvent<ResetPinsEvent>().Subscribe(ResetPins);
            this.EventAggregator.GetEvent<WebViewMarginsEvent>().Subscribe(HandleWebViewMargins);
            this.EventAggregator.GetEvent<ReloadWebviewEvent>().Subscribe(ReloadPage);
            this.EventAggregator.GetEvent<ShowPubHubPopup>().Subscribe(HandleShowPubHubPopup);
            this.EventAggregator.GetEvent<ShowBreadcrumbsEvent>().Subscribe(HandleShowBreadcrumbChanged);
            this.EventAggregator.GetEvent<ShowHideBottomContainerEvent>().Subscribe(NotifyShowPDFPageArrows);
            this.EventAggregator.GetEvent<PinChangedEvent>().Subscribe(PinChangedByRenderer);
            this.EventAggregator.GetEvent<SplitModeChangedEvent>().Subscribe(SplitChanged);
            this.EventAggregator.GetEvent<OnResumeEvent>().Subscribe(HandleResumeFromSleep);
            this.EventAggregator.GetEvent<ReloadTabsFromMetadataEvent>().Subscribe(HandleMetaDataChange);
            this.EventAggregator.GetEvent<CloseImageViewer>().Subscribe(HandleCloseImageViewer);
            this.EventAggregator.GetEvent<StorageServiceInitialisedEvent>().Subscribe(HandleStorageServiceInitialised);

            // Property changes from both the web view service and the update service go through
            // one shared handler.
            this.docunetWebViewService.PropertyChanged += DocunetWebViewService_OnPropertyChanged;
            this.docunetUpdateService.PropertyChanged += DocunetWebViewService_OnPropertyChanged;
            this.docunetUpdateService.PendingMessageChanged += DocunetUpdateService_PendingMessageChanged;

            // Layout changes and the layout service's tab maximum size change each get their own
            // handler.
            this.layoutService.PropertyChanged += LayoutService_PropertyChanged;
            this.layoutService.OnTabMaxSizeChanged += LayoutService_OnTabMaxSizeChanged;

            // These hook the position service's tab activation, TOC position and tab position
            // events to this view model.
            positionService.TabActivated += PositionService_TabActivated;
            positionService.UpdateTOCPosition += PositionService_UpdateTOCPosition;
            positionService.CurrentTabPositionChanged += PositionService_CurrentTabPositionChanged;
            RestoreTabs = true;

            // The handler is attached to the TableState instance the service returns at this
            // moment.
            CurrentTableState.PropertyChanged += OnTableStatePropertyChanged;

            // These notifications are raised only after all wiring is done, so the first bindings
            // read values computed from fully connected services.
            RaisePropertyChangeHamburgerIcon();
            RaisePropertyChanged(nameof(EnableTabsClick));
            RaisePropertyChanged(nameof(ShowOpenOnlineButton));

            // The badge number is computed once at startup. After that, new log lines arrive
            // through LoggerFacade.NewLineAdded, a static event.
            UpdateHamburgerBadgeNumber();
            LoggerFacade.NewLineAdded += LoggingService_NewLineAdded;
        }
        #endregion
    }
}
