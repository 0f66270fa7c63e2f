/*
 * Holds the bindable state behind the document viewer screen, covering search, the table of
 * contents, notice tabs, audience filters, content layers, page counters and pane pinning, and
 * keeps that state in step with the other application services. The constructor subscribes ten
 * event-aggregator events and Dispose removes those same ten. Table-of-contents and notice rows
 * are read straight from each manual's SQLite file, which the storage service locates by document
 * code and revision. A search runs through PerformSearch, then SearchItemSelected, which writes a
 * highlighted copy of the page, asks the position service to show it, and then refreshes the page
 * counters, the section table and the audience. Many members read the position service's current
 * active tab as shared state, and several of them expect it to be set.
 */
using Docunet.Constants;
using Docunet.Events;
using Docunet.Events.Layout;
using Docunet.Events.Table;
using Docunet.External;
using Docunet.Model;
using Docunet.Model.AppData.Documents;
using Docunet.Model.AppData.Layout;
using Docunet.Model.DataInterfaces;
using Docunet.Model.Documents;
using Docunet.Model.Search;
using Docunet.Services.Extras;
using Docunet.Services.Wrappers;
using Docunet.Views;
using Docunet.Views.TabbedPages;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PCLStorage;
using Syncfusion.ListView.XForms;
using Prism.Commands;
using Prism.Events;
using Prism.Logging;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Linq;
using Dordetro.Core.Extensions;
using Dordetro.Core.Interfaces;
using Dordetro.Core.Model.ListView;
using Dordetro.Core.Services.Interfaces;
using WebView;
using Xamarin.Essentials;
using Xamarin.Forms;
using Docunet.Extensions;
using System.Threading.Tasks;
using Tab = Docunet.Model.AppData.Layout.Tab;

namespace Docunet.Services
{
    /// <summary>
    /// BindableBase supplies SetProperty, which stores the value and raises PropertyChanged only
    /// when the value differs, and RaisePropertyChanged, which always raises it; the setters below
    /// use one or both.
    /// </summary>
    public class DocunetWebViewService : BindableBase, IDocunetWebViewService, IDisposable
    {
        /// <summary>
        /// Both search display paths set this to False before they navigate; it starts as Default.
        /// </summary>
        public DocunetWebViewService.ToggleMax ToggleMaximizeOnScroll { get; set; } = DocunetWebViewService.ToggleMax.Default;
        /// <summary>
        /// Maps an audience key to the value passed to the JavaScript effectivity call.
        /// SelectAudienceAsync applies only keys present here and falls back to DefaultAudienceKey
        /// for any other key; LoadAudienceAsync skips the saved-audience lookup while the
        /// dictionary is empty.
        /// </summary>
        public Dictionary<string, string> Audiences { get; } = new Dictionary<string, string>();
        /// <summary>
        /// The full key list behind the audience picker. SearchAudience filters it into
        /// AudiencePickerKeys, and on blank search text it assigns this same list instance back.
        /// </summary>
        public List<string> UnfilteredAudiencePickerKeys { get; } = new List<string>();
        /// <summary>
        /// Created in the constructor with CanPerformSearch as its guard, so it is disabled while
        /// SearchInProgress is true.
        /// </summary>
        public DelegateCommand PerformSearchCommand { get; set; }

        /// <summary>
        /// Raised with the section or notice row that the table of contents should bring into view.
        /// UpdateSectionsTable, HandleNoticesAndRevisions and UpdateActivity raise it, the first
        /// two after a 100 ms delay on the main thread.
        /// </summary>
        public event ShowSectionOnTOC OnShowSectionOnTOC;
        /// <summary>
        /// Created once for the class and shared by every instance through AddTabButtonImage.
        /// </summary>
        private static readonly ImageSource AddTabButtonImageSource = StaticMethods.GetImagePath("ic_add_tab.png");
        private readonly IUserService userService;
        private readonly IEventAggregator eventAggregator;
        private readonly ILoggingService loggerFacade;
        private readonly IDocunetManualService docunetManualService;
        private readonly ISearchService searchService;
        private readonly ITokenService tokenService;
        private readonly IJavascriptControllerService javascriptControllerService;
        private readonly IDocunetUpdateService docunetUpdateService;
        private readonly IAppService appService;
        private readonly ITabService tabService;
        private readonly ILayoutService layoutService;
        private readonly IPersistenceService persistenceService;
        private readonly ICurrentDocumentPositionService positionService;
        private readonly IStorageService storageService;
        private readonly IDataExpansionService dataExpansionService;

        private bool isMasterPresented = false;
        public bool IsMasterPresented
        {
            get => isMasterPresented;
            set
            {
                SetProperty(ref isMasterPresented, value);
            }
        }
        public ImageSource AddTabButtonImage
        {
            get
            {
                return AddTabButtonImageSource;
            }
        }
        
        /// <summary>
        /// Assigned from outside this class. Both save-state methods read its Source to tell
        /// whether a page is loaded before they ask the JavaScript controller for state.
        /// </summary>
        public FormsWebView CurrentWebView { get; set; } = null;

        private bool _searchInProgress;
        public bool SearchInProgress
        {
            get => _searchInProgress;
            set
            {
                SetProperty(ref _searchInProgress, value);
            }
        }

        private bool hasBeenSplit = false;
        /// <summary>
        /// True while the screen is in a split mode other than Regular. The setter copies the value
        /// to the layout service so that both objects report the same split state; only
        /// HandleSplitModeChanged changes it.
        /// </summary>
        private bool HasBeenSplit
        {
            get => hasBeenSplit;
            set
            {
                SetProperty(ref hasBeenSplit, value);
                layoutService.HasBeenSplit = hasBeenSplit;
            }
        }

        /// <summary>
        /// The left-pane pin state captured on entering split mode, restored when the mode returns
        /// to Regular.
        /// </summary>
        private bool wasPinned;

        private Model.Search.SearchResults searchResults = new Model.Search.SearchResults();
        /// <summary>
        /// Assigning new results also copies their search string, filter, exact-phrase and
        /// titles-only values into the form fields, so the inputs show what produced the results. A
        /// null value resets those fields to an empty string, filter 0, and false for both flags.
        /// </summary>
        public Model.Search.SearchResults SearchResults
        {
            get => searchResults;
            set
            {
                SetProperty(ref searchResults, value);
                DocumentSearchString = searchResults != null ? searchResults.DocumentSearchString : string.Empty;
                SelectedFilter = searchResults != null ? searchResults.SelectedFilter : 0;
                ExactPhrase = searchResults != null ? searchResults.ExactPhrase : false;
                TitlesOnly = searchResults != null ? searchResults.TitlesOnly : false;
            }
        }

        /// <summary>
        /// SelectAudienceAsync resets this to -1 after the user applies an audience.
        /// </summary>
        private int previousSelectedRevisionNoticeIndex = -1;
        public int PreviousSelectedRevisionNoticeIndex
        {
            get => previousSelectedRevisionNoticeIndex;
            set
            {
                SetProperty(ref previousSelectedRevisionNoticeIndex, value);
            }
        }

        public DelegateCommand PinOrUnpinLeftPaneCommand { get; set; }

        private bool _isDeleting;
        public bool IsDeleting
        {
            get => _isDeleting;
            set
            {
                SetProperty(ref _isDeleting, value);
            }
        }

        private string _searchIndex = "1";
        public string SearchIndex
        {
            get => _searchIndex;
            set
            {
                SetProperty(ref _searchIndex, value);
            }
        }

        private string _searchCount = "1";
        public string SearchCount
        {
            get => _searchCount;
            set
            {
                SetProperty(ref _searchCount, value);
            }
        }

        /// <summary>
        /// PerformSearch clears this at the start of every run, and UpdateSearchLocation sets it
        /// once any result group holds at least one item.
        /// </summary>
        private bool _showSearchLocation = false;
        public bool ShowSearchLocation
        {
            get => _showSearchLocation;
            set
            {
                SetProperty(ref _showSearchLocation, value);
            }
        }

        private string _searchLocation;
        public string SearchLocation
        {
            get => _searchLocation;
            set
            {
                SetProperty(ref _searchLocation, value);
            }
        }

        private string _documentSearchString = string.Empty;
        /// <summary>
        /// This field and the next three are the search form inputs. PerformSearch copies all four
        /// into SearchResults before it runs, and HandleSearchMoreSelected and
        /// HandleSearchLessSelected reuse the copies, not these live fields.
        /// </summary>
        public string DocumentSearchString
        {
            get => _documentSearchString;
            set
            {
                SetProperty(ref _documentSearchString, value);
            }
        }

        private int selectedFilter = DocumentScope.Doc;
        /// <summary>
        /// Holds a DocumentScope value. LogSearchAction reports Doc as MANUAL, Group as GROUP and
        /// Position as ALL.
        /// </summary>
        public int SelectedFilter
        {
            get => selectedFilter;
            set
            {
                SetProperty(ref selectedFilter, value);
            }
        }

        private bool exactPhrase;
        public bool ExactPhrase
        {
            get => exactPhrase;
            set
            {
                SetProperty(ref exactPhrase, value);
            }
        }

        private bool titlesOnly;
        public bool TitlesOnly
        {
            get => titlesOnly;
            set
            {
                SetProperty(ref titlesOnly, value);
            }
        }

        private bool _enableTabsClick = true;
        public bool EnableTabsClick
        {
            get => _enableTabsClick;
            set
            {
                SetProperty(ref _enableTabsClick, value);
            }
        }

        /// <summary>
        /// Computed on each read from the tab service's list, so it is true only when two or more
        /// tabs are open.
        /// </summary>
        public bool ShowCloseTab => tabService.Tabs.Count > 1;

        private TableState currentTableState = new TableState();
        /// <summary>
        /// Tracks the document and section whose table of contents is shown. UpdateSectionsTable
        /// relies on SetDocument returning true when the document changes, and HandleDocumentReset
        /// passes null so that the next table update counts as a change.
        /// </summary>
        public TableState CurrentTableState
        {
            get => currentTableState;
            set
            {
                SetProperty(ref currentTableState, value);
            }
        }

        private long pageIndex;
        /// <summary>
        /// Zero-based page position set by the search display paths; PageCountLabel adds one to it
        /// for display.
        /// </summary>
        public long PageIndex
        {
            get => pageIndex;
            set => SetProperty(ref pageIndex, value);
        }

        private long pageCount;
        public long PageCount
        {
            get => pageCount;
            set => SetProperty(ref pageCount, value);
        }

        private bool displayPageInformation;
        public bool DisplayPageInformation
        {
            get => displayPageInformation;
            set => SetProperty(ref displayPageInformation, value);
        }

        /// <summary>
        /// Computed, so callers raise it after setting PageIndex and PageCount. For example,
        /// PageIndex 0 and PageCount 12 give "1 of 12".
        /// </summary>
        public string PageCountLabel => $"{PageIndex + 1} of {PageCount}";

        private bool hasNextPage;
        public bool HasNextPage
        {
            get => hasNextPage;
            set => SetProperty(ref hasNextPage, value);
        }

        private bool hasPreviousPage;
        public bool HasPreviousPage
        {
            get => hasPreviousPage;
            set => SetProperty(ref hasPreviousPage, value);
        }

