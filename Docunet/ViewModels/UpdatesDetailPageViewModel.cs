/*
 * Backs the updates detail page by mirroring the state and commands of the update, web-view and
 * manual services as bindable properties. It also turns the update service's lifecycle events into
 * one screen state: a busy message, an info message or the updates tree. The constructor wires the
 * service, aggregator, logger and connectivity subscriptions and may start an update check, and
 * Destroy removes the same subscriptions. All handlers share the connection state, and while it is
 * false a handler reapplies the disconnected layout instead of its own. Tapping an update history
 * entry shows its document, and holding one offers to open it in a new tab.
 */
using Docunet.Enumerations;
using Docunet.Events;
using Docunet.Events.Layout;
using Docunet.Model.AppData.Documents;
using Docunet.Model.Documents;
using Docunet.Services;
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Dordetro.Core.Services.Interfaces;
using Xamarin.Essentials;
using Xamarin.Forms;
using IAppService = Docunet.Services.IAppService;

namespace Docunet.ViewModels
{
    /// <summary>
    /// Implements IDestructible so Prism calls Destroy when the page is torn down, which is where
    /// the subscriptions made in the constructor are released.
    /// </summary>
    public class UpdatesDetailPageViewModel : ViewModelBase, IDestructible
    {
        public DelegateCommand ShowMasterCommand { get; set; }
        public DelegateCommand<DocumentUpdateHistory> UpdateHistorySelectedCommand { get; set; }
        public DelegateCommand<DocumentUpdateHistory> UpdateHistoryHeldCommand { get; set; }
        public DelegateCommand ClearLog { get; set; }
        public DelegateCommand ToggleDebugView { get; set; }
        public DelegateCommand<object> AttemptInstallCommand { get; set; }
        public DelegateCommand UpdateFilterCommand { get; set; }
        /// <summary>
        /// Pass-through to the update service, so the filter text lives there and this view model
        /// keeps no copy. A change made by the service reaches the view only if the service raises
        /// this name, which the property relay then forwards.
        /// </summary>
        public string UpdateFilter
        {
            get { return docunetUpdateService.UpdateFilter; }
            set { docunetUpdateService.UpdateFilter = value; }
        }

        /// <summary>
        /// Starts true so HUpdates returns the service's collection from construction on, which the
        /// empty-collection check in the constructor depends on. Only AttachToUpdatesService and
        /// DetachFromUpdateService change it.
        /// </summary>
        private bool attachedToUpdatesService = true;

        /// <summary>
        /// ShowUpdatesTreeView, ShowBusy, ShowInfo, InfoHeader, InfoBody and ShowProgressBar
        /// together describe the screen state. Each update-service lifecycle handler writes all
        /// six, and the ConnectionAvailable setter writes all but ShowProgressBar.
        /// </summary>
        private bool showUpdatesTreeView;
        public bool ShowUpdatesTreeView
        {
            get { return showUpdatesTreeView; }
            set { SetProperty<bool>(ref showUpdatesTreeView, value); }
        }

        private bool showBusy;
        public bool ShowBusy
        {
            get { return showBusy; }
            set { SetProperty<bool>(ref showBusy, value); }
        }
        private bool showInfo;
        public bool ShowInfo
        {
            get { return showInfo; }
            set { SetProperty<bool>(ref showInfo, value); }
        }

        private string infoHeader;
        public string InfoHeader
        {
            get { return infoHeader; }
            set { SetProperty<string>(ref infoHeader, value); }
        }

        private string infoBody;
        public string InfoBody
        {
            get { return infoBody; }
            set { SetProperty<string>(ref infoBody, value); }
        }

        private bool hasErrored;
        public bool HasErrored
        {
            get { return hasErrored; }
            set { SetProperty<bool>(ref hasErrored, value); }
        }

        private bool showProgressBar;
        public bool ShowProgressBar
        {
            get { return showProgressBar; }
            set { SetProperty<bool>(ref showProgressBar, value); }
        }

        /// <summary>
        /// Filled from MessageProgress while queued messages are sent; for example, progress 2 of 5
        /// sets CurrentMessageIndex to 2 and MessagesTotal to 5.
        /// </summary>
        private int messageTotal;
        public int MessagesTotal
        {
            get { return messageTotal; }
            set { SetProperty<int>(ref messageTotal, value); }
        }

        private int currentMessageIndex;
        public int CurrentMessageIndex
        {
            get { return currentMessageIndex; }
            set { SetProperty<int>(ref currentMessageIndex, value); }
        }

