/*
 * Backs the Updates tab. It exposes download and install state, the available updates and their
 * count from the update service, and the history flag from the web view service, mostly as
 * pass-through properties. The constructor attaches one handler to the PropertyChanged events of
 * both services, subscribes to night-mode and rotation events and to connectivity changes, and
 * schedules a recurring update check plus a delayed first check. CanCheckForUpdates, HasUpdates
 * and HasMandatoryUpdates are computed on every read, so the handlers raise notifications for them
 * whenever an input changes. Regaining internet access triggers an immediate check.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Docunet.Events;
using Docunet.Events.Layout;
using Docunet.Internal;
using Docunet.Model.AppData;
using Docunet.Model.AppData.Documents;
using Docunet.Model.Documents;
using Docunet.Services;

using Prism.Commands;
using Prism.Events;
using Prism.Navigation;

using Dordetro.Core.Cron;
using Dordetro.Core.Services.Interfaces;

using Xamarin.Essentials;
using Xamarin.Forms;
using IAppService = Docunet.Services.IAppService;

namespace Docunet.ViewModels.TabbedPages
{
    /// <summary>
    /// Implements IIconChange through IsSelected and CurrentIcon, which swap the tab icon when the
    /// tab is selected.
    /// </summary>
    public class UpdatesPageViewModel : ViewModelBase, IIconChange
    {
        // Services
        private readonly IDocunetWebViewService docunetWebViewService;
        private readonly IDocunetUpdateService docunetUpdateService;
        private readonly IDocunetManualService docunetManualService;
        private readonly IStorageService storageService;
        private readonly ILayoutService layoutService;

        // Variables
        private bool isSelected;
        /// <summary>
        /// Cached online state. The connectivity handler and the "ConnectivityAvailable" property
        /// change both recompute it.
        /// </summary>
        private bool connectionAvailable;

        /// <summary>
        /// View Model for handling docunet Updates Tab.
        /// </summary>
        /// <param name="navigationService"></param>
        /// <param name="eventAggregator"></param>
        public UpdatesPageViewModel(
                 INavigationService navigationService,
                                    IEventAggregator eventAggregator,
                                    IDocunetUpdateService docunetUpdateService,
                                    IDocunetManualService docunetManualService,
                                    IAppService appService,
                                    IDocunetWebViewService webViewService,
                                    ILoggingService loggingService,
                                    IStorageService storageService,
                                    ILayoutService layoutService
                                                                                                                                      )
                                    : base(navigationService, appService,
             loggingService, eventAggregator)
        {
            this.docunetManualService = docunetManualService;
            this.docunetUpdateService = docunetUpdateService;
            docunetWebViewService = webViewService;
            this.storageService = storageService;
            this.layoutService = layoutService;

            ToggleUpdateHistoryCommand = new DelegateCommand(ShowUpdateHistory);
            BackButtonPressedCommand = new DelegateCommand(BackButtonPressed);
            // These lambdas capture the constructor parameter, which is the same instance stored
            // in the field.
            UpdateAllMandatoryDocumentsCommand = new DelegateCommand(
                () => { docunetUpdateService.TriggerUpdateAllMandatoryDownloads(); });
            UpdateAllDocumentsCommand = new DelegateCommand(
                () => { docunetUpdateService.TriggerAllDownloads(); });

            EventAggregator.GetEvent<HandleNightModeChangedEvent>().Subscribe(HandleNightModeChanged);
            EventAggregator.GetEvent<DeviceRotatedEvent>().Subscribe(HandleRotation);

            // Subscribe to events
            // Properties changed on webservice
            docunetWebViewService.PropertyChanged += DocunetWebViewService_PropertyChanged;

            // Properties changed on update service
            this.docunetUpdateService.PropertyChanged += DocunetWebViewService_PropertyChanged;
            // This event only refreshes Installing. The other install-dependent flags are
            // refreshed through the PropertyChanged handler.
            this.docunetUpdateService.InstallingUpdatesChanged += DocunetUpdateService_InstallingUpdatesChanged;

            // Connectivity events
            Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;
            // Only Internet and ConstrainedInternet count as connected. Local, None and Unknown
            // access all leave updates disabled.
            ConnectionAvailable = Connectivity.NetworkAccess == NetworkAccess.Internet
                                  || Connectivity.NetworkAccess == NetworkAccess.ConstrainedInternet;

            // Set up CRON schedulers
            Device.BeginInvokeOnMainThread(() => { SetUpCronSchedulers(); });
        }

        public DocunetConfiguration DocunetConfiguration
        {
            get { return layoutService.DocunetConfiguration; }
        }

        /// <summary>
        /// Whether the updates history is displayed
        /// </summary>
        public bool IsHistoryDisplayed
        {
            // Reads the same service flag as IsUpdateHistoryActive, but is read-only. Commands and
            // rotation refresh it explicitly.
            get => docunetWebViewService.IsUpdateHistoryActive;
        }

        public bool IsSelected
        {
            get => isSelected;

            set
            {
                SetProperty(ref isSelected, value);
                // CurrentIcon is derived from IsSelected, so it is notified alongside it.
                RaisePropertyChanged(nameof(CurrentIcon));
            }
        }

        /// <summary>
        /// These three are computed from the service on each read. The handler raises them when the
        /// service reports DownloadingUpdates or InstallingUpdates.
        /// </summary>
        public bool UpdatesOrInstalls => docunetUpdateService.DownloadingUpdates || docunetUpdateService.InstallingUpdates;
        public bool Updates => docunetUpdateService.DownloadingUpdates;
        public bool Installing => docunetUpdateService.InstallingUpdates;

        /// <summary>
        /// Update group that contains update responses which can be transform into Document and downloaded
        /// </summary>
        public ObservableCollection<IDocumentResponse> AvailableUpdates => docunetUpdateService.AvailableUpdates;

        /// <summary>
        /// String that represents the total number of updates available
        /// </summary>
        public string AvailableUpdatesCount => docunetUpdateService.AvailableUpdatesCount;

        public bool ConnectionAvailable
        {
            get => connectionAvailable;

            set
            {
                SetProperty(ref connectionAvailable, value);
                // Every property that depends on the connection is re-raised here, because none of
                // them is notified on its own.
                RaisePropertyChanged(nameof(CanCheckForUpdates));
                RaisePropertyChanged(nameof(HasUpdates));
                RaisePropertyChanged(nameof(HasMandatoryUpdates));
                RaisePropertyChanged(nameof(AvailableUpdatesCount));
            }
        }

        public bool CanCheckForUpdates
        {
            // A check is allowed only while online and while nothing is downloading or installing.
            get => ConnectionAvailable && !docunetUpdateService.DownloadingUpdates
                                       && !docunetUpdateService.InstallingUpdates;
        }

        /// <summary>
        /// Whether there are mandatory update responses in the group, this is used to react on visibility of some button
        /// </summary>
        public bool HasMandatoryUpdates
        {
            get
            {
                if (CanCheckForUpdates)
                {
                    // Update groups with no documents present are skipped, so a mandatory group
                    // that has no documents does not show the mandatory button.
                    return docunetUpdateService.Updates.Where(update => !update.NoDocumentsPresent)
                                               .Any(update => update.Mandatory);
                }

                return false;
            }
        }

        public bool HasUpdates
        {
            get
            {
                // Being mid-install makes this true even while offline. Otherwise it needs a
                // connection and at least one filtered update that is mandatory or whose Action is
                // not "add". For example, a list of only optional "add" updates gives false.
                var installingUpdates = docunetUpdateService.InstallingUpdates;
                var filtered = docunetUpdateService.GetFilteredUpdates();

                if (!installingUpdates)
                {
                    if (ConnectionAvailable)
                    {
                        return filtered.Where(u => u.Action != "add" || u.Mandatory).Any();
                    }

                    return false;
                }

                return true;
            }
        }

        public string CurrentIcon => IsSelected ? "ic_action_update_selected.png" : "ic_action_update.png";

        /// <summary>
        /// Command to show or hide update history based on boolean toggle
        /// </summary>
        public DelegateCommand ToggleUpdateHistoryCommand { get; set; }

        /// <summary>
        /// Command to trigger update process on updater
        /// </summary>
        public DelegateCommand<DocunetConfiguration> CheckUpdatesCommand => docunetUpdateService.CheckUpdatesCommand;

        public DelegateCommand UpdateAllMandatoryDocumentsCommand { get; set; }
        public DelegateCommand UpdateAllDocumentsCommand { get; set; }

        /// <summary>
        /// Command to return to UpdatesPage from history, with CheckUpdates command we can check again for updates
        /// </summary>
        public DelegateCommand BackButtonPressedCommand { get; set; }

        public bool WasPreviouslyUnpinned
        {
            get => docunetWebViewService.PreviouslyUnpinned;
            set => docunetWebViewService.PreviouslyUnpinned = value;
        }

        public bool IsUpdateHistoryActive
        {
            get => docunetWebViewService.IsUpdateHistoryActive;

            set => docunetWebViewService.IsUpdateHistoryActive = value;
        }

        /// <summary>
        /// Lets other classes refresh the history binding after they change the service's history
        /// flag.
        /// </summary>
        public void RaisePropertyChangedIsHistoryDisplayed()
        {
            RaisePropertyChanged(nameof(IsHistoryDisplayed));
        }

        public void RefreshTabBadges()
        {
            // On iOS both counts are blanked and then restored on a later main-thread pass.
            // Listeners therefore see two changes and redraw the badges, even when the counts
            // themselves are the same.
            if (Device.RuntimePlatform == Device.iOS)
            {
                var availableCount = docunetUpdateService.AvailableUpdatesCount;
                docunetUpdateService.AvailableUpdatesCount = string.Empty;

                var unreadCount = docunetUpdateService.UnreadDocumentsCount;
                docunetUpdateService.UnreadDocumentsCount = string.Empty;

                Device.BeginInvokeOnMainThread(() =>
                {
                    docunetUpdateService.AvailableUpdatesCount = availableCount;
                    docunetUpdateService.UnreadDocumentsCount = unreadCount;
                });
            }
        }

        public TimeSpan GetUpdateInterval(string interval = null)
        {
            // If there is new user config, use it.
            var updateInterval = string.IsNullOrEmpty(interval) ? DocunetConfiguration.UpdateCheck : interval;

            // The value is read as whole minutes. A value of "15" gives 15 minutes, and "0" is
            // raised to 1 minute so the check never runs continuously. A null value, an empty
            // value or text that is not a number falls back to the 30-minute default below.
            if (int.TryParse(updateInterval, out var minutes))
            {
                if (minutes == 0)
                {
                    minutes = 1;
                }

                return TimeSpan.FromMinutes(minutes);
            }

            // Default to checking every 30 minutes
            return TimeSpan.FromMinutes(30);
        }

        public override void Destroy()
        {
            base.Destroy();

            EventAggregator.GetEvent<HandleNightModeChangedEvent>().Unsubscribe(HandleNightModeChanged);
            EventAggregator.GetEvent<DeviceRotatedEvent>().Unsubscribe(HandleRotation);

            // Detaches the handlers attached in the constructor, so the services and the static
            // Connectivity class stop holding this instance.
            Connectivity.ConnectivityChanged -= Connectivity_ConnectivityChanged;
            docunetWebViewService.PropertyChanged -= DocunetWebViewService_PropertyChanged;
            docunetUpdateService.PropertyChanged -= DocunetWebViewService_PropertyChanged;
        }

        private void Connectivity_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            var access = e.NetworkAccess;

            switch (access)
            {
                case NetworkAccess.ConstrainedInternet:
                case NetworkAccess.Internet:
                    // On regaining access the flag is set first, so CanCheckForUpdates is already
                    // true when the check runs with the current configuration.
                    ConnectionAvailable = true;
                    docunetUpdateService.CheckUpdatesCommand.Execute(DocunetConfiguration);
                    break;
                default:
                    ConnectionAvailable = false;
                    break;
            }
        }

        private void SetUpCronSchedulers()
        {
            // The default scheduler is shared, so the guard stops further view model instances
            // from registering a second "CheckForUpdates" task. The interval is computed once,
            // here, at registration.
            if (!CronScheduler.Default.HasTask("CheckForUpdates"))
            {
                CronScheduler.Default.AddTask("CheckForUpdates",
                 () => { docunetUpdateService.CheckUpdatesCommand.Execute(DocunetConfiguration); },
                    new CronCondition
                    {
                        Interval = GetUpdateInterval()
                    });
            }

            // Do an initial check for updates. To ensure that everything is init properly when the fn is called, I'm adding some delays
            Device.BeginInvokeOnMainThread(async () =>
            {
                // Gives the rest of startup a head start before the first check.
                await Task.Delay(2000);

                // The spin runs inside Task.Run so the main thread is not blocked while waiting.
                // It has no timeout, so the first check waits as long as storage stays
                // uninitialised.
                await Task.Run(() => { SpinWait.SpinUntil(() => storageService.Initialised); });

                docunetUpdateService.DoFirstUpdateCheck(DocunetConfiguration);
            });
        }

        /// <summary>
        /// Observes changes on docunet web service and raise appropriate changed notifications
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e">Property name</param>
        private void DocunetWebViewService_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // This handler serves both services, so it is keyed on property names from either one.
            // Any unlisted name falls to the default branch, which refreshes the three computed
            // flags.
            switch (e.PropertyName)
            {
                case nameof(DocunetConfiguration):
                case nameof(IsUpdateHistoryActive):
                case nameof(AvailableUpdates):
                    RaisePropertyChanged(e.PropertyName);
                    // Configuration, the history flag and the update list all feed the computed
                    // flags and the count, so those are re-raised too.
                    RaisePropertyChanged(nameof(HasUpdates));
                    RaisePropertyChanged(nameof(HasMandatoryUpdates));
                    RaisePropertyChanged(nameof(AvailableUpdatesCount));
                    break;
                case nameof(AvailableUpdatesCount):
                    RaisePropertyChanged(nameof(AvailableUpdatesCount));
                    break;
                case nameof(docunetUpdateService.DownloadingUpdates):
                case nameof(docunetUpdateService.InstallingUpdates):
                    RaisePropertyChanged(nameof(UpdatesOrInstalls));
                    RaisePropertyChanged(nameof(CanCheckForUpdates));
                    RaisePropertyChanged(nameof(HasUpdates));
                    RaisePropertyChanged(nameof(HasMandatoryUpdates));
                    break;
                case "ConnectivityAvailable":
                    // This case does not read the sender. It re-reads Connectivity directly, so
                    // the ConnectionAvailable setter re-raises its dependents.
                    ConnectionAvailable = Connectivity.NetworkAccess == NetworkAccess.Internet
                                          || Connectivity.NetworkAccess == NetworkAccess.ConstrainedInternet;
                    break;
                default:
                    RaisePropertyChanged(nameof(CanCheckForUpdates));
                    RaisePropertyChanged(nameof(HasUpdates));
                    RaisePropertyChanged(nameof(HasMandatoryUpdates));
                    break;
            }
        }

        private void HandleNightModeChanged(bool toggle)
        {
            // The toggle value is not used. The two properties are re-raised so that bindings read
            // them again.
            RaisePropertyChanged(nameof(UpdatesOrInstalls));
            RaisePropertyChanged(nameof(AvailableUpdates));
        }

        private void HandleRotation(DisplayOrientation orientation)
        {
            // The history detail is published again only when it is the current detail view and
            // the device has turned to landscape.
            if ("UpdateHistory".Equals(docunetWebViewService.CurrentDetailView) && orientation == DisplayOrientation.Landscape)
            {
                EventAggregator.GetEvent<UpdateDetailEvent>().Publish("UpdateHistory");
                RaisePropertyChanged(nameof(IsHistoryDisplayed));
            }
        }

        private void ShowUpdateHistory()
        {
            // Publishing "UpdateHistory" switches the detail view. The manual service then
            // truncates the history and sends its own notification.
            EventAggregator.GetEvent<UpdateDetailEvent>().Publish("UpdateHistory");
            RaisePropertyChanged(nameof(IsHistoryDisplayed));

            // Logic for grouping update response items on manual level
            docunetManualService.TruncateUpdateHistory();

            docunetManualService.NotifyUpdateHistory();
        }

        private void BackButtonPressed()
        {
            // Returns to the current page. IsHistoryDisplayed is re-raised so that bindings read
            // the service flag again.
            EventAggregator.GetEvent<SelectCurrentPageEvent>().Publish();
            RaisePropertyChanged(nameof(IsHistoryDisplayed));
        }

        private void DocunetUpdateService_InstallingUpdatesChanged(object sender, EventArgs e)
        {
            RaisePropertyChanged(nameof(Installing));
        }
    }
}