        private bool isNavigating;
        public bool IsNavigating
        {
            get => isNavigating;
            set => SetProperty(ref isNavigating, value);
        }

        /// <summary>
        /// Stored on the active tab so that each tab keeps its own choice; 0 shows the document
        /// sections and a non-zero value shows a linked notice tab. With no active tab, reads
        /// return 0 and writes are dropped. The setter raises no change notification.
        /// </summary>
        public int NoticeSelectedIndex
        {
            get
            {
                return positionService.CurrentActiveTab != null ? positionService.CurrentActiveTab.NoticeSelectedIndex : 0;
            }
            set
            {
                if (positionService.CurrentActiveTab != null)
                {
                    positionService.CurrentActiveTab.NoticeSelectedIndex = value;
                }
            }
        }

        private bool showDocuments = false;
        /// <summary>
        /// HandleNoticesAndRevisions sets this and ShowNotices together from NoticeSelectedIndex,
        /// so at that point exactly one of the two is true.
        /// </summary>
        public bool ShowDocuments
        {
            get => showDocuments;
            set
            {
                SetProperty(ref showDocuments, value);
            }
        }

        private bool showNotices = true;
        public bool ShowNotices
        {
            get => showNotices;
            set
            {
                SetProperty(ref showNotices, value);
            }
        }

        private IList<TabList> noticeTabs;
        /// <summary>
        /// The rows of the tab_list table in the current manual's database.
        /// UpdateNoticesAndRevisions reloads them and HandleNoticesAndRevisions looks a tab up here
        /// by its label.
        /// </summary>
        public IList<TabList> NoticeTabs
        {
            get => noticeTabs;
            set
            {
                SetProperty(ref noticeTabs, value);
            }
        }

        private string globalNoticeLabel = "Document";
        /// <summary>
        /// "Document" is the label HandleNoticesAndRevisions treats as the main document; any other
        /// label names a notice tab.
        /// </summary>
        public string GlobalNoticeLabel
        {
            get => globalNoticeLabel;
            set
            {
                SetProperty(ref globalNoticeLabel, value);
            }
        }

        private ObservableRangeCollection<IGroupItem> tableSections = new ObservableRangeCollection<IGroupItem>();
        /// <summary>
        /// The rows bound to the table of contents. They are TableContentSection items for document
        /// sections and TabData items for a notice tab, so any code that casts the items must know
        /// which view is showing.
        /// </summary>
        public ObservableRangeCollection<IGroupItem> TableSections
        {
            get => tableSections;
            set
            {
                SetProperty(ref tableSections, value);
            }
        }

        private string currentDetailView = "Webview";
        /// <summary>
        /// Holds the tag of the detail view. UpdateDetail never stores "ManageProfiles" here, so
        /// the view underneath stays recorded while profiles are managed.
        /// </summary>
        public string CurrentDetailView
        {
            get => currentDetailView;
            set
            {
                SetProperty(ref currentDetailView, value);
            }
        }

        private bool _showDocumentLibrary = true;
        public bool ShowDocumentLibrary
        {
            get => _showDocumentLibrary;
            set
            {
                SetProperty(ref _showDocumentLibrary, value);
            }
        }

        private bool _checkforUpdatesFinished;
        public bool CheckforUpdatesFinished
        {
            get => _checkforUpdatesFinished;
            set
            {
                SetProperty(ref _checkforUpdatesFinished, value);
            }
        }



        private bool isTableContentsActive = true;
        /// <summary>
        /// UpdateSelectedControl sets this flag and the next three from the page type, so at most
        /// one of them is true after each page change.
        /// </summary>
        public bool IsTableContentsActive
        {
            get => isTableContentsActive;
            set
            {
                SetProperty(ref isTableContentsActive, value);
            }
        }

        private bool isSearchActive = false;
        public bool IsSearchActive
        {
            get => isSearchActive;
            set
            {
                SetProperty(ref isSearchActive, value);
            }
        }

        private bool isAnnotationsActive = false;
        public bool IsAnnotationsActive
        {
            get => isAnnotationsActive;
            set
            {
                SetProperty(ref isAnnotationsActive, value);
            }
        }

        private bool isUpdatesActive = false;
        /// <summary>
        /// The setter copies the value to the update and layout services. Leaving the updates view
        /// also assigns EnableUpdatesReporting, which on Android pauses reporting.
        /// </summary>
        public bool IsUpdatesActive
        {
            get => isUpdatesActive;
            set
            {
                SetProperty(ref isUpdatesActive, value);
                if (!isUpdatesActive)
                {
                    EnableUpdatesReporting = false;
                }
                docunetUpdateService.IsUpdatesActive = isUpdatesActive;
                layoutService.IsUpdatesActive = isUpdatesActive;
            }
        }

        private bool enableUpdatesReporting = true;
        /// <summary>
        /// The setter does not store the assigned value. On Android each assignment turns the flag
        /// off on the main thread and turns it back on after 10 seconds; the token source is
        /// recreated under the same key on every assignment, and a waiting timer whose token has
        /// been cancelled returns without turning the flag back on. On other platforms the setter
        /// changes nothing.
        /// </summary>
        public bool EnableUpdatesReporting
        {
            get => enableUpdatesReporting;
            set
            {
                if (Device.RuntimePlatform == Device.Android)
                {
                    var tokenSource = tokenService.CancelAndRecreateTokenSource("EnableUpdatesReporting");
                    MainThread.BeginInvokeOnMainThread(async () =>
                    {
                        var token = tokenSource.Token;
                        SetProperty(ref enableUpdatesReporting, false);
                        await Task.Delay(10000);
                        if (token.IsCancellationRequested)
                        {
                            return;
                        }
                        SetProperty(ref enableUpdatesReporting, true);
                    });
                }

            }
        }

        private bool isUpdateHistoryActive = false;
        /// <summary>
        /// The setter copies the value to the layout service.
        /// </summary>
        public bool IsUpdateHistoryActive
        {
            get => isUpdateHistoryActive;
            set
            {
                SetProperty(ref isUpdateHistoryActive, value);
                layoutService.IsUpdateHistoryActive = isUpdateHistoryActive;
            }
        }

        private bool isSettingsActive = false;
        public bool IsSettingsActive
        {
            get => isSettingsActive;
            set
            {
                SetProperty(ref isSettingsActive, value);
            }
        }
        private bool isManageProfilesActive = false;
        public bool IsManageProfilesActive
        {
            get => isManageProfilesActive;
            set
            {
                SetProperty(ref isManageProfilesActive, value);
            }
        }

        private bool isInstallsActive = false;
        /// <summary>
        /// The setter copies the value to both the update and layout services.
        /// </summary>
        public bool IsInstallsActive
        {
            get => isInstallsActive;
            set
            {
                SetProperty(ref isInstallsActive, value);
                docunetUpdateService.IsInstallsActive = isInstallsActive;
                layoutService.IsInstallsActive = isInstallsActive;
            }
        }

        
        /// <summary>
        /// Kept on the active tab, not in a field, so the change is raised by name. With no active
        /// tab, reads return false and writes are dropped without a notification.
        /// </summary>
        public bool ViewingThumbnails
        {
            get
            {
                if (positionService.CurrentActiveTab == null)
                {
                    return false;
                }
                return positionService.CurrentActiveTab.ThumbnailsInView;
            }
            set
            {
                if (positionService.CurrentActiveTab != null)
                {
                    positionService.CurrentActiveTab.ThumbnailsInView = value;
                    RaisePropertyChanged("ViewingThumbnails");
                }
            }
        }

        private IDocument currentThumbnailDocument = null;

        public IDocument CurrentThumbnailDocument
        {
            get => currentThumbnailDocument;
            set
            {
                SetProperty(ref currentThumbnailDocument, value);
            }
        }

        private bool layer1 = false;
        /// <summary>
        /// Layer1 to Layer3 record which content layers the current page offers, as read by
        /// GetLayers. The LayerNActive properties below record which of them are being shown.
        /// </summary>
        public bool Layer1
        {
            get => layer1;
            set
            {
                SetProperty(ref layer1, value);
            }
        }

        private bool layer2 = false;
        public bool Layer2
        {
            get => layer2;
            set
            {
                SetProperty(ref layer2, value);
            }
        }

        private bool layer3 = false;
        public bool Layer3
        {
            get => layer3;
            set
            {
                SetProperty(ref layer3, value);
            }
        }

        private bool layer1Active = true;
        /// <summary>
        /// Each LayerNActive setter raises the change twice: once through SetProperty when the
        /// value differs, and once more unconditionally.
        /// </summary>
        public bool Layer1Active
        {
            get => layer1Active;
            set
            {
                SetProperty(ref layer1Active, value);
                RaisePropertyChanged("Layer1Active");
            }
        }

        private bool layer2Active = true;
        public bool Layer2Active
        {
            get => layer2Active;
            set
            {
                SetProperty(ref layer2Active, value);
                RaisePropertyChanged("Layer2Active");
            }
        }

        private bool layer3Active = true;
        public bool Layer3Active
        {
            get => layer3Active;
            set
            {
                SetProperty(ref layer3Active, value);
                RaisePropertyChanged("Layer3Active");
            }
        }

        private string audienceSearchText;
        public string AudienceSearchText
        {
            get => audienceSearchText;
            set
            {
                SetProperty(ref audienceSearchText, value);
            }
        }

        private IList<string> audiencePickerKeys = new List<string>();
        /// <summary>
        /// The keys the audience picker lists, as a subset of UnfilteredAudiencePickerKeys produced
        /// by SearchAudience.
        /// </summary>
        public IList<string> AudiencePickerKeys
        {
            get => audiencePickerKeys;
            set
            {
                SetProperty(ref audiencePickerKeys, value);
            }
        }

        private bool showAudiencePicker;
        public bool ShowAudiencePicker
        {
            get => showAudiencePicker;
            set
            {
                SetProperty(ref showAudiencePicker, value);
            }
        }

        private bool isAudienceVisible;
        public bool IsAudienceVisible
        {
            get => isAudienceVisible;
            set
            {
                SetProperty(ref isAudienceVisible, value);
            }
        }

        private bool isPickerEnabled;
        public bool IsPickerEnabled
        {
            get => isPickerEnabled;
            set
            {
                SetProperty(ref isPickerEnabled, value);
            }
        }

        private string defaultAudienceKey;
        /// <summary>
        /// The fallback audience key that SelectAudienceAsync uses when it gets a blank or unknown
        /// key.
        /// </summary>
        public string DefaultAudienceKey
        {
            get => defaultAudienceKey;
            set
            {
                SetProperty(ref defaultAudienceKey, value);
                RaisePropertyChanged(nameof(DefaultAudienceKey));
            }
        }

        private string selectedAudience;
        public string SelectedAudience
        {
            get => selectedAudience;
            set
            {
                SetProperty(ref selectedAudience, value);
                RaisePropertyChanged(nameof(SelectedAudience));
            }
        }

        private double revealAudienceCategories = 0d;
        public double RevealAudienceCategories
        {
            get => revealAudienceCategories;
            set
            {
                SetProperty(ref revealAudienceCategories, value);
            }
        }

        private string audiencePickerColour = "∨";
        public string AudiencePickerColour
        {
            get => audiencePickerColour;
            set
            {
                SetProperty(ref audiencePickerColour, value);
            }
        }