        /// <summary>
        /// Header and body pairs for the info panel. Each lifecycle handler writes one pair to
        /// InfoHeader and InfoBody, and the ConnectionAvailable setter writes the no-connection
        /// pair on every assignment.
        /// </summary>
        private const string NOCONNECTIONHEADER = "No Internet connection";
        private const string NOCONNECTIONBODY = "Please check your connection and then check for updates.";

        private const string ERRORHEADER = "Unable to get updates";
        private const string ERRORBODY = "Please check your connection and then try again.";

        private const string LOADINGHEADER = "Downloading updates";
        private const string LOADINGBODY = "Please wait while we check for available updates and new documents.";

        private const string DELETESHEADER = "Download updates";
        private const string DELETESBODY = "Please wait. Deletes are in progress.";

        private const string SEARCHNORESULTSHEADER = "Updates search";
        private const string SEARCHNORESULTSBODY = "No updates were found matching your query, please try again.";

        private const string SENDINGQUEUEDMESSAGEHEADER = "Sending update requests";
        private const string SENDINGQUEUEDMESSAGEBODY = "Please wait while we get ready to update";

        private readonly IDordetroService dordetroService;
        private readonly ITokenService tokenService;
        private readonly IPageDialogService pageDialogService;
        private readonly ICurrentDocumentPositionService positionService;
        private readonly IDocunetManualService docunetManualService;
        private readonly IDocunetUpdateService docunetUpdateService;
        private readonly IThemeService themeService;
        private readonly ILayoutService layoutService;
        private readonly IAnnotateService annotateService;
        private readonly IUserService userService;
        private readonly IDocunetWebViewService docunetWebViewService;

        public UpdatesDetailPageViewModel(INavigationService navigationService,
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
                                          IPageDialogService pageDialogService,
                                          IThemeService themeService,
                                          ILayoutService layoutService,
                                          ICurrentDocumentPositionService currentDocumentPositionService) : base(navigationService, appService, loggingService, eventAggregator)
        {
            Title = "Main Page";

            // Fields are assigned before any command, subscription or property read below, because
            // UpdateFilter, HUpdates, DocunetConfiguration and the command lambdas all read these
            // fields.
            this.dordetroService = dordetroService;
            this.tokenService = tokenService;
            this.docunetManualService = docunetManualService;
            this.docunetUpdateService = docunetUpdateService;
            this.annotateService = annotateService;
            this.userService = userService;
            this.docunetWebViewService = docunetWebViewService;
            this.pageDialogService = pageDialogService;
            this.themeService = themeService;
            this.layoutService = layoutService;
            this.positionService = currentDocumentPositionService;

            ShowMasterCommand = new DelegateCommand(ShowMaster);
            UpdateHistorySelectedCommand = new DelegateCommand<DocumentUpdateHistory>(DocumentHistorySelected);
            UpdateHistoryHeldCommand = new DelegateCommand<DocumentUpdateHistory>(DocumentHistoryHeld);

            // Thin wrappers that forward to the update service's own commands, so the execution
            // rules live in that service; the object parameter is passed through unchanged.
            AttemptInstallCommand = new DelegateCommand<object>((o) =>
            {
                this.docunetUpdateService.AttemptInstallCommand.Execute(o);
            });
            UpdateFilterCommand = new DelegateCommand(() =>
            {
                this.docunetUpdateService.UpdateFilterCommand.Execute();
            });

            // Resets the debug text; the next logged line starts a fresh buffer.
            ClearLog = new DelegateCommand(() =>
            {
                LogsMessage = string.Empty;
            });

            // These aggregator subscriptions, and the service, logger and connectivity
            // subscriptions below, have matching removals in Destroy. Adding one here without
            // removing it there leaves the source holding this view model.
            EventAggregator.GetEvent<PinChangedEvent>().Subscribe(PinChangedByRenderer);
            EventAggregator.GetEvent<SplitModeChangedEvent>().Subscribe(SplitChanged);
            EventAggregator.GetEvent<DeviceRotatedEvent>().Subscribe(OnDeviceOriented);

            this.docunetWebViewService.PropertyChanged += DocunetWebViewService_OnPropertyChanged;
            // The update service's property changes go to the same handler as the web-view
            // service's, so both services' property names are matched in one switch.
            this.docunetUpdateService.PropertyChanged += DocunetWebViewService_OnPropertyChanged;
            this.docunetUpdateService.UpdateCheckStarted += DocunetUpdateService_UpdateCheckStarted;
            this.docunetUpdateService.UpdateCheckErrored += DocunetUpdateService_UpdateCheckErrored;
            this.docunetUpdateService.UpdateCheckCompleted += DocunetUpdateService_UpdateCheckCompleted;
            this.docunetUpdateService.UpdateCheckDeletesRunning += DocunetUpdateService_UpdateCheckDeletesRunning;
            this.docunetUpdateService.NoUpdatesFoundAfterFilter += DocunetUpdateService_NoUpdatesFoundAfterFilter;
            this.docunetUpdateService.UpdatesFoundAfterFilter += DocunetUpdateService_UpdatesFoundAfterFilter;
            this.docunetUpdateService.SendingQueuedMessages += DocunetUpdateService_SendingQueuedMessages;
            this.docunetUpdateService.SendingQueuedMessage += DocunetUpdateService_SendingQueuedMessage;
            this.docunetUpdateService.PendingMessageChanged += DocunetUpdateService_PendingMessageChanged;
            LoggerFacade.NewLineAdded += LoggerFacade_NewLineAdded;
            Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;

            // Turning the debug view off stops collecting new lines but keeps the text already
            // gathered.
            ToggleDebugView = new DelegateCommand(() =>
            {
                ShowDebugOutput = !ShowDebugOutput;
            });

            // The initial state goes through the ConnectionAvailable setter, so this line also
            // logs it and chooses the tree view or the no-connection panel before any update check
            // starts.
            ConnectionAvailable = Connectivity.NetworkAccess == NetworkAccess.Internet || Connectivity.NetworkAccess == NetworkAccess.ConstrainedInternet;
            RaisePropertyChangeHamburgerIcon();

            // A check starts only when the service's collection is empty; when the service already
            // holds groups, the existing results are shown without a new check. The handlers above
            // are already attached, so events raised by this check reach them.
            if (HUpdates.Count == 0)
            {
                docunetUpdateService.CheckUpdatesCommand.Execute(DocunetConfiguration);
            }

            UpdateHamburgerBadgeNumber();
        }