        private bool showAudienceCategories = false;
        /// <summary>
        /// Opening or closing the category list also swaps the picker glyph and sets
        /// RevealAudienceCategories to 1.0 or 0.
        /// </summary>
        public bool ShowAudienceCategories
        {
            get => showAudienceCategories;
            set
            {
                SetProperty(ref showAudienceCategories, value);
                AudiencePickerColour = value ? "∧" : "∨";
                RevealAudienceCategories = showAudienceCategories ? 1.0 : 0;
            }
        }

        private AnnotationResults annotationResults;
        public AnnotationResults AnnotationResults
        {
            get => annotationResults;
            set
            {
                SetProperty(ref annotationResults, value);
            }
        }

        private bool previouslyUnpinned;
        /// <summary>
        /// UpdateDetail sets this whenever the left pane is not pinned, and ToggleLeftPin clears it
        /// after the user toggles the pin.
        /// </summary>
        public bool PreviouslyUnpinned
        {
            get => previouslyUnpinned;
            set
            {
                SetProperty(ref previouslyUnpinned, value);
            }
        }

        /// <summary>
        /// Read through from the update, layout and search state; their changes are raised under
        /// these names (see the constructor), which the view models listen for.
        /// </summary>
        public bool InstallingUpdates => docunetUpdateService.InstallingUpdates;
        public bool IsPinned => layoutService.IsPinned;
        public DocunetConfiguration DocunetConfiguration => layoutService.DocunetConfiguration;
        public MarshalledSearchResult SelectedTableItem => SearchResults?.SelectedTableItem;

        private StaticMethods.ScreenSplitMode splitMode = StaticMethods.ScreenSplitMode.Regular;
        /// <summary>
        /// HandleSplitModeChanged stores each incoming mode here before it adjusts the pin state.
        /// </summary>
        public StaticMethods.ScreenSplitMode SplitMode
        {
            get => splitMode;
            set => SetProperty(ref splitMode, value);
        }