        private string remainingMessages;
        public string RemainingMessages
        {
            get { return remainingMessages; }
            set { SetProperty<string>(ref remainingMessages, value); }
        }

        public string LastUpdateCheck
        {
            get { return docunetUpdateService.LastUpdateCheck; }
        }

        /// <summary>
        /// Re-raising HUpdates makes bindings re-read it, so they switch between the service's
        /// collection and null as the flag changes. Detaching therefore hands bound views null
        /// without touching the service's data.
        /// </summary>
        internal void AttachToUpdatesService()
        {
            attachedToUpdatesService = true;
            RaisePropertyChanged(nameof(HUpdates));
        }

        internal void DetachFromUpdateService()
        {
            attachedToUpdatesService = false;
            RaisePropertyChanged(nameof(HUpdates));
        }

        /// <summary>
        /// Turns the pending queue count into text; for example, a count of 3 becomes "Number of
        /// messages in queue 3".
        /// </summary>
        private void DocunetUpdateService_PendingMessageChanged(object sender, int e)
        {
            this.RemainingMessages = $"Number of messages in queue {e}";
        }

        /// <summary>
        /// Lines that arrive while the debug view is hidden are dropped, not buffered, so turning
        /// the view on shows only later lines. Each line rebuilds the whole string; a null
        /// LogsMessage starts the StringBuilder empty, and each appended line ends with a newline.
        /// </summary>
        private void LoggerFacade_NewLineAdded(object sender, string e)
        {
            if (ShowDebugOutput)
            {
                LogsMessage = new StringBuilder(LogsMessage).AppendLine(e).ToString();
            }
        }

        /// <summary>
        /// Full and constrained internet count as connected, and every other access level (none,
        /// local, unknown) counts as disconnected, matching the check in the constructor.
        /// </summary>
        private void Connectivity_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            switch (e.NetworkAccess)
            {
                case NetworkAccess.ConstrainedInternet:
                case NetworkAccess.Internet:
                    this.ConnectionAvailable = true;
                    break;
                default:
                    this.ConnectionAvailable = false;
                    break;
            }
        }

        /// <summary>
        /// Acts only while the service is both sending messages before an update and has updates
        /// active; otherwise the event is ignored entirely, including the connection fallback. With
        /// a connection it logs the progress and copies the index and total for binding.
        /// </summary>
        private void DocunetUpdateService_SendingQueuedMessage(object sender, MessageProgress e)
        {
            if (this.docunetUpdateService.SendingMessagesPreUpdate && this.docunetUpdateService.IsUpdatesActive)
            {
                if (this.ConnectionAvailable)
                {
                    LoggerFacade.LogWithExtra("Sending message", new Dictionary<string, string>()
                    {
                        {"messageIndex", e.Current.ToString() },
                        {"messageTotal", e.Total.ToString() }
                    });
                    this.MessagesTotal = e.Total;
                    this.CurrentMessageIndex = e.Current;
                }
                else
                {
                    // Reassigning false reruns the setter, which logs again and reapplies the
                    // no-connection layout over whatever this event would have shown.
                    this.ConnectionAvailable = false;
                }
            }
        }

        /// <summary>
        /// Start of the queued-message phase, under the same two service flags as the per-message
        /// handler. It hides the tree and shows the busy panel, and it is the only handler here
        /// that sets ShowProgressBar to true.
        /// </summary>
        private void DocunetUpdateService_SendingQueuedMessages(object sender, int e)
        {
            if (this.docunetUpdateService.SendingMessagesPreUpdate && this.docunetUpdateService.IsUpdatesActive)
            {
                if (this.ConnectionAvailable)
                {
                    LoggerFacade.Log("Sending queued messages", Prism.Logging.Category.Info, Prism.Logging.Priority.Medium);
                    this.ShowBusy = true;
                    this.ShowUpdatesTreeView = false;
                    this.ShowInfo = true;
                    this.InfoHeader = SENDINGQUEUEDMESSAGEHEADER;
                    this.InfoBody = SENDINGQUEUEDMESSAGEBODY;
                    this.ShowProgressBar = true;
                }
                else
                {
                    // As in the other handlers, losing the connection reapplies the disconnected
                    // layout through the setter.
                    this.ConnectionAvailable = false;
                }
            }
        }

        /// <summary>
        /// When the filter produces results, the visible state matches a completed check, but
        /// HUpdates is not re-raised here, unlike in UpdateCheckCompleted.
        /// </summary>
        private void DocunetUpdateService_UpdatesFoundAfterFilter(object sender, EventArgs e)
        {
            if (this.ConnectionAvailable)
            {
                LoggerFacade.Log("Updates found after filter", Prism.Logging.Category.Info, Prism.Logging.Priority.Medium);
                this.ShowBusy = false;
                this.ShowUpdatesTreeView = true;
                this.ShowInfo = false;
                this.InfoHeader = string.Empty;
                this.InfoBody = string.Empty;
                this.ShowProgressBar = false;
            }
            else
            {
                this.ConnectionAvailable = false;
            }
        }

        /// <summary>
        /// When the filter matches nothing, the tree is hidden and the no-results search message is
        /// shown without the busy indicator.
        /// </summary>
        private void DocunetUpdateService_NoUpdatesFoundAfterFilter(object sender, EventArgs e)
        {
            if (this.ConnectionAvailable)
            {
                LoggerFacade.Log("No updates after filter", Prism.Logging.Category.Info, Prism.Logging.Priority.Medium);
                this.ShowBusy = false;
                this.ShowUpdatesTreeView = false;
                this.ShowInfo = true;
                this.InfoHeader = SEARCHNORESULTSHEADER;
                this.InfoBody = SEARCHNORESULTSBODY;
                this.ShowProgressBar = false;
            }
            else
            {
                this.ConnectionAvailable = false;
            }
        }

        /// <summary>
        /// While deletes run, the view stays busy with the deletes message and no progress bar
        /// until a later event replaces the state.
        /// </summary>
        private void DocunetUpdateService_UpdateCheckDeletesRunning(object sender, EventArgs e)
        {
            if (this.ConnectionAvailable)
            {
                LoggerFacade.Log("Update deletes running, showing deleting message", Prism.Logging.Category.Info, Prism.Logging.Priority.Medium);
                this.ShowBusy = true;
                this.ShowUpdatesTreeView = false;
                this.ShowInfo = true;
                this.InfoHeader = DELETESHEADER;
                this.InfoBody = DELETESBODY;
                this.ShowProgressBar = false;
            }
            else
            {
                this.ConnectionAvailable = false;
            }
        }