        /// <summary>
        /// Takes every collaborator by injection and wires the event subscriptions, commands and
        /// forwarded change notifications. Services must be assigned before the subscriptions are
        /// made, because the handlers use them.
        /// </summary>
        public DocunetWebViewService(IUserService userService, IEventAggregator eventAggregator,
            ILoggingService loggerFacade, IDocunetManualService docunetManualService,
            ISearchService searchService, ITokenService tokenService, IJavascriptControllerService javascriptControllerService,
            IDocunetUpdateService docunetUpdateService, IPersistenceService persistenceService, IAppService appService,
            ICurrentDocumentPositionService positionService, ITabService tabService, ILayoutService layoutService,
            IStorageService storageService, IDataExpansionService dataExpansionService)
        {
            this.userService = userService;
            this.eventAggregator = eventAggregator;
            this.loggerFacade = loggerFacade;
            this.docunetManualService = docunetManualService;
            this.searchService = searchService;
            this.tokenService = tokenService;
            this.javascriptControllerService = javascriptControllerService;
            this.docunetUpdateService = docunetUpdateService;
            this.appService = appService;
            this.tabService = tabService;
            this.layoutService = layoutService;
            this.persistenceService = persistenceService;
            this.storageService = storageService;
            this.dataExpansionService = dataExpansionService;
            this.positionService = positionService;

            this.eventAggregator.GetEvent<DocumentResetEvent>().Subscribe(HandleDocumentReset);
            this.eventAggregator.GetEvent<Dordetro.Core.Events.OnSleepEvent>().Subscribe(HandleOnSleep);
            this.eventAggregator.GetEvent<MasterPageTabEvent>().Subscribe(UpdateSelectedControl);
            this.eventAggregator.GetEvent<UpdateDetailEvent>().Subscribe(UpdateDetail);
            this.eventAggregator.GetEvent<HandleNightModeChangedEvent>().Subscribe(TabButtonToggleNightMode);
            this.eventAggregator.GetEvent<SplitModeChangedEvent>().Subscribe(HandleSplitModeChanged);
            this.eventAggregator.GetEvent<ToggleBottomPaneEvent>().Subscribe(HandleToggleBottomPane);
            this.eventAggregator.GetEvent<TableSectionsScrollEvent>().Subscribe(TableSectionsScrolled);
            this.eventAggregator.GetEvent<PerformSearchEvent>().Subscribe(HandlePerformSearch);
            this.eventAggregator.GetEvent<ToggleLeftPinEvent>().Subscribe(ToggleLeftPin);
            // The command runs the async search inside an async lambda; PerformSearch catches and
            // logs its own search failures.
            this.PerformSearchCommand = new DelegateCommand(async () => { await this.PerformSearch(); }, this.CanPerformSearch);
            this.PinOrUnpinLeftPaneCommand = new DelegateCommand(ToggleLeftPin);
            this.positionService.TabActivated += PositionService_TabActivated;
            this.docunetUpdateService.InstallingUpdatesChanged += (s, e) => RaisePropertyChanged(nameof(InstallingUpdates));
            // Re-raises only the layout service changes whose names match the pass-through
            // properties IsPinned and DocunetConfiguration, so renaming either property on one
            // side breaks the forwarding.
            this.layoutService.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(IsPinned) || e.PropertyName == nameof(DocunetConfiguration))
                    RaisePropertyChanged(e.PropertyName);
            };
        }

        private bool CanPerformSearch()
        {
            return !SearchInProgress;
        }

        /// <summary>
        /// Passes the newly activated tab's selected search item on to UpdateSearchActivity.
        /// </summary>
        private void PositionService_TabActivated(object sender, TabEventArgs args)
        {
            UpdateSearchActivity(args.Tab.SelectedSearchItem);
        }

        /// <summary>
        /// Acts only while the left pane is unpinned. It flips the bottom pin and publishes
        /// ResetPinsEvent so that the pin controls re-read the configuration.
        /// </summary>
        private void HandleToggleBottomPane()
        {
            if (!layoutService.DocunetConfiguration.LeftPinned)
            {
                layoutService.DocunetConfiguration.BottomPinned = !layoutService.DocunetConfiguration.BottomPinned;
                eventAggregator.GetEvent<ResetPinsEvent>().Publish();
            }
        }

        /// <summary>
        /// On entering any split mode, the first change saves the current pin state and unpins the
        /// left pane. Later changes between split modes leave the saved value alone, because
        /// HasBeenSplit is already true. Returning to Regular restores and publishes the saved pin.
        /// For example, Regular with the pin on, then split, then Regular again unpins the pane and
        /// then pins it back. The pin notifications and the hide-master check run after every
        /// change.
        /// </summary>
        private void HandleSplitModeChanged(StaticMethods.ScreenSplitMode splitMode)
        {
            SplitMode = splitMode;
            if (splitMode == StaticMethods.ScreenSplitMode.Regular)
            {
                if (HasBeenSplit)
                {
                    layoutService.DocunetConfiguration.LeftPinned = wasPinned;
                    layoutService.IsPinned = wasPinned;
                    eventAggregator.GetEvent<PinorUnpinLeftPaneEvent>().Publish(layoutService.DocunetConfiguration.LeftPinned);
                }
                HasBeenSplit = false;
            }
            else
            {
                // Without this guard, a second split change would save the already-forced false as
                // the pin state to restore.
                if (!HasBeenSplit)
                {
                    HasBeenSplit = true;
                    wasPinned = layoutService.IsPinned;
                    layoutService.IsPinned = false;
                    layoutService.DocunetConfiguration.LeftPinned = false;
                }
            }
            layoutService.NotifyIsPinned();
            layoutService.NotifyPinIsVisible();
            // Runs after the restore as well, so returning to Regular with an unpinned pane also
            // hides the master page.
            if (!layoutService.IsPinned)
            {
                eventAggregator.GetEvent<HideMasterEvent>().Publish();
            }
        }

        /// <summary>
        /// Clears the tracked document so that the next UpdateSectionsTable sees a document change
        /// and reloads the notice tabs.
        /// </summary>
        private void HandleDocumentReset()
        {
            CurrentTableState.SetDocument(null);
        }

        /// <summary>
        /// Serves both the ToggleLeftPinEvent subscription and the pin command. Clearing
        /// PreviouslyUnpinned records that the user changed the pin on purpose.
        /// </summary>
        private void ToggleLeftPin()
        {
            PinOrUnpinLeftPane();
            PreviouslyUnpinned = false;
        }

        /// <summary>
        /// Reads the page's layer string from the JavaScript controller, one character per layer,
        /// where '1' means available. For example, "101" gives Layer1 and Layer3 true and Layer2
        /// false. A shorter string leaves the missing layers false, and an empty one leaves all
        /// three false. Each layer's active flag is then set to match its availability.
        /// </summary>
        private async Task GetLayers()
        {
            string layerString = await javascriptControllerService.GetLayerState();
            loggerFacade.LogWithExtra("Layer State",
                new Dictionary<string, string> { { "layer", layerString } },
                Category.Debug,
                Priority.High);
            var bits = layerString.ToCharArray();
            Layer1 = (bits.Count() > 0 && bits[0] == '1');
            Layer2 = (bits.Count() > 1 && bits[1] == '1');
            Layer3 = (bits.Count() > 2 && bits[2] == '1');

            Layer1Active = Layer1;
            Layer2Active = Layer2;
            Layer3Active = Layer3;
            loggerFacade.Log($"GETAVAILABLE - Layer1Active {Layer1Active} Layer2Active {Layer2Active} Layer3Active {Layer3Active}", Category.Debug, Priority.Medium);
        }

        /// <summary>
        /// A selectedLayer of 0 means the tab has no stored choice. The default is then 3, or 2
        /// when only layers 1 and 2 exist, or 1 when only layer 1 exists, and it is saved to the
        /// active tab. Layer N is then shown when selectedLayer is at least N and the layer exists;
        /// layer 1 is shown for any choice above 0. For example, choice 2 with all three layers
        /// available shows layers 1 and 2 only. The choice is not sent to the JavaScript controller
        /// here.
        /// </summary>
        public async Task DisplayCorrectLayerAsync(int selectedLayer)
        {
            await GetLayers();
            if (selectedLayer == 0)
            {
                selectedLayer = 3;
                if ((Layer1 && Layer2 && !Layer3))
                {
                    selectedLayer = 2;
                }
                if (Layer1 && !Layer2 && !Layer3)
                {
                    selectedLayer = 1;
                }
                if(positionService.CurrentActiveTab != null)
                {
                    tabService.UpdateTabLayer(positionService.CurrentActiveTab, selectedLayer);
                }
            }
            Layer1Active = selectedLayer > 0;
            Layer2Active = selectedLayer > 1 && Layer2;
            Layer3Active = selectedLayer > 2 && Layer3;
        }

        /// <summary>
        /// Steps to the next layer choice on each call. With all three layers, layers 1 and 2
        /// showing gives 3, only layer 1 showing gives 2, and all showing gives 1. With layers 1
        /// and 2 only, it gives 2 when layer 2 is hidden and 1 otherwise; with layers 1 and 3 only,
        /// the same applies to layer 3. With only layer 1 it returns without changes, and any other
        /// combination gives 1. The choice is stored on the tab, sent to the page, and then applied
        /// to the active flags.
        /// </summary>
        public async Task SelectAndUpdateLayerAsync()
        {
            var selectedLayer = 1;
            if (Layer1 && !Layer2 && !Layer3)
            { //nothing to do!
                return;
            }
            if (Layer1 && Layer2 && !Layer3 && !Layer2Active)
            {
                selectedLayer = 2;
            }
            if (Layer1 && !Layer2 && Layer3 && !Layer3Active)
            {
                selectedLayer = 3;
            }
            if (Layer1 && Layer2 && Layer3)
            {
                if (Layer2Active && !Layer3Active)
                {
                    selectedLayer = 3;
                }
                if (!Layer2Active && !Layer3Active)
                {
                    selectedLayer = 2;
                }
            }
            if (positionService.CurrentActiveTab != null)
            {
                tabService.UpdateTabLayer(positionService.CurrentActiveTab, selectedLayer);
            }
            await javascriptControllerService.UpdateLayers(selectedLayer.ToString());
            Layer1Active = selectedLayer > 0;
            Layer2Active = selectedLayer > 1 && Layer2;
            Layer3Active = selectedLayer > 2 && Layer3;
            loggerFacade.Log($"USER SELECTED - Layer1Active {Layer1Active} Layer2Active {Layer2Active} Layer3Active {Layer3Active}", Category.Debug, Priority.Medium);
        }

        /// <summary>
        /// Reapplies the active tab's stored layer choice, so an active tab is expected to be
        /// present.
        /// </summary>
        public async Task GetAvailableLayersAsync()
        {
            await DisplayCorrectLayerAsync(positionService.CurrentActiveTab.SelectedLayer);
        }

        /// <summary>
        /// Flips the left pin in the configuration, keeps the layout service's IsPinned equal to
        /// it, and publishes the new state to the views.
        /// </summary>
        public void PinOrUnpinLeftPane()
        {
            layoutService.DocunetConfiguration.LeftPinned = !layoutService.DocunetConfiguration.LeftPinned;
            layoutService.IsPinned = layoutService.DocunetConfiguration.LeftPinned;
            eventAggregator.GetEvent<PinorUnpinLeftPaneEvent>().Publish(layoutService.DocunetConfiguration.LeftPinned);
        }


        #region === Log User Activity ===
        /// <summary>
        /// Builds a usage record and queues it as a generic API request under "usage"; an empty
        /// search string logs nothing. The offset is the negated local UTC offset in whole minutes,
        /// so UTC+2 is sent as -120 and UTC-5 as 300. A filter outside the three DocumentScope
        /// values leaves SearchType null, and the two table-of-contents section fields are never
        /// filled here.
        /// </summary>
        private async Task LogSearchAction(IDocument currentDocument, string documentSearchString, int selectedFilter, bool exactPhrase, bool titlesOnly)
        {
            if (!string.IsNullOrEmpty(documentSearchString))
            {
                var message = new SearchMessage();
                var data = new SearchData();

                message.Type = "SEARCH";
                message.SearchTime = DateTime.Now.GetUTCEpochTimeMS();
                message.Duration = 0;

                if (currentDocument != null)
                {
                    message.Code = currentDocument.Code;
                    message.RevisionId = currentDocument.RevisionId;
                    message.LastUpdated = currentDocument.Response.LastUpdate.ToString();
                    message.GroupId = currentDocument.Group;
                }

                data.SearchTerm = documentSearchString;
                data.TitlesOnly = titlesOnly;
                data.ExactMatchOnly = exactPhrase;
                data.UTCOffsetMinutes = (int)Math.Round(TimeZoneInfo.Local.GetUtcOffset(DateTime.Now).TotalMinutes, 0) * -1;

                switch (selectedFilter)
                {
                    case DocumentScope.Doc:
                        data.SearchType = "MANUAL";
                        break;
                    case DocumentScope.Group:
                        data.SearchType = "GROUP";
                        break;
                    case DocumentScope.Position:
                        data.SearchType = "ALL";
                        break;
                }

                message.SearchData = data;

                await docunetUpdateService.AddGenericApiRequest("usage", JObject.FromObject(message));
            }
        }

        /// <summary>
        /// JSON payload for the usage request. The wire names come from the JsonProperty
        /// attributes, so renaming a C# property leaves the payload unchanged, but editing an
        /// attribute string changes it.
        /// </summary>
        public class SearchMessage
        {
            [JsonProperty("type")]
            public string Type { get; set; }
            [JsonProperty("timestamp")]
            public long SearchTime { get; set; }
            [JsonProperty("tocSection")]
            public string CurrentSection { get; set; }
            [JsonProperty("tocSectionId")]
            public string CurrentSectionId { get; set; }
            [JsonProperty("duration")]
            public int Duration { get; set; }
            [JsonProperty("code")]
            public string Code { get; set; }
            [JsonProperty("revisionId")]
            public string RevisionId { get; set; }
            [JsonProperty("lastUpdated")]
            public string LastUpdated { get; set; }
            [JsonProperty("groupId")]
            public string GroupId { get; set; }
            [JsonProperty("data")]
            public SearchData SearchData { get; set; }
        }

        /// <summary>
        /// The nested search details. timestampOffset carries the minute offset computed in
        /// LogSearchAction.
        /// </summary>
        public class SearchData
        {
            [JsonProperty("searchTerm")]
            public string SearchTerm { get; set; }
            [JsonProperty("titlesOnly")]
            public bool TitlesOnly { get; set; }
            [JsonProperty("exactMatch")]
            public bool ExactMatchOnly { get; set; }
            [JsonProperty("searchType")]
            public string SearchType { get; set; }
            [JsonProperty("timestampOffset")]
            public int UTCOffsetMinutes { get; set; }
        }
        #endregion === Log User Activity ===

        #region ==================== AUDIENCE Logic ====================

        /// <summary>
        /// Matches by case-insensitive substring through ToUpper on both sides; for example, "cab"
        /// matches a key containing "CAB". Text that is empty or only whitespace restores the full,
        /// unfiltered list instance.
        /// </summary>
        public void SearchAudience(Entry searchBar)
        {
            if (string.IsNullOrWhiteSpace(searchBar.Text))
            {
                AudiencePickerKeys = UnfilteredAudiencePickerKeys;
                return;
            }
            AudiencePickerKeys = UnfilteredAudiencePickerKeys
                .Where(key => key.ToUpper().Contains(searchBar.Text.ToUpper()))
                .ToList();
        }

        /// <summary>
        /// async void so that the list view's selection handler can call it. A user pick applies
        /// the effectivity and saves the choice, which the loading paths do not do.
        /// </summary>
        public async void AudienceSelected(SfListView lstView)
        {
            if (lstView.SelectedItem != null)
            {
                await SelectAudienceAsync((string)lstView.SelectedItem, doEffectivity: true);
            }
        }
        /// <summary>
        /// Expects a document in the table state and throws InvalidDocumentException without one.
        /// PDFs return at once, leaving the picker state as it was. A blank key becomes the default
        /// key. An unknown key is swapped for the default, which is applied and recorded in memory
        /// but not saved to the profile; for example, "Z" with default "A" applies "A" and leaves
        /// the stored profile untouched. If the default key is also unknown, nothing is selected.
        /// The picker is closed and its search text cleared on every path that gets past the PDF
        /// check.
        /// </summary>
        public async Task SelectAudienceAsync(string audience, bool doEffectivity = false)
        {
            if (CurrentTableState.CurrentDocument == null)
            {
                throw new InvalidDocumentException(positionService.CurrentDocument?.Code, positionService.CurrentDocument?.RevisionId);
            }
            if (CurrentTableState.CurrentDocument.IsPdf)
            {
                return;
            }

            if (string.IsNullOrWhiteSpace(audience))
            {
                audience = DefaultAudienceKey;
            }


            if (!string.IsNullOrWhiteSpace(audience) &&
                this.Audiences != null)
            {
                bool audiencePresent = true;
                if (!this.Audiences.ContainsKey(audience))
                {
                    audience = DefaultAudienceKey;
                    audiencePresent = false;
                }
                if (this.Audiences.ContainsKey(audience))
                {
                    var value = this.Audiences[audience];
                    // Only a user selection pushes the audience value into the page; the loading
                    // paths rely on the page already matching.
                    if (doEffectivity)
                    {
                        await this.javascriptControllerService.DoEffectivity(value);
                    }
                    if(positionService.CurrentActiveTab != null)
                    {
                        tabService.UpdateTabFilter(positionService.CurrentActiveTab, audience);
                    }
                    SelectedAudience = audience;
                }
                // Remembers the chosen audience per document filter type in the current user's
                // map, so that LoadAudienceAsync can restore it for any document that shares the
                // filter type.
                if (doEffectivity &&
                    this.Audiences.ContainsKey(audience))
                {
                    if (userService.CurrentUser.FilterTypePairs == null)
                    {
                        userService.CurrentUser.FilterTypePairs = new Dictionary<string, string>();
                    }
                    var filtertype = CurrentTableState.CurrentDocument?.Response.FilterType;
                    if (filtertype != null)
                    {
                        var exists = userService.CurrentUser.FilterTypePairs.ContainsKey(filtertype);
                        if (exists)
                        {
                            userService.CurrentUser.FilterTypePairs[filtertype] = audience;
                        }
                        else
                        {
                            userService.CurrentUser.FilterTypePairs.Add(filtertype, audience);
                        }
                    }
                    if (audiencePresent)
                    {
                        SaveAudienceDictionary();
                    }
                    PreviousSelectedRevisionNoticeIndex = -1;
                }
            }
            RevealAudienceCategories = 0.0;
            ShowAudienceCategories = false;
            AudienceSearchText = String.Empty;
            IsPickerEnabled = true;
        }

        /// <summary>
        /// Serialises the in-memory filter map into the user's JSON field and saves the profile;
        /// LoadAudienceAsync parses this JSON back while the map is empty.
        /// </summary>
        private void SaveAudienceDictionary()
        {
            userService.CurrentUser.FilterTypePairsJSON = JsonConvert.SerializeObject(userService.CurrentUser.FilterTypePairs);
            userService.UpdateProfile(userService.CurrentUser);
        }

        /// <summary>
        /// For documents other than CrewNet ones, and only when audiences are loaded, this first
        /// restores the user's filter map from JSON if the map is still empty, so changes already
        /// in memory take precedence. It then selects the audience saved for the document's filter
        /// type if that key is still in Audiences, and the supplied default otherwise. Every path
        /// passes doEffectivity false, so nothing is pushed to the page or saved.
        /// </summary>
        public async Task LoadAudienceAsync(IDocument document, string defaultAudience)
        {
            loggerFacade?.Log($"Loading Audience", Category.Info, Priority.Medium);
            if ((document is CrewNetDocument) == false && this.Audiences.Count() > 0)
            {
                if (userService.CurrentUser.FilterTypePairs == null)
                {
                    userService.CurrentUser.FilterTypePairs = new Dictionary<string, string>();
                }
                if (!string.IsNullOrEmpty(userService.CurrentUser.FilterTypePairsJSON))
                {
                    if (userService.CurrentUser.FilterTypePairs.Count == 0)
                    {
                        userService.CurrentUser.FilterTypePairs = JsonConvert.DeserializeObject<Dictionary<string, string>>(userService.CurrentUser.FilterTypePairsJSON);
                    }
                }
                var savedAudience = userService.CurrentUser.FilterTypePairs.ContainsKey(document.Response.FilterType);
                if (savedAudience && this.Audiences.ContainsKey(userService.CurrentUser.FilterTypePairs[document.Response.FilterType]))
                {
                    loggerFacade?.LogWithExtra("Selected Audience",
                        new Dictionary<string, string> { { "Audience", userService.CurrentUser.FilterTypePairs[document.Response.FilterType] } }, Category.Debug, Priority.Low);
                    await SelectAudienceAsync(userService.CurrentUser.FilterTypePairs[document.Response.FilterType], doEffectivity: false);
                }
                else
                {
                    loggerFacade?.LogWithExtra("Selected Audience",
                        new Dictionary<string, string> { { "Audience", defaultAudience } }, Category.Debug, Priority.Low);

                    await SelectAudienceAsync(defaultAudience, doEffectivity: false);
                }
            }
            else
            {
                await SelectAudienceAsync(defaultAudience, doEffectivity: false);
            }
        }

        /// <summary>
        /// Skips branding and CrewNet documents and uses the tab's SelectedFilter as the fallback
        /// audience. Any exception, including the missing-document one from SelectAudienceAsync, is
        /// logged and not rethrown.
        /// </summary>
        public async Task LoadAudienceAsync(Tab tab)
        {
            try
            {
                var document = tab.CurrentPosition.GetDocument();
                if (!document.IsBranding() && !document.IsCrewNet())
                {
                    await LoadAudienceAsync(document, tab.SelectedFilter);
                }
            }
            catch (Exception ex)
            {
                loggerFacade.LogException(ex, "Unable to load audience");
            }
        }
        #endregion ==================== AUDIENCE Logic ====================

        /// <summary>
        /// The state save is posted to the main thread and not awaited, so downloads are cancelled
        /// and App.IsSleeping is set before the save has finished.
        /// </summary>
        private void HandleOnSleep()
        {
            loggerFacade.Log("HandleOnSleep cancelDownloads", Category.Info, Priority.Medium);
            Device.BeginInvokeOnMainThread(async () =>
            {
                await SaveCurrentPageStateBeforeSleep();
            });
            docunetUpdateService.CancelAllDownloads(true);
            appService.CloseOnGrefCount();
            App.IsSleeping = true;
        }

        /// <summary>
        /// Runs only when there is an active tab and the web view has a source. It asks the page
        /// for its state JSON, stores the raw JSON on the tab's current position, and, when the
        /// state names a top page, also stores that file and its page number, then persists both
        /// the history and the tab. Every path that does not save ends with the "Failed to save
        /// state" warning, and exceptions are logged.
        /// </summary>
        public async Task SaveCurrentPageStateBeforeSleep()
        {
            try
            {
                if (positionService?.CurrentActiveTab != null)
                {

                    if (CurrentWebView?.Source != null)
                    {
                        String returnedState = null;
                        if (javascriptControllerService != null)
                        {
                            var state = await javascriptControllerService.SaveState();
                            returnedState = state;
                        }
                        if (returnedState != null)
                        {
                            var newState = JsonConvert.DeserializeObject<SaveState>(returnedState);
                            var tabHistory = positionService?.CurrentActiveTab?.CurrentPosition;
                            if (tabHistory != null)
                            {
                                // The raw state is kept even when the parsed state names no top
                                // page, so only the file and page index depend on TopPage.
                                tabHistory.State = returnedState;
                                if (newState != null && tabHistory != null)
                                {
                                    if (!string.IsNullOrEmpty(newState.TopPage))
                                    {
                                        tabHistory.Filename = newState.TopPage;
                                        tabHistory.PageIndex = newState.TopPageNumber;
                                    }
                                }
                                loggerFacade.Log($"Writing save state on sleep", Category.Info, Priority.Medium);
                                persistenceService.UpdateRecord<TabHistory>(tabHistory as TabHistory);
                                persistenceService.UpdateRecord<Tab>( positionService.CurrentActiveTab);
                                loggerFacade.Log($"Saved state on sleep", Category.Info, Priority.Medium);
                                return;
                            }
                            loggerFacade.Log($"No location to save state", Category.Warn, Priority.Medium);
                        }
                    }
                }
                loggerFacade.Log($"Failed to save state", Category.Warn, Priority.Medium);
            }
            catch (Exception ex)
            {
                loggerFacade.LogException(ex, "Error saving state on sleep");
            }
        }

        /// <summary>
        /// Captures the page state for the location being left. When the previous location's tab is
        /// still the active tab, the state goes to that tab's PreviousLocation; when it came from
        /// another tab, it goes to that tab's CurrentPosition. The active tab is persisted in both
        /// cases. There is no try/catch here, so failures reach the caller.
        /// </summary>
        public async Task SaveCurrentPageStateBeforeNavigation()
        {
            if (positionService.CurrentActiveTab != null &&
                CurrentWebView.Source != null &&
                positionService.PreviousLocation.Tab != null
            )
            {
                String returnedState;
                returnedState = await javascriptControllerService.SaveState();
                if (returnedState != null)
                {
                    var newState = JsonConvert.DeserializeObject<SaveState>(returnedState);
                    TabHistory tabHistory;
                    if (positionService.CurrentActiveTab == positionService.PreviousLocation.Tab)
                    {
                        tabHistory = positionService?.PreviousLocation?.Tab?.PreviousLocation as TabHistory;
                    } else
                    {
                        tabHistory = positionService?.PreviousLocation?.Tab?.CurrentPosition as TabHistory;
                    }
                    if (tabHistory != null)
                    {
                        tabHistory.State = returnedState;
                        if (newState != null && tabHistory != null)
                        {
                            if (!string.IsNullOrEmpty(newState.TopPage))
                            {
                                tabHistory.Filename = newState.TopPage;
                                tabHistory.PageIndex = newState.TopPageNumber;
                            }
                        }
                        persistenceService.UpdateRecord<TabHistory>(tabHistory);
                        persistenceService.UpdateRecord<Tab>(positionService.CurrentActiveTab);
                    }
                }
            }
        }


        /// <summary>
        /// Maps the master page type to the flags: an UpdatesPage gives the "Updates" detail tag
        /// and every other page gives "Webview". Setting IsUpdatesActive also runs its service and
        /// reporting side effects.
        /// </summary>
        private void UpdateSelectedControl(Page page)
        {
            var tag = page is UpdatesPage ? "Updates" : "Webview";
            IsTableContentsActive = page is DocumentLibraryPage;
            IsSearchActive = page is SearchPage;
            IsAnnotationsActive = page is AnnotationsPage;
            IsUpdatesActive = page is UpdatesPage;
            IsSettingsActive = page is SettingsPage;
            UpdateDetail(tag);
        }
        /// <summary>
        /// "ManageProfiles" only sets its own flag and leaves CurrentDetailView alone, so the
        /// history and installs flags still follow the view underneath. While an updates, installs
        /// or history view is active, the margins are published as false for both top and bottom;
        /// otherwise they follow the top and bottom pins.
        /// </summary>
        private void UpdateDetail(string detail)
        {
            loggerFacade.LogWithExtra("Updating Detail page",
                new Dictionary<string, string> { { "detail", detail } }, Category.Info, Priority.Medium);

            if (!"ManageProfiles".Equals(detail))
            {
                CurrentDetailView = detail;
            }

            IsUpdateHistoryActive = "UpdateHistory".Equals(CurrentDetailView);
            IsInstallsActive = "ViewInstalls".Equals(CurrentDetailView);
            IsManageProfilesActive = "ManageProfiles".Equals(detail);


            var showScrim = !IsUpdatesActive && !IsInstallsActive && !IsUpdateHistoryActive;
            if (!layoutService.DocunetConfiguration.LeftPinned)
            {
                PreviouslyUnpinned = true;
            }

            var showpin = IsUpdatesActive || IsInstallsActive || IsUpdateHistoryActive || layoutService.DocunetConfiguration.LeftPinned;

            // Shows the left pane without a pin only when not in portrait and either an
            // updates-type view is active or the pane is pinned.
            if (showpin && App.Orientation != DisplayOrientation.Portrait)
            {
                eventAggregator.GetEvent<ShowLeftPaneNoPinEvent>().Publish(showpin);
            }

            WebViewMarginsEventArgs margins = new WebViewMarginsEventArgs(showScrim, showScrim);

            if (!IsUpdatesActive && !IsInstallsActive && !IsUpdateHistoryActive)
            {
                margins = new WebViewMarginsEventArgs(layoutService.DocunetConfiguration.TopPinned, layoutService.DocunetConfiguration.BottomPinned);
            }
            eventAggregator.GetEvent<WebViewMarginsEvent>().Publish(margins);

            layoutService.NotifyPinIsVisible();
            // Refreshes the update listings and starts mandatory read-and-sign downloads only
            // while no download or install is already running.
            if (IsUpdatesActive || IsInstallsActive)
            {
                if (!docunetUpdateService.DownloadingUpdates && !docunetUpdateService.InstallingUpdates)
                {
                    docunetUpdateService.DisplayReleventUpdates();
                    docunetUpdateService.TriggerMandatoryReadAndSignDownloads();
                }
            }
        }

        /// <summary>
        /// Returns the tab with the latest LastActive, or null when there are no tabs. Because
        /// OrderByDescending is stable, tied tabs resolve to the one earlier in the list.
        /// </summary>
        public Tab ResetTabs()
        {
            return tabService.Tabs
                .OrderByDescending(t => t.LastActive)
                .FirstOrDefault();
        }

        public void RaisePropertyChangedOnPin()
        {
            layoutService.NotifyPinIsVisible();
        }

        /// <summary>
        /// Each tab compares itself with the current active tab to update its own active state.
        /// </summary>
        public void NotifyActiveTab()
        {
            foreach (Tab t in tabService.Tabs)
            {
                t.NotifyActive(positionService.CurrentActiveTab);
            }
        }

        /// <summary>
        /// Runs the search on the main thread without waiting, so the event handler returns before
        /// the search finishes.
        /// </summary>
        private void HandlePerformSearch()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                await PerformSearch();
            });
        }

        /// <summary>
        /// A night mode change reloads the notice tabs, which also sets NoticeSelectedIndex back to
        /// 0.
        /// </summary>
        private void TabButtonToggleNightMode(bool obj)
        {
            UpdateNoticesAndRevisions();
        }

        /// <summary>
        /// Doubles every double quote so the value can sit inside the double-quoted strings of the
        /// queries below; for example, a"b becomes a""b. A null value stays null.
        /// </summary>
        private static string EscapeSqlValue(string value)
        {
            return value?.Replace("\"", "\"\"");
        }

        #region ==================== Notice and Revisions Update ====================

        /// <summary>
        /// Returns at once when no document is tracked. Otherwise it reloads every tab_list row
        /// from the manual's database, goes back to the document view, and publishes the rows, or
        /// an empty list when the query returned null.
        /// </summary>
        public void UpdateNoticesAndRevisions()
        {
            if (!CurrentTableState.HasDocument)
            {
                return; // Nothing to do here, no current table state
            }

            var document = CurrentTableState.CurrentDocument;
            var response = document.Response;
            var path = storageService.GetAbsolutePathOfManualSqLite(response.Code, response.RevisionId);

            using (var connection = new SQLiteConnection(path, nameof(UpdateNoticesAndRevisions)))
            {
                NoticeTabs = connection.Query<TabList>("select * from tab_list;");
            }
            NoticeSelectedIndex = 0;
            eventAggregator.GetEvent<TabDataUpdatedEvent>().Publish(NoticeTabs ?? new List<TabList>());
        }

        /// <summary>
        /// Switches the table between the document sections and a notice tab chosen by label. Any
        /// failure, including a missing active tab, is logged and not rethrown.
        /// </summary>
        public void HandleNoticesAndRevisions(string label = "Document")
        {
            loggerFacade?.LogWithExtra("Selected notice",
                new Dictionary<string, string> { { "label", label } }, Category.Debug, Priority.Low);

            try
            {
                GlobalNoticeLabel = label;
                // Record for the tab the current active notices and revision group
                positionService.CurrentActiveTab.RevisionsAndNoticesLabel = label;
                if (label == "Document")
                {
                    // We want to show the document, so update the table with the current active document
                    NoticeSelectedIndex = 0;
                    // Rebuilds the section table only when the tracked document matches the active
                    // tab's current document on both code and revision.
                    if (CurrentTableState.CurrentDocument.Response?.Code == positionService.CurrentActiveTab.CurrentPosition.GetDocument()?.Response?.Code &&
                        CurrentTableState.CurrentDocument.Response?.RevisionId == positionService.CurrentActiveTab.CurrentPosition.GetDocument()?.Response?.RevisionId)
                    {
                        var pos = positionService.CurrentActiveTab.CurrentPosition;
                        // Passes the position's own anchor, so UpdateAnchor finds no difference,
                        // writes nothing, and only returns the history entry.
                        pos = UpdateAnchor(pos.Anchor);
                        UpdateSectionsTable(pos as TabHistory, showChildren: true);
                    }
                }
                else
                {
                    // We must be requesting a linked guide. 
                    // Update the tab so that it references the linked guide until we go back
                    NoticeSelectedIndex = 1;
                    // Index 1 is set before the lookup. An unknown label resets it to 0 and
                    // returns early, which also skips the audience load and the show flags.
                    var targetTab = NoticeTabs.FirstOrDefault(c => c.Label == label);
                    if (targetTab == null)
                    {
                        // reset the tab
                        NoticeSelectedIndex = 0;
                        return;
                    }

                    var document = CurrentTableState.CurrentDocument;
                    var response = document.Response;
                    var path = storageService.GetAbsolutePathOfManualSqLite(response.Code, response.RevisionId);

                    IList<TabData> data;
                    using (var connection = new SQLiteConnection(path, nameof(HandleNoticesAndRevisions)))
                    {
                        // Loads the chosen tab's rows in tab_seq order and leaves out rows with
                        // empty text.
                        data = connection.Query<TabData>("select * from tab_data where tab_data.tab_code == \"" + EscapeSqlValue(targetTab.Code) + "\" and tab_data.tab_text != \"\" order by tab_data.tab_seq;");
                    }
                    TableSections = data == null ? new ObservableRangeCollection<IGroupItem>() : new ObservableRangeCollection<IGroupItem>(data);
                    if (positionService.CurrentActiveTab?.TabData != null)
                    {
                        var currentItem = TableSections.ToList().FirstOrDefault(td => ((TabData)td).LinkId == positionService.CurrentActiveTab?.TabData.LinkId);

                        if (currentItem != null)
                        {
                            // After a 100 ms delay, this looks up the row's index again, because
                            // TableSections may have been replaced in the meantime. If the row is
                            // gone, nothing is marked active, but the event is still raised.
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                await Task.Delay(100);
                                int index = TableSections.ToList().IndexOf(currentItem);
                                if (index >= 0)
                                {
                                    ((TabData)TableSections[index]).Active = true;
                                }
                                OnShowSectionOnTOC?.Invoke(this, new ShowSectionArgs(currentItem as TabData));
                            });
                        }
                    }
                }
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await LoadAudienceAsync(positionService.CurrentActiveTab);
                });
                // The two flags are always set as opposites of each other.
                ShowDocuments = NoticeSelectedIndex > 0;
                ShowNotices = NoticeSelectedIndex <= 0;
            }
            catch (Exception ex)
            {
                loggerFacade?.LogException(ex, "Selected notice");
            }
        }
        #endregion ==================== Notice and Revisions Update ====================

        #region ==================== Section Table Logic ====================
        /// <summary>
        /// Tracks the page's document first; a changed document reloads the notice tabs, which
        /// resets NoticeSelectedIndex to 0. It then looks up the toc_section row for the page
        /// anchor. A found row becomes the current section and sets the list that is shown; a
        /// missing row leaves the current section as it was. The active-row marking by anchor runs
        /// last.
        /// </summary>
        public void UpdateSectionsTable(TabHistory page, bool showChildren = true)
        {
            var anchor = page.Anchor;
            loggerFacade.LogWithExtra("Updating Table Section", new Dictionary<string, string> { { "anchor", anchor } }, Category.Info, Priority.Low);
            var document = page.GetDocument();
            if (CurrentTableState.SetDocument(document))
            {
                // The Document has changed, update the title
                UpdateNoticesAndRevisions();
            }
            IList<TableContentSection> anchors;
            var response = page.GetDocument().Response;
            using (var connection = new SQLiteConnection(
                                 storageService.GetAbsolutePathOfManualSqLite(response.Code, response.RevisionId),
                                nameof(UpdateSectionsTable)))
            {
                anchors = connection.Query<TableContentSection>(
                    "select * from toc_section where toc_section.anchor is \"" + EscapeSqlValue(anchor) + "\" limit 1;");
            }
            // Only the first matching row is used, because the query is limited to one.
            if (anchors != null && anchors.Any()) // if the anchor is not found, leave it be.
            {
                var section = anchors[0];
                // From here the anchor used for marking the active row is the value stored in the
                // database.
                anchor = section.Anchor;

                if (section.HasChildren)
                {
                    CurrentTableState.CurrentSection = section;
                }
                else if (section != null)
                {
                    CurrentTableState.CurrentSection = section;
                }
                else
                {
                    using (var connection = new SQLiteConnection(
                        storageService.GetAbsolutePathOfManualSqLite(response.Code, response.RevisionId),
                        nameof(UpdateSectionsTable)))
                    {
                        var parents = connection.Query<TableContentSection>(
                            "select * from toc_section where toc_section.anchor is \"" + EscapeSqlValue(section.Parent) + "\" limit 1;");
                        if (parents.Any())
                        {
                            CurrentTableState.CurrentSection = parents[0];
                        }
                    }
                }
                // While a notice tab is showing, this returns before the list is rebuilt or the
                // active row is marked.
                if (NoticeSelectedIndex != 0) // No updates required if showing Revisions or Notices
                {
                    return;
                }
                DisplayDocumentSectionsOnTable(showChildren);
                // Counts how many loaded rows sort before the found section.
                var sortPos = TableSections.Select(item => item).Where(item => ((TableContentSection)item).SortKey < section.SortKey).Count();

                // After a 100 ms delay on the main thread, brings the section into view and
                // restores the tab's saved list scroll offset, or 0 when there is none.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await Task.Delay(100);
                    OnShowSectionOnTOC?.Invoke(this, new ShowSectionArgs(section));
                    eventAggregator.GetEvent<ScrollTableSectionEvent>().Publish(positionService.CurrentActiveTab?.ScrollY ?? 0);
                });
            }
            else
            {
                DisplayDocumentSectionsOnTable(showChildren);
            }
            UpdateActivity(anchor);
        }



        /// <summary>
        /// Loads the top-level rows, those without a parent, in sort_key order, and tags each with
        /// the document code and revision. Each row's parent title is looked up, with "Go Back"
        /// used when no parent is found. The list is replaced only when an update is available or
        /// TableDataChanged reports a difference.
        /// </summary>
        public void DisplayRootDocumentSectionsOnTable(bool displayChildren = false)
        {
            var document = CurrentTableState.CurrentDocument;
            var response = document.Response;
            var path = storageService.GetAbsolutePathOfManualSqLite(response.Code, response.RevisionId);

            IList<TableContentSection> sections;
            using (var connection = new SQLiteConnection(path, nameof(DisplayRootDocumentSectionsOnTable)))
            {
                sections = connection.Query<TableContentSection>("select * from toc_section where toc_section.parent is null order by toc_section.sort_key");
                if (sections != null)
                {
                    foreach (var section in sections)
                    {
                        section.DocumentCode = document.Code;
                        section.DocumentRevision = document.RevisionId;
                        var parentSections = connection.Query<TableContentSection>(
                            "select * from toc_section where toc_section.anchor is \"" + EscapeSqlValue(section.Parent) + "\"");
                        if (parentSections != null && parentSections.Count > 0)
                        {
                            section.ParentTitle = parentSections[0].Title;
                        }
                        else
                        {
                            section.ParentTitle = "Go Back";
                        }
                    }
                }
            }
            var update = document.IsUpdateAvailable;
            if (update || this.TableDataChanged(sections))
            {
                TableSections = sections == null ? new ObservableRangeCollection<IGroupItem>() : new ObservableRangeCollection<IGroupItem>(sections);
                CurrentTableState.CurrentDocument.NotifyUpdateAvailable();
            }
        }
        /// <summary>
        /// Picks one of three lists. It shows the current section's children when displayChildren
        /// is set and the section has children, its siblings when it has a parent, and the
        /// top-level rows otherwise. For example, a childless section "A.2" under "A" shows all of
        /// A's children, each headed by A's title. Each row also gets the document code and
        /// revision and the current text-size scale.
        /// </summary>
        public void DisplayDocumentSectionsOnTable(bool displayChildren = false)
        {
            var document = CurrentTableState.CurrentDocument;
            var response = document.Response;
            var path = storageService.GetAbsolutePathOfManualSqLite(response.Code, response.RevisionId);

            IList<TableContentSection> sections;
            using (var connection = new SQLiteConnection(
                                 path,
                                 nameof(DisplayDocumentSectionsOnTable)))
            {
                TableContentSection parentSection = null;
                if (displayChildren && CurrentTableState.SectionHasChildren)
                {
                    parentSection = CurrentTableState.CurrentSection;

                    sections = connection.Query<TableContentSection>(
                        "select * from toc_section where toc_section.parent is \"" + EscapeSqlValue(CurrentTableState.CurrentSection.Anchor) + "\" order by toc_section.sort_key");
                }
                else if (CurrentTableState.HasParentForSection)
                {
                    // Expects the parent anchor to have a row in toc_section, because First needs
                    // at least one result.
                    parentSection = connection.Query<TableContentSection>(
                        "select * from toc_section where toc_section.anchor is \"" + EscapeSqlValue(CurrentTableState.CurrentSection.Parent) + "\"")
                        .First();

                    sections = connection.Query<TableContentSection>(
                        "select * from toc_section where toc_section.parent is \"" + EscapeSqlValue(CurrentTableState.CurrentSection.Parent) + "\" order by toc_section.sort_key");
                }
                else
                {
                    sections = connection.Query<TableContentSection>("select * from toc_section where toc_section.parent is null order by toc_section.sort_key");
                }

                if (sections != null)
                {
                    foreach (var section in sections)
                    {
                        section.DocumentCode = document.Code;
                        section.DocumentRevision = document.RevisionId;
                        if (parentSection != null)
                        {
                            section.ParentTitle = parentSection.Title;
                        }
                        else
                        {
                            // "Go Back" is used as the heading when there is no parent section.
                            section.ParentTitle = "Go Back";
                        }
                        section.NotifyScaleFactor(layoutService.DocunetConfiguration.TextSize);
                    }
                }
            }
            var update = document.IsUpdateAvailable;
            // Keeping the existing collection when nothing differs avoids raising a TableSections
            // change for identical data.
            if (update || this.TableDataChanged(sections))
            {
                TableSections = sections == null ? new ObservableRangeCollection<IGroupItem>() : new ObservableRangeCollection<IGroupItem>(sections);
                CurrentTableState.CurrentDocument.NotifyUpdateAvailable();
            }
        }


        /// <summary>
        /// Has each section row update its Active flag for the anchor, then logs each active row
        /// and raises OnShowSectionOnTOC for it. Rows that are not TableContentSection, such as
        /// notice TabData rows, are skipped.
        /// </summary>
        public void UpdateActivity(string anchor)
        {
            if (TableSections == null)
            {
                return;
            }
            foreach (var section in TableSections)
            {
                var item = section as TableContentSection;
                if (item != null)
                {
                    item?.NotifyAnchor(anchor);
                    if (item.Active)
                    {
                        loggerFacade.LogWithExtra("Active Section"
                            , new Dictionary<string, string> { { "anchor", item.Anchor }, { "filename", item.FileName }, { "title", item.Title } }, Category.Info, Priority.Medium);
                        OnShowSectionOnTOC?.Invoke(this, new ShowSectionArgs(item));
                    }
                }
            }
        }

        /// <summary>
        /// Records the list scroll offset per tab; UpdateSectionsTable publishes it again after a
        /// section is shown.
        /// </summary>
        public void TableSectionsScrolled(double scrollY)
        {
            if (positionService.CurrentActiveTab != null)
            {
                positionService.CurrentActiveTab.ScrollY = scrollY;
            }
        }

        /// <summary>
        /// Treats the data as unchanged only when both lists exist, the current one is non-empty
        /// with the same count, and its first row is a TableContentSection whose anchor, title,
        /// code and revision all equal those of the new first row. Only the first row is compared.
        /// A null list, an empty current list, a different count, or a TabData first row all count
        /// as changed.
        /// </summary>
        private bool TableDataChanged(IList<TableContentSection> sections)
        {
            var changed = true;
            if (TableSections != null &&
                sections != null) 
                if (TableSections.Count > 0 &&
                    TableSections.Count == sections.Count)
                if (TableSections[0] is TableContentSection tabData)
                    return tabData.Anchor != sections[0].Anchor ||
                           tabData.TableTitle != sections[0].TableTitle ||
                           tabData.DocumentCode != sections[0].DocumentCode ||
                           tabData.DocumentRevision != sections[0].DocumentRevision;
            return changed;
        }

        #endregion ==================== Section Table Logic ====================

        #region === Search Logic ===
        /// <summary>
        /// Returns at once when SearchResults is null. The current selection is cleared and the
        /// clearing published before the run. With a document, either passed in or taken from the
        /// active tab's position, the search is run, logged, flattened and checked for any hits. If
        /// the earlier selection is still among the new results, it is reselected and centred.
        /// SearchInProgress is always cleared in the finally block.
        /// </summary>
        public async Task PerformSearch(IDocument currentDocument = null)
        {
            if (SearchResults == null)
            {
                return;
            }
            var previousSelectedSearch = SearchResults.SelectedTableItem;
            SearchResults.SelectedTableItem = null;
            eventAggregator.GetEvent<UpdateSearchColorEvent>().Publish(SearchResults.SelectedTableItem);
            try
            {
                SearchInProgress = true;
                ShowSearchLocation = false;
                SearchResults.DocumentSearchString = DocumentSearchString;
                SearchResults.SelectedFilter = SelectedFilter;
                SearchResults.ExactPhrase = ExactPhrase;
                SearchResults.TitlesOnly = TitlesOnly;

                if (currentDocument == null)
                {
                    currentDocument = positionService.CurrentActiveTab?.CurrentPosition?.GetDocument();
                }

                // With no document available, the previous result data stays in place.
                if (currentDocument != null)
                {
                    SearchResults.SearchResultsData = await searchService.PerformSearchAsync(currentDocument, DocumentSearchString, SelectedFilter, ExactPhrase, TitlesOnly);

                    await LogSearchAction(currentDocument, DocumentSearchString, SelectedFilter, ExactPhrase, TitlesOnly);


                    await SearchResults.FlattenSearchResultsData();
                    UpdateSearchLocation(SearchResults.SearchResultsData);
                    var previousExisted = CheckIfSearchExists(previousSelectedSearch);
                    if (previousExisted != null)
                    {
                        // Reselects in the active tab with restore set, so the tab's saved page
                        // state is applied again.
                        await SearchItemSelected(previousSelectedSearch, positionService.CurrentActiveTab, true);
                        eventAggregator.GetEvent<CentreSearchResultEvent>().Publish(SearchResults.GetSelectedItemIndex);
                    }
                }
            }
            catch (Exception e)
            {
                loggerFacade.LogException(e, "Exception on returning search results");
            }
            finally
            {
                SearchInProgress = false;
            }
        }
        /// <summary>
        /// Returns the first flattened result that Equals the given one, or null for a null input
        /// or no match.
        /// </summary>
        MarshalledSearchResult CheckIfSearchExists(MarshalledSearchResult existingResult)
        {
            if (existingResult != null)
            {
                foreach (MarshalledSearchResult msr in SearchResults.FlattenedSearchResultsData)
                {
                    if (existingResult.Equals(msr))
                    {
                        return msr;
                    }

                }
            }
            return null;
        }
        /// <summary>
        /// Only ever sets the flag to true, at the first non-empty group; PerformSearch clears it
        /// before each run.
        /// </summary>
        void UpdateSearchLocation(IList<CollapsibleGroup<IDocument, MarshalledSearchResult>> resultData)
        {
            foreach (var group in resultData)
            {
                if (group.Count > 0)
                {
                    ShowSearchLocation = true;
                    return;
                }
            }
        }

        #endregion

        public void UpdateSearchActivity(MarshalledSearchResult result)
        {
        
        }

        /// <summary>
        /// Writes the anchor to the active tab's current history and persists it only when the
        /// stored anchor is non-null and differs from the new one; a null stored anchor stays null.
        /// It returns the history entry either way.
        /// </summary>
        TabHistory UpdateAnchor(string anchor)
        {
            var history = positionService.CurrentActiveTab.CurrentPosition as TabHistory;
            if (history.Anchor?.Equals(anchor) == false)
            {
                loggerFacade.LogWithExtra("Updating History", new Dictionary<string, string> { { "anchor", anchor } }, Category.Info, Priority.Low);
                history.Anchor = anchor;
                persistenceService.UpdateRecord<TabHistory>(history);
            }
            return history;
        }

        /// <summary>
        /// Notifications are sent only when a selection was actually cleared. SearchResults is
        /// expected to be non-null.
        /// </summary>
        public void ClearSelectedSearch()
        {
            var hasActiveSelection = SearchResults.SelectedTableItem != null;
            SearchResults.SelectedTableItem = null;
            if (hasActiveSelection)
            {
                NotifySearchActive();
                UpdateSearchActivity(null);
            }
        }

        /// <summary>
        /// Raises IsSearchActive without changing it, so that bound views re-read it after the
        /// selection changes.
        /// </summary>
        private void NotifySearchActive()
        {
            RaisePropertyChanged(nameof(IsSearchActive));
        }

        #region === Highlight Page ===

        /// <summary>
        /// Recreating the token source under a fixed key lets a newer highlight request cancel one
        /// still running. The method looks up the page by sequence, expands its reference data,
        /// reads the HTML, and writes a highlighted copy. A non-empty highlight displays the copy;
        /// for example, "ch3.html" becomes "ch3_search.html". An empty highlight displays the
        /// original file. Navigation does not add history. A cancelled run returns whatever
        /// displayed held, which stays false unless navigation finished.
        /// </summary>
        public async Task<bool> HighlightPageWithSearchData(IDocument document, long pageSequence, string anchor, string searchPhrase, bool exactPhrase, string state = "")
        {
            var tokenSource = tokenService.CancelAndRecreateTokenSource("HighlightPageWithSearchData");
            bool displayed = false;
            try
            {
                loggerFacade.LogWithExtra("Highlighting search in page",
                    new Dictionary<string, string>
                    {
                            { "document", document.ToString() },
                            { "anchor", anchor },
                            { "pageSequence", pageSequence.ToString() },
                            { "searchPhrase", searchPhrase },
                            { "exactMatch", exactPhrase.ToString() }
                    }
                    , Category.Info, Priority.Medium);
                var pageTable = docunetManualService.GetPageFromIndex(document, pageSequence);
                if (pageTable == null)
                {
                    loggerFacade.Log("No page table found", Category.Warn, Priority.High);
                    return false;
                }

                await dataExpansionService.ExpandReferenceDataAsync(document, pageTable.FileName, tokenSource.Token);

                var page = await docunetManualService.GetPageFromDocumentAsync(document.Response, pageTable.FileName, tokenSource.Token);
                var data = await page.ReadAllTextAsync();
                loggerFacade.Log("Highlighting search in page", Category.Info, Priority.Medium);
                var highlight = searchService.HighlightSearchText(data, document, searchPhrase, exactPhrase, pageSequence);
                string fileToDisplay;
                if (string.IsNullOrEmpty(highlight))
                {
                    loggerFacade.Log("No html returned from highlighSearchText", Category.Info, Priority.Medium);
                    fileToDisplay = pageTable.FileName;
                }
                else
                {
                    fileToDisplay = pageTable.FileName.Replace(".html", "_search.html");
                }

                await docunetManualService.WriteHighlightPageForDocumentAsync(document.Response, pageTable.FileName, highlight, tokenSource.Token);
                ToggleMaximizeOnScroll = DocunetWebViewService.ToggleMax.False;
                loggerFacade.Log("Asking PositionService to show page", Category.Info, Priority.Medium);
                // The section table is updated from the active tab's position before the
                // highlighted page is requested.
                UpdateSectionsTable(positionService.CurrentActiveTab.CurrentPosition as TabHistory);
                displayed = await positionService.UserFollowsLinkDoNotCreateHistory(document, fileToDisplay, anchor, "");
                if (!displayed)
                {
                    loggerFacade.Log("Page failed to display", Category.Warn, Priority.Medium);
                }
                var currentTabHistory = positionService.CurrentActiveTab.CurrentPosition;
                PageIndex = pageSequence;
                PageCount = currentTabHistory.PageCount;
                // For example, page sequence 4 with PageCount 5 gives HasNextPage false, because 4
                // is not less than 4, and HasPreviousPage true.
                HasNextPage = pageSequence < currentTabHistory.PageCount - 1;
                HasPreviousPage = pageSequence != 0;
                DisplayPageInformation = currentTabHistory.GetDocument().IsPdf;
                RaisePropertyChanged(nameof(PageCountLabel));
                eventAggregator.GetEvent<HighlightThumbnailEvent>().Publish();
            }
            catch (OperationCanceledException) { /* Always ignore cancellation*/}
            catch (Exception ex)
            {
                displayed = false;
                loggerFacade.LogException(ex, "Failed to display Search Result");
            }
            return displayed;
        }

        /// <summary>
        /// Returns false for a null result or a missing page. The Active flag moves from the old
        /// selection to the new one before any loading, so the list highlights at once. The page
        /// goes through the same highlight pipeline under its own token key. It returns true only
        /// when the position service actually followed the result.
        /// </summary>
        public async Task<bool> SearchItemSelected(MarshalledSearchResult searchResult, Tab tab = null, bool restore = true)
        {
            if (searchResult == null)
            {
                return false;
            }


            if (SearchResults.SelectedTableItem != null)
            {
                SearchResults.SelectedTableItem.Active = false;
            }
            SearchResults.SelectedTableItem = searchResult;
            searchResult.Active = true;

            // nameof yields "SelectedTableItem", which matches this class's pass-through property
            // of that name.
            RaisePropertyChanged(nameof(SearchResults.SelectedTableItem));
            RaisePropertyChanged(nameof(IsSearchActive));
            var tokenSource = tokenService.CancelAndRecreateTokenSource("SearchItemSelected");
            bool displayed = false;
            try
            {

                var pageTable = docunetManualService.GetPageFromIndex(searchResult.ReferencedDocument, searchResult.PageSequence);
                if (pageTable == null)
                {
                    return false;
                }
                await dataExpansionService.ExpandReferenceDataAsync(searchResult.ReferencedDocument, pageTable.FileName, tokenSource.Token);
                var page = await docunetManualService.GetPageFromDocumentAsync(searchResult.ReferencedDocument.Response, pageTable.FileName, tokenSource.Token);
                var data = await page.ReadAllTextAsync();
                var highlight = searchService.HighlightSearchText(data, searchResult, DocumentSearchString, ExactPhrase, searchResult.PageSequence);
                string fileToDisplay;
                if (string.IsNullOrEmpty(highlight))
                {
                    fileToDisplay = pageTable.FileName;
                }
                else
                {
                    fileToDisplay = pageTable.FileName.Replace(".html", "_search.html");
                }
                await docunetManualService.WriteHighlightPageForDocumentAsync(searchResult.ReferencedDocument.Response, pageTable.FileName, highlight, tokenSource.Token);
                var anchor = searchResult.TableOfContentsIdentifier;
                var pageSequence = searchResult.PageSequence;

                UpdateSearchActivity(searchResult);
                if (anchor != null)
                {
                    SearchResults.UpdateSearchSelectionToAnchor(anchor, pageSequence);
                }
                ToggleMaximizeOnScroll = DocunetWebViewService.ToggleMax.False;
                // Without a tab, or with restore off, no saved state is passed; otherwise the
                // tab's current saved page state is restored.
                string state = (tab == null) ? string.Empty : (restore) ? tab.CurrentPosition?.State : string.Empty;

                bool followed;
                // A null tab opens the result in a new tab; a given tab shows it in place.
                if (tab == null)
                {
                    followed = await positionService.UserFollowsSearchInNewTab(searchResult, fileToDisplay, pageTable.FileName, DocumentSearchString, ExactPhrase);
                }
                else
                {
                    followed = await positionService.UserFollowsSearch(searchResult, fileToDisplay, pageTable.FileName, DocumentSearchString, ExactPhrase, state);
                }
                if (followed)
                {
                    var currentTabHistory = positionService.CurrentActiveTab.CurrentPosition;
                    PageIndex = pageSequence;
                    PageCount = currentTabHistory.PageCount;
                    HasNextPage = pageSequence < currentTabHistory.PageCount - 1;
                    HasPreviousPage = pageSequence != 0;
                    DisplayPageInformation = currentTabHistory.GetDocument().IsPdf;
                    // As in HighlightPageWithSearchData: the table follows the shown page, which also sets its document.
                    UpdateSectionsTable(currentTabHistory as TabHistory);
                    SearchResults.SelectedTableItem = searchResult;
                    RaisePropertyChanged(nameof(PageCountLabel));
                    eventAggregator.GetEvent<HighlightThumbnailEvent>().Publish();
                    tabService.UpdateTabCurrentPageIndex(positionService.CurrentActiveTab, pageSequence);

                    ToggleMaximizeOnScroll = DocunetWebViewService.ToggleMax.False;
                    eventAggregator.GetEvent<HighlightAndScrollDocumentEvent>().Publish();
                    var by = positionService.CurrentActiveTab?.SelectedFilter ?? string.Empty;
                    await LoadAudienceAsync(currentTabHistory.GetDocument(),
                        by);
                    displayed = true;
                }
            }
            catch (OperationCanceledException) { /* Always ignore cancellation*/}
            catch (Exception ex)
            {
                displayed = false;
                loggerFacade.LogException(ex, "Failed to display Search Result");
            }
            return displayed;
        }
        /// <summary>
        /// A true return means this method already handled the selection, so the caller should not
        /// select again. A "more" row loads the next results and selects the row in the active tab.
        /// A "less" row only returns true. A plain result only updates search activity and returns
        /// false.
        /// </summary>
        public async Task<bool> HandleNextSearchSelectionAsync(MarshalledSearchResult selectedItem)
        {
            bool searchItemSelected = false;

            if (selectedItem.HasMore)
            {
                await HandleSearchMoreSelected(selectedItem);
                searchItemSelected = await SearchItemSelected(selectedItem, positionService.CurrentActiveTab, true);
            }
            else if (selectedItem.HasLess)
            {
                searchItemSelected = true;
            }
            else
            {
                UpdateSearchActivity(selectedItem);
            }
            return searchItemSelected;
        }

        #endregion === Highlight Page ===

        #region === Select More | Less ===

        /// <summary>
        /// Re-runs the search for one document with the criteria stored on SearchResults, not the
        /// live form, and passes the number of results already shown for that document. The
        /// returned group is merged in. Exceptions reach the caller, but SearchInProgress is always
        /// cleared.
        /// </summary>
        public async Task HandleSearchMoreSelected(MarshalledSearchResult result)
        {
            IDocument document = result.ReferencedDocument;

            try
            {
                SearchInProgress = true;
                int displayedCount = SearchResults.GetDisplayedCount(document);
                var groupResults = await searchService.SearchDocumentAsync(document, SearchResults.DocumentSearchString, SearchResults.SelectedFilter, SearchResults.ExactPhrase, SearchResults.TitlesOnly, displayedCount);
                SearchResults.UpdateGroupResults(document, groupResults);
            }
            finally
            {
                SearchInProgress = false;
            }
        }

        /// <summary>
        /// Same as the "more" path, but passes 0 in place of the displayed count before the group
        /// is replaced.
        /// </summary>
        public async Task HandleSearchLessSelected(MarshalledSearchResult result)
        {
            IDocument document = result.ReferencedDocument;

            try
            {
                SearchInProgress = true;
                var groupResults = await searchService.SearchDocumentAsync(document, SearchResults.DocumentSearchString, SearchResults.SelectedFilter, SearchResults.ExactPhrase, SearchResults.TitlesOnly, 0);
                SearchResults.UpdateGroupResults(document, groupResults);
            }
            finally
            {
                SearchInProgress = false;
            }
        }

        #endregion === Select More | Less ===

        #region === Search Highlight ===

        /// <summary>
        /// Ignored unless a result is selected. With an Id, the selection moves to that anchor, and
        /// when it stays in the same section with more results waiting, the next batch is loaded.
        /// Without an Id, the direction comes from comparing page sequences. For example, a
        /// selection on page 3 with an incoming page 5 picks the first result on page 5. An equal
        /// or lower page picks the last result on that page.
        /// </summary>
        public async Task SearchHighlight(SearchHighlight sh)
        {
            if (SearchResults == null || SearchResults.SelectedTableItem == null)
            {
                return;// We don't care if nothing is selected
            }
            if (sh.Id != null)
            {
                var updateResults = SearchResults.UpdateSearchSelectionToAnchor(sh.Id, sh.PageSequence);
                var sameSection = updateResults.sameItem;
                var moreResults = updateResults.moreResults;
                if (sameSection)
                {
                    if (moreResults)
                    {
                        await HandleNextSearchSelectionAsync(SearchResults.SelectedTableItem);
                    }
                    else
                    {
                        var result = SearchResults.SelectedTableItem;
                        UpdateSearchActivity(result);
                    }
                }
            }
            else
            {
                var isForward = sh.PageSequence > SearchResults.SelectedTableItem.PageSequence;
                MarshalledSearchResult searchResult;
                if (isForward)
                {
                    searchResult = SearchResults.GetFirstResultForSequence(sh.PageSequence);
                }
                else
                {
                    searchResult = SearchResults.GetLastResultForSequence(sh.PageSequence);
                }
                if (searchResult != null)
                {
                    bool searchItemSelected = false;
                    if (isForward)
                    {
                        searchItemSelected = await HandleNextSearchSelectionAsync(searchResult);
                    }
                    else
                    {
                        UpdateSearchActivity(searchResult);
                    }
                    // When the result was not already selected, SearchItemSelected is called
                    // without a tab, which opens the result in a new tab.
                    if (!searchItemSelected)
                    {
                        await SearchItemSelected(searchResult);
                    }
                }
            }
        }

        #endregion === Search Highlight ===
        #region === Dispose ===
        public void HideScrim()
        {
            eventAggregator.GetEvent<HideScrimEvent>().Publish();
        }

        /// <summary>
        /// Removes the ten event-aggregator subscriptions made in the constructor.
        /// </summary>
        public void Dispose()
        {
            eventAggregator.GetEvent<DocumentResetEvent>().Unsubscribe(HandleDocumentReset);
            eventAggregator.GetEvent<Dordetro.Core.Events.OnSleepEvent>().Unsubscribe(HandleOnSleep);
            eventAggregator.GetEvent<MasterPageTabEvent>().Unsubscribe(UpdateSelectedControl);
            eventAggregator.GetEvent<UpdateDetailEvent>().Unsubscribe(UpdateDetail);
            eventAggregator.GetEvent<HandleNightModeChangedEvent>().Unsubscribe(TabButtonToggleNightMode);
            eventAggregator.GetEvent<SplitModeChangedEvent>().Unsubscribe(HandleSplitModeChanged);
            eventAggregator.GetEvent<ToggleBottomPaneEvent>().Unsubscribe(HandleToggleBottomPane);
            eventAggregator.GetEvent<TableSectionsScrollEvent>().Unsubscribe(TableSectionsScrolled);
            eventAggregator.GetEvent<PerformSearchEvent>().Unsubscribe(HandlePerformSearch);
            eventAggregator.GetEvent<ToggleLeftPinEvent>().Unsubscribe(ToggleLeftPin);
        }

        #endregion === Dispose ===

        /// <summary>
        /// Values for ToggleMaximizeOnScroll; Default is the starting value, and this class only
        /// ever assigns False.
        /// </summary>
        public enum ToggleMax
        {
            True = 0,
            False = 1,
            Default = 2
        }
    }
}