        /// <summary>
        /// The only lifecycle handler that re-raises HUpdates, so bindings re-read the service's
        /// collection once a check completes, even if the service swapped the collection instance.
        /// </summary>
        private void DocunetUpdateService_UpdateCheckCompleted(object sender, EventArgs e)
        {
            if (this.ConnectionAvailable)
            {
                LoggerFacade.Log("Update Check complete, showing results", Prism.Logging.Category.Info, Prism.Logging.Priority.Medium);
                this.ShowBusy = false;
                this.ShowUpdatesTreeView = true;
                this.ShowInfo = false;
                this.InfoHeader = string.Empty;
                this.InfoBody = string.Empty;
                this.ShowProgressBar = false;
                RaisePropertyChanged(nameof(HUpdates));
            }
            else
            {
                this.ConnectionAvailable = false;
            }
        }

        /// <summary>
        /// Error state: busy is cleared and the error message is shown. The tree stays hidden until
        /// a later check completes or a filter finds results.
        /// </summary>
        private void DocunetUpdateService_UpdateCheckErrored(object sender, EventArgs e)
        {
            if (this.ConnectionAvailable)
            {
                LoggerFacade.Log("Update error detected, showing error message", Prism.Logging.Category.Info, Prism.Logging.Priority.Medium);
                this.ShowBusy = false;
                this.ShowUpdatesTreeView = false;
                this.ShowInfo = true;
                this.InfoHeader = ERRORHEADER;
                this.InfoBody = ERRORBODY;
                this.ShowProgressBar = false;
            }
            else
            {
                this.ConnectionAvailable = false;
            }
        }

        /// <summary>
        /// Check started: the view is busy with the downloading message. ShowProgressBar stays
        /// false, because only the queued-message phase turns it on.
        /// </summary>
        private void DocunetUpdateService_UpdateCheckStarted(object sender, EventArgs e)
        {
            if (this.ConnectionAvailable)
            {
                LoggerFacade.Log("Update check started, showing in progress", Prism.Logging.Category.Info, Prism.Logging.Priority.Medium);
                this.ShowBusy = true;
                this.ShowUpdatesTreeView = false;
                this.ShowInfo = true;
                this.InfoHeader = LOADINGHEADER;
                this.InfoBody = LOADINGBODY;
                this.ShowProgressBar = false;
            }
            else
            {
                this.ConnectionAvailable = false;
            }
        }

        /// <summary>
        /// The setter runs its side effects on every assignment, even with an unchanged value,
        /// since only SetProperty compares values. It logs, clears busy, and shows the tree when
        /// connected or the info panel when not. It always writes the no-connection texts, which
        /// are visible only while ShowInfo is true. ShowProgressBar is not touched, so a true value
        /// from the queued-message phase remains.
        /// </summary>
        private bool connectionAvailable;
        public bool ConnectionAvailable
        {
            get { return this.connectionAvailable; }
            set
            {
                LoggerFacade.LogWithExtra("Connection State Changed", new Dictionary<string, string>()
                {
                    {"isConnected", value.ToString() }
                });
                SetProperty<bool>(ref connectionAvailable, value);
                this.ShowBusy = false;
                this.ShowUpdatesTreeView = value;
                this.ShowInfo = !value;
                this.InfoHeader = NOCONNECTIONHEADER;
                this.InfoBody = NOCONNECTIONBODY;
            }
        }

        /// <summary>
        /// Stores the new mode, then re-raises ShowUpdatesHamburgerIcon so the view re-evaluates
        /// it.
        /// </summary>
        private void SplitChanged(Services.StaticMethods.ScreenSplitMode splitMode)
        {
            CurrentSplitMode = splitMode;
            RaisePropertyChangeHamburgerIcon();
        }

        /// <summary>
        /// True on any phone and on any device in portrait, false on other idioms in landscape, and
        /// false when the web-view service is absent. It is computed on each read, so the view sees
        /// a new value only when RaisePropertyChangeHamburgerIcon runs after a rotation, split or
        /// pin change.
        /// </summary>
        public bool ShowUpdatesHamburgerIcon
        {
            get
            {
                if (this.docunetWebViewService == null)
                {
                    return false;
                }
                else if (DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Portrait || Device.Idiom == TargetIdiom.Phone)
                {
                    return true;
                }
                else
                {   
                    return false;
                }
            }
        }

        private string logsMessage;
        public string LogsMessage
        {
            get { return logsMessage; }
            set { SetProperty<string>(ref logsMessage, value); }
        }

        /// <summary>
        /// Refreshed on screen when the web-view service raises CurrentDetailView, which the relay
        /// forwards under the same name.
        /// </summary>
        public string CurrentDetailView
        {
            get { return this.docunetWebViewService.CurrentDetailView; }
        }

        public bool IsInstallsActive
        {
            get { return this.docunetWebViewService.IsInstallsActive; }
            set { this.docunetWebViewService.IsInstallsActive = value; }
        }

        /// <summary>
        /// Read from the layout service on every access rather than cached, so a replaced
        /// configuration is picked up and pin changes write to the service's object.
        /// </summary>
        public DocunetConfiguration DocunetConfiguration
        {
            get { return this.layoutService.DocunetConfiguration; }
        }

        /// <summary>
        /// Enum member names as text, so these return "TopPin" and "BottomPin".
        /// </summary>
        public string TopPin
        {
            get { return LayoutPin.TopPin.ToString(); }
        }

        public string BottomPin
        {
            get { return LayoutPin.BottomPin.ToString(); }
        }


        private double pageWidth;
        public double PageWidth
        {
            get { return pageWidth; }
            set
            {
                // After the width is stored, the column gets an absolute size equal to it. For
                // example, 1024 gives GridLength(1024) and replaces the initial star width; this
                // happens on every assignment, even with an unchanged value.
                SetProperty(ref pageWidth, value);
                //when the page is set, the table is set a second later
                //so you can't view it if you swap to a portrait page
                //so set the width as a binding
                TableColumnWidth = new GridLength(PageWidth);
            }
        }

        private double pageHeight;
        public double PageHeight
        {
            get { return pageHeight; }
            set
            {
                SetProperty(ref pageHeight, value);
            }
        }


        /// <summary>
        /// Star until PageWidth is first set, so the column fills the remaining space; afterwards
        /// it holds an absolute width.
        /// </summary>
        private GridLength tableColumnWidth = GridLength.Star;
        public GridLength TableColumnWidth
        {
            get { return tableColumnWidth; }
            set { SetProperty(ref tableColumnWidth, value); }
        }

        /// <summary>
        /// Both pin opacities start fully opaque at 1.0 and change only through their setters.
        /// </summary>
        private double topPinOpacity = 1.0;
        public double TopPinOpacity { get { return topPinOpacity; } set { SetProperty(ref topPinOpacity, value); } }


        private double bottomPinOpacity = 1.0;
        public double BottomPinOpacity { get { return bottomPinOpacity; } set { SetProperty(ref bottomPinOpacity, value); } }


        /// <summary>
        /// Phones never count as pinned, whatever the configuration says. On other devices the
        /// left, top and bottom flags come from the current configuration, and any other pin reads
        /// as unpinned. The configuration is fetched before the phone check but only read for
        /// non-phones.
        /// </summary>
        public bool IsPinned(LayoutPin pin)
        {
            DocunetConfiguration config = DocunetConfiguration;
            if (Device.Idiom == TargetIdiom.Phone)
            {
                return false;
            }
            switch (pin)
            {
                case LayoutPin.LeftPin:
                    return config.LeftPinned;
                case LayoutPin.BottomPin:
                    return config.BottomPinned;
                case LayoutPin.TopPin:
                    return config.TopPinned;
                default:
                    return false;
            }
        }

        /// <summary>
        /// True while the service is installing updates; the relay re-raises it whenever the
        /// service reports that InstallingUpdates changed.
        /// </summary>
        public bool FilterUpdatesBlocked
        {
            get
            {
                return docunetUpdateService.InstallingUpdates;
            }
        }

        /// <summary>
        /// Returns the service's collection instance itself, so changes the service makes to it
        /// reach the view directly; returns null while detached.
        /// </summary>
        public ObservableCollection<IHGroupResponse> HUpdates
        {
            get
            {
                if (attachedToUpdatesService)
                {
                    return this.docunetUpdateService.HUpdates;
                }

                return null;
            }
        }

        private string historyFilter;
        /// <summary>
        /// Each change re-raises UpdateHistory, whose getter reapplies this filter to the full
        /// history.
        /// </summary>
        public string HistoryFilter
        {
            get { return historyFilter; }
            set
            {
                SetProperty(ref historyFilter, value);
                RaisePropertyChanged(nameof(UpdateHistory));
            }
        }

        public IList<DocumentUpdateHistory> UpdateHistory
        {
            get
            {
                // A new list is built on every read. Matching is a case-insensitive substring
                // search over title, detail and reason joined by spaces. For example, title
                // "Pumps", detail "Rev 4" and reason "Added" give "pumps rev 4 added", which
                // matches the filter "S REV" once lower-cased. A null or empty filter matches
                // every entry, and thanks to the joining space a filter can span two fields.
                var filter = HistoryFilter ?? string.Empty;
                return docunetManualService.UpdateHistory.Where(h => (h.TableTitle + " " + h.TableDetail + " " + h.UpdateReason).ToLower().Contains(filter.ToLower())).ToList();
            }
        }

        /// <summary>
        /// Set by a hold so that the select which follows the release is swallowed once; that
        /// select clears the flag and returns.
        /// </summary>
        private bool documentHistoryHeldActivated;
        private async void DocumentHistorySelected(DocumentUpdateHistory history)
        {
            //if they release the held press, also cause a select up event
            //so it opens the document twice, this is so we can disable it
            if (documentHistoryHeldActivated)
            {
                // This line is reached only when the flag is true, so it resets the flag to false;
                // the swallowed select does no lookup and shows nothing.
                this.documentHistoryHeldActivated = !this.documentHistoryHeldActivated;
                return;
            }

            if (history != null)
            {
                // A null document, or one whose response action is "delete", shows an alert
                // instead. Any other document is published on ShowLibraryAndDisplayDocumentEvent.
                IDocument document = docunetManualService.GetDocument(history.Code, history.Owner, history.RevisionId);
                if (document == null || document.Response.Action.Equals("delete"))
                {
                    await pageDialogService.DisplayAlertAsync("Error", "This Document has been deleted. Please download the document again to view it.", "OK");
                    return;
                }
                EventAggregator.GetEvent<ShowLibraryAndDisplayDocumentEvent>().Publish(document);
            }
        }

        /// <summary>
        /// The flag is set before any await, so the select raised by releasing the hold is
        /// swallowed. It stays set on the delete path and after a Yes answer, and it is cleared
        /// only after a No answer, so the next select then opens the document normally.
        /// </summary>
        private async void DocumentHistoryHeld(DocumentUpdateHistory history)
        {
            documentHistoryHeldActivated = true;
            if (history != null)
            {
                IDocument document = docunetManualService.GetDocument(history.Code, history.Owner, history.RevisionId);
                if (document == null || document.Response.Action.Equals("delete"))
                {
                    await pageDialogService.DisplayAlertAsync("Error", "This Document has been deleted. Please download the document again to view it.", "OK");
                    return;
                }
                bool userCreatedNewTab = await pageDialogService.DisplayAlertAsync("New Tab", "Would you like to open this Document in a new tab?", "Yes", "No");
                if (userCreatedNewTab)
                {
                    // The document is published only when the position service reports that the
                    // new tab was opened; when it returns false nothing further happens.
                    if (await positionService.UserOpensDocumentInNewTab(document))
                    {
                        EventAggregator.GetEvent<ShowLibraryAndDisplayDocumentEvent>().Publish(document);
                    }
                }
                else
                {
                    this.documentHistoryHeldActivated = false;
                }
            }
        }

        /// <summary>
        /// Event arguments carrying one flag, ShowActivity, which is fixed at construction.
        /// </summary>
        public class UpdateDetailsEvent : EventArgs
        {
            public UpdateDetailsEvent(bool showActivity)
            {
                this.ShowActivity = showActivity;
            }

            public bool ShowActivity { get; private set; }
        }

        /// <summary>
        /// Pops the navigation stack back to its root page, whatever page is currently shown.
        /// </summary>
        internal async Task NavigateToDetailsPage()
        {
            await NavigationService.GoBackToRootAsync();
        }

        /// <summary>
        /// Removes every handler the constructor attached, after the base cleanup.
        /// Connectivity.ConnectivityChanged is a static event, so without its removal this view
        /// model would stay reachable and keep reacting to network changes after the page is gone.
        /// </summary>
        public override void Destroy()
        {
            base.Destroy();
            this.docunetWebViewService.PropertyChanged -= DocunetWebViewService_OnPropertyChanged;
            this.docunetUpdateService.PropertyChanged -= DocunetWebViewService_OnPropertyChanged;

            Connectivity.ConnectivityChanged -= Connectivity_ConnectivityChanged;

            this.docunetUpdateService.UpdateCheckStarted -= DocunetUpdateService_UpdateCheckStarted;
            this.docunetUpdateService.UpdateCheckErrored -= DocunetUpdateService_UpdateCheckErrored;
            this.docunetUpdateService.UpdateCheckCompleted -= DocunetUpdateService_UpdateCheckCompleted;
            this.docunetUpdateService.UpdateCheckDeletesRunning -= DocunetUpdateService_UpdateCheckDeletesRunning;
            this.docunetUpdateService.NoUpdatesFoundAfterFilter -= DocunetUpdateService_NoUpdatesFoundAfterFilter;
            this.docunetUpdateService.UpdatesFoundAfterFilter -= DocunetUpdateService_UpdatesFoundAfterFilter;
            this.docunetUpdateService.SendingQueuedMessages -= DocunetUpdateService_SendingQueuedMessages;
            this.docunetUpdateService.SendingQueuedMessage -= DocunetUpdateService_SendingQueuedMessage;
            this.docunetUpdateService.PendingMessageChanged -= DocunetUpdateService_PendingMessageChanged;
            LoggerFacade.NewLineAdded -= LoggerFacade_NewLineAdded;

            EventAggregator.GetEvent<PinChangedEvent>().Unsubscribe(PinChangedByRenderer);
            EventAggregator.GetEvent<SplitModeChangedEvent>().Unsubscribe(SplitChanged);
            EventAggregator.GetEvent<DeviceRotatedEvent>().Unsubscribe(OnDeviceOriented);
        }

        /// <summary>
        /// Writes the renderer's pin state into the layout service and the configuration's left-pin
        /// flag only when the service disagrees, so repeated identical notifications cause no
        /// writes. That flag feeds IsPinned and ShowMaster. The hamburger icon is re-evaluated
        /// every time.
        /// </summary>
        private void PinChangedByRenderer(bool rendererSaysScreenIsPinned)
        {
            //set value of layout service and the configuration
            if (layoutService.IsPinned != rendererSaysScreenIsPinned)
            {
                layoutService.IsPinned = rendererSaysScreenIsPinned;
                DocunetConfiguration.LeftPinned = rendererSaysScreenIsPinned;
            }
            RaisePropertyChangeHamburgerIcon();
        }

        /// <summary>
        /// Shared relay for both services. InstallingUpdates refreshes the filter lock and the
        /// history, and CurrentDetailView is forwarded under its own name along with the history.
        /// SplitMode only re-evaluates the hamburger icon. Every other name, HUpdates included, is
        /// re-raised as is, which refreshes any property here with the same name. The badge count
        /// is updated after every change.
        /// </summary>
        private void DocunetWebViewService_OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(IDocunetUpdateService.InstallingUpdates):
                    RaisePropertyChanged(nameof(FilterUpdatesBlocked));
                    RaisePropertyChanged(nameof(UpdateHistory));
                    break;
                case nameof(CurrentDetailView):
                    RaisePropertyChanged(e.PropertyName);
                    RaisePropertyChanged(nameof(UpdateHistory));
                    break;
                case "SplitMode":
                    RaisePropertyChangeHamburgerIcon();
                    break;
                case nameof(HUpdates):
                    RaisePropertyChanged(e.PropertyName);
                    break;
                default:
                    RaisePropertyChanged(e.PropertyName);
                    break;
            }
            UpdateHamburgerBadgeNumber();
        }

        private void RaisePropertyChangeHamburgerIcon()
        {
            RaisePropertyChanged(nameof(ShowUpdatesHamburgerIcon));
        }

        /// <summary>
        /// The label text comes entirely from the update service for the given response.
        /// </summary>
        public string GetInstallLabel(IDocumentResponse documentResponse)
        {
            return this.docunetUpdateService.InstallLabel(documentResponse);
        }

        /// <summary>
        /// Opens the left pane unless it is pinned on a non-phone in landscape; on phones and in
        /// portrait it always opens, whatever the pin.
        /// </summary>
        private void ShowMaster()
        {
            if (DocunetConfiguration.LeftPinned == false || Device.Idiom == TargetIdiom.Phone || App.Orientation == DisplayOrientation.Portrait)
            {
                EventAggregator.GetEvent<ShowLeftPaneEvent>().Publish();
            }
        }

        /// <summary>
        /// The orientation argument is not read, because the icon getter reads the current display
        /// orientation itself.
        /// </summary>
        public void OnDeviceOriented(DisplayOrientation orientation)
        {
            RaisePropertyChangeHamburgerIcon();
        }

        /// <summary>
        /// Returns a snapshot copy of the service's groups, read even while detached, so later
        /// additions to or removals from the service's collection do not change the returned list.
        /// </summary>
        internal List<IHGroupResponse> GetUpdatesList()
        {
            return docunetUpdateService.HUpdates.ToList();
        }
    }
}
