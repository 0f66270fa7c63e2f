/*
 * Backs the settings tab: it binds switches, sliders and pickers to the shared layout
 * configuration, manages the list of user profiles, and runs maintenance actions such as resets,
 * annotation resync, document cleanup and log emailing. Most settings setters write into
 * `layoutService.DocunetConfiguration` and then call `SaveLayout`, so that object is the state
 * shared with the rest of the app. Other parts of the app reach this class through Prism
 * event-aggregator messages, service `PropertyChanged` events and cleaner-service events, and it
 * answers the same way. A 250 ms timer polls `HtmlTextZoom` and publishes it only when it changes.
 * Switching, adding or deleting a profile follows one sequence: remove the config listener, set
 * `IsNavigating`, publish the reinstantiate and cron-reset events, then navigate.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using Docunet.Events;
using Docunet.Events.Layout;
using Docunet.Events.Navigation;
using Docunet.Extensions;
using Docunet.Internal;
using Docunet.Model;
using Docunet.Model.AppData.Documents;
using Docunet.Model.AppData.Layout;
using Docunet.Model.DataInterfaces;
using Docunet.Model.Documents;
using Docunet.Services;
using static Docunet.Services.StaticMethods;
using Docunet.Views;
using Docunet.Views.Custom;
using PCLStorage;
using Dordetro.Core.Events;
using Dordetro.Core.Interfaces;
using Dordetro.Core.Model.AppData;
using Dordetro.Core.Services.Interfaces;
using Xamarin.Essentials;
using Xamarin.Forms;

using DisplayOrientation = Xamarin.Essentials.DisplayOrientation;

using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using Prism.Services;
using Prism.Logging;

using SFList = Syncfusion.ListView.XForms;
using Range = Syncfusion.SfRangeSlider.XForms;
using Syncfusion.XForms.Buttons;
using System.IO;
using IAppService = Docunet.Services.IAppService;

namespace Docunet.ViewModels.TabbedPages
{
    /// <summary>
    /// Besides settings, it supplies the tab icon: `IsSelected` decides which image `CurrentIcon`
    /// returns and raises a change for it.
    /// </summary>
    public class SettingsPageViewModel : ViewModelBase, IIconChange
    {
        /// <summary>
        /// Used both as the idle button text and as the title of every alert shown by
        /// `ResetCrewNet`.
        /// </summary>
        private const string ResetCrewNetLabel = "Reset CrewNet";
        /// <summary>
        /// Shown on the button only while `ResetCrewNet` runs; the `finally` block there always
        /// puts `ResetCrewNetLabel` back.
        /// </summary>
        private const string ResetCrewNetRunningLabel = "Resetting CrewNet";
        private readonly IUserService userService;
        private readonly INetworkService networkService;
        private readonly ITokenService tokenService;
        private readonly IPersistenceService persistenceService;
        private readonly IDocunetUpdateService docunetUpdateService;
        private readonly ITabService tabService;
        private readonly IDocumentService documentService;
        private readonly IStorageService storageService;
        private readonly IPageDialogService pageDialogService;
        private readonly IAnnotateService annotateService;
        private readonly IThemeService themeService;
        private readonly ITagService tagService;
        private readonly IDocumentCleaner cleanerService;
        private readonly IDordetroService dordetroService;
        private readonly IDocunetWebViewService docunetWebViewService;
        private readonly Dictionary<string, string> referenceChain = new Dictionary<string, string>();
        private readonly Dictionary<string, string> stackTrace = new Dictionary<string, string>();
        /// <summary>
        /// Raised by `CompactDocuments` before cleaning starts, so the view can show progress while
        /// `cleanerService` works.
        /// </summary>
        public event EventHandler ShowDocumentCleanup;
        /// <summary>
        /// Raised from both the completed and the failed cleaner handlers, so the progress view
        /// closes on either outcome.
        /// </summary>
        public event EventHandler HideDocumentCleanup;

        /// <summary>
        /// Starts empty and is only filled by `BuildZoomLevels`, which clears it and adds the three
        /// scale options again on each call.
        /// </summary>
        public ObservableCollection<PDFZoomLevel> ZoomLevels { get; private set; } = new ObservableCollection<PDFZoomLevel>();
        public ObservableCollection<string> CustomRangeLabels { get; } = new ObservableCollection<string> { "Smallest", "Largest" };

        private DocunetLayout docunetLayout;
        public DocunetLayout DocunetLayout
        {
            get { return docunetLayout; }
            set { SetProperty(ref docunetLayout, value); }
        }
        /// <summary>
        /// Read through `layoutService` on every access rather than cached, so writes here always
        /// land in the service's current configuration object.
        /// </summary>
        public DocunetConfiguration DocunetConfiguration { get => layoutService.DocunetConfiguration; }

        private readonly ILayoutService layoutService;
        private bool isSelected;
        /// <summary>
        /// Null until `BuildZoomLevels` first runs; it is only assigned there while still null, or
        /// through a binding.
        /// </summary>
        private SettingsPageViewModel.PDFZoomLevel selectedPDFZoomLevel;
        /// <summary>
        /// Cleared by `HandleNightModeChanged` and set again by `LayoutService_OnNightModeEnabled`,
        /// so the theme switch stays disabled until the layout service reports that the theme
        /// change finished.
        /// </summary>
        private bool canChangeTheme = true;

        public SettingsPageViewModel(INavigationService navigationService, IEventAggregator eventAggregator, IUserService userService,
            IAnnotateService annotateService, IAppService appService, ILoggingService loggerFacade, IThemeService themeService,
            IDocunetUpdateService docunetUpdateService, IDocumentService documentService, IStorageService storageService,
            IPageDialogService pageDialogService, IDocunetWebViewService webViewService, INetworkService networkService,
            ITokenService tokenService, ITabService tabService, IPersistenceService persistenceService,
            ILayoutService layoutService, ITagService tagService, IDocumentCleaner cleanerService, IDordetroService dordetroService) : base(navigationService, appService, loggerFacade, eventAggregator)
        {

            this.pageDialogService = pageDialogService;
            this.storageService = storageService;
            this.docunetUpdateService = docunetUpdateService;
            this.userService = userService;
            this.documentService = documentService;
            this.themeService = themeService;
            this.annotateService = annotateService;
            this.docunetWebViewService = webViewService;
            this.networkService = networkService;
            this.tokenService = tokenService;
            this.persistenceService = persistenceService;
            this.layoutService = layoutService;
            this.tabService = tabService;
            this.tagService = tagService;
            this.cleanerService = cleanerService;
            this.dordetroService = dordetroService;

            // `OrderByDescending` on a bool puts the profile whose `DeviceID` matches the current
            // user first, since true sorts after false. `OrderByDescending` is stable, so the rest
            // keep their stored order: with profiles A, B (current), C, the result is B, A, C.
            // `Profiles` is assigned on the background thread.
            Task.Run(() =>
            {
                this.Profiles = this.persistenceService.GetAllRecords<UserProfile, IUserProfileRecord>()
                    .OrderByDescending(u => this.userService.CurrentUser.DeviceID.Equals(u.DeviceID))
                   .ToList();
                // Zoom levels are queued to the main thread from here, after Profiles, so the zoom list is also empty
                // until the background task runs.
                MainThread.BeginInvokeOnMainThread(() => BuildZoomLevels(this.layoutService.NightMode));
            });

            this.FullscreenRequestCommand = new DelegateCommand<SfSwitch>(this.ToggleFullscreen);
            this.EnableScrollToggledCommand = new DelegateCommand(this.HandleEnableScrollChanged);
            // The slider's value is applied only while `CanExecuteCommand` is true; that flag has
            // a private getter and is set only from outside this class.
            this.TextZoomChangedCommand = new DelegateCommand<SettingsPageSlider>(slider => HandleTextZoomRequest(slider.Value), s => CanExecuteCommand);
            this.ResetTextZoomCommand = new DelegateCommand(this.HandleTextSizeRequest);
            this.ManageProfilesCommand = new DelegateCommand(this.ManageProfiles);
            this.ViewInstalledDocumentsCommand = new DelegateCommand(this.ViewInstalledDocuments);
            this.ResyncAnnotationsCommand = new DelegateCommand(async () =>
            {
                await this.ResyncAnnotations();
            });
            this.CompactManualsCommand = new DelegateCommand(async () =>
            {
                await this.CompactDocuments();
            });
            this.EmailLogsCommand = new DelegateCommand(async () =>
            {
                await this.EmailLogs();
            });
            this.ThirdPartyLicensesCommand = new DelegateCommand(async () =>
            {
                await this.ViewThirdPartyLicenses();
            });
            // Passes true so `ResetSettings` may restore an unpinned left pane; the automatic
            // reset in `OnPropertyChanged` passes false.
            this.BackButtonCommand = new DelegateCommand(() => ResetSettings(true));
            this.SelectProfileCommand = new DelegateCommand<UserProfile>(async (profile) => await NavigateToProfile(profile));
            this.AddProfileCommand = new DelegateCommand(NavigateToAddUserPage);
            this.DeleteProfileCommand = new DelegateCommand<UserProfile>(DeleteUserProfile);
            this.FilterTagsCommand = new DelegateCommand(async () => await SelectDocumentTagsAsync());
            ResetCrewNetCommand = new DelegateCommand(async () => await ResetCrewNet());

            // The dropdown-arrow event also carries the chosen zoom key, which
            // `ResetPDFZoomCategoriesArrow` stores.
            this.EventAggregator.GetEvent<ReverseArrowsOnDropdownEvent>().Subscribe(ResetPDFZoomCategoriesArrow);
            this.EventAggregator.GetEvent<DisplayManageProfilesEvent>().Subscribe(HandleDisplayManageProfiles);

            this.EventAggregator.GetEvent<FullScreenEvent>().Subscribe(FullScreenActivated);
            this.EventAggregator.GetEvent<BuildTagListEvent>().Subscribe(BuildTagLists);
            // This class also publishes `DisableAddProfileEvent` itself, from
            // `HandleDisplayManageProfiles`, which is how adding a profile gets blocked.
            this.EventAggregator.GetEvent<DisableAddProfileEvent>().Subscribe(HandleDisableProfile);
            this.EventAggregator.GetEvent<SplitModeChangedEvent>().Subscribe(SplitModeChanged);
            this.EventAggregator.GetEvent<DeviceRotatedEvent>().Subscribe(OnDeviceOriented);

            // Both services feed one handler below, which filters by property name, so only the
            // names it lists cause notifications here.
            Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;
            this.docunetWebViewService.PropertyChanged += DocunetWebViewService_PropertyChanged;
            this.docunetUpdateService.PropertyChanged += DocunetWebViewService_PropertyChanged;
            this.layoutService.OnNightModeEnabled += LayoutService_OnNightModeEnabled;

            // Fires every 250 ms on a thread-pool thread, because `AutoReset` is true and no
            // synchronizing object is set. `ZoomRequest` publishes only when the zoom value
            // changed, so a slider dragged through several values within one tick publishes just
            // the last one.
            zoomTimer = new Timer(250);
            zoomTimer.Elapsed += (ZoomRequest);
            zoomTimer.AutoReset = true;
            zoomTimer.Enabled = true;
            zoomTimer.Start();

            // On UWP the version is shown as returned; on other platforms a fixed suffix is
            // appended to it.
            this.BuildNumber = this.AppService.GetBuildNumber();
            if (DeviceInfo.Platform == DevicePlatform.UWP)
            {
                this.Version = this.AppService.GetVersion();
            }
            else
            {
                this.Version = this.AppService.GetVersion() + " (40402351)";
            }
            this.ResetCrewNetButtonText = ResetCrewNetLabel;

            // These assignments go through the property setters, so building this object also
            // writes each value back into the configuration and saves the layout. `NightMode` acts
            // only if the configuration value differs from `layoutService.NightMode`, in which
            // case it starts a theme change.
            this.TextScaleSliderIndex = DocunetConfiguration.TextSize;
            this.NightMode = DocunetConfiguration.NightMode;
            this.MaxTabWidth = DocunetConfiguration.MaxTabWidth;
            this.EnableScroll = DocunetConfiguration.EnableScroll;
            // A filter counts as applied as soon as at least one tag is selected.
            this.IsTagApplied = DocunetConfiguration.SelectedTags.Count > 0;

            // Keeps `IsTagApplied` and `IsTagFilterVisible` in step whenever the tag service saves
            // changes.
            this.tagService.OnSaveTagChanges += TagService_OnSaveTagChanges;

            // These three subscriptions are the only ones that `Destroy` removes.
            this.cleanerService.CleanupStatusChanged += CleanerService_CleanupStatusChanged;
            this.cleanerService.CleanupCompleted += CleanerService_CleanupCompleted;
            this.cleanerService.CleanupFailed += CleanerService_CleanupFailed;
        }

        /// <summary>
        /// The device status is matched case-insensitively against "yes", so "YES" counts; a null
        /// status gives false.
        /// </summary>
        public bool IsCrewNetAvailable
        {
            get { return string.Equals(this.userService.CurrentUser.CrewNetDeviceStatus, "yes", StringComparison.OrdinalIgnoreCase); }
        }

        /// <summary>
        /// Constrained internet counts as available, so a captive or limited connection still
        /// allows deletion.
        /// </summary>
        public bool ConnectionAvailable
        {
            get { return Connectivity.NetworkAccess == NetworkAccess.Internet || Connectivity.NetworkAccess == NetworkAccess.ConstrainedInternet; }
        }

        public bool IsSelected
        {
            get { return this.isSelected; }
            set
            {
                this.SetProperty(ref this.isSelected, value);
                this.RaisePropertyChanged(nameof(this.CurrentIcon));
            }
        }

        /// <summary>
        /// The getter reads the layout service, not a local field. The setter ignores a value equal
        /// to the current mode, so setting the same value twice does not start a second theme
        /// change.
        /// </summary>
        public bool NightMode
        {
            get { return this.layoutService.NightMode; }
            set
            {
                if (this.layoutService.NightMode != value)
                {
                    this.HandleNightModeChanged(value);
                    RaisePropertyChanged();
                }
            }
        }

        private bool includeDocumentsWithNoTagsSwitchEnabled;

        public bool CanDelete
        {
            // Deleting needs at least one profile and network access. Before Profiles is
            // loaded, deleting is not offered.
            get { return Profiles != null && Profiles.Any() && ConnectionAvailable; }
        }

        public bool CanChangeTheme
        {
            get { return canChangeTheme; }
            set { SetProperty(ref canChangeTheme, value); }
        }

        public bool IncludeDocumentsWithNoTagsSwitchEnabled
        {
            get { return includeDocumentsWithNoTagsSwitchEnabled; }
            set
            {
                SetProperty(ref includeDocumentsWithNoTagsSwitchEnabled, value);
                this.RaisePropertyChanged(nameof(this.CurrentIcon));
            }
        }

        /// <summary>
        /// Starting bounds for the zoom category dropdown; other code may replace them through the
        /// setter.
        /// </summary>
        private Rectangle zoomCategoryBounds = new Rectangle(160, 134, 140, 150);

        public Rectangle ZoomCategoryBounds
        {
            get { return zoomCategoryBounds; }
            set { SetProperty(ref zoomCategoryBounds, value); }
        }

        private string categoriesButton = "\uF0D7";

        public string CategoriesButton
        {
            get { return categoriesButton; }
            set { SetProperty(ref categoriesButton, value); }
        }

        private double revealPDFZoomCategories;

        public double RevealPDFZoomCategories
        {
            get { return revealPDFZoomCategories; }
            set { SetProperty(ref revealPDFZoomCategories, value); }
        }

        private bool showPDFZoomCategories;

        /// <summary>
        /// Drives two derived properties: `CategoriesButton` switches between two glyphs, and
        /// `RevealPDFZoomCategories` becomes 1 when shown and 0 when hidden.
        /// </summary>
        public bool ShowPDFZoomCategories
        {
            get { return showPDFZoomCategories; }
            set
            {
                SetProperty(ref showPDFZoomCategories, value);

                CategoriesButton = value ? "\uF0D8" : "\uF0D7";
                RevealPDFZoomCategories = showPDFZoomCategories ? 1 : 0;
            }
        }

        /// <summary>
        /// Holds "Settings" or "ManageProfiles"; `ManageProfiles` switches it to the second, and
        /// `ResetSettings` switches it back.
        /// </summary>
        private string pageDisplayed = "Settings";
        public string PageDisplayed
        {
            get { return pageDisplayed; }
            set
            {
                SetProperty(ref pageDisplayed, value);
            }
        }

        /// <summary>
        /// A change to this forwarded property goes through `DocunetWebViewService_PropertyChanged`
        /// and then `OnPropertyChanged`, which resets the page when settings become inactive.
        /// </summary>
        public bool IsSettingsActive
        {
            get { return this.docunetWebViewService.IsSettingsActive; }
        }

        private IList<UserProfile> profiles;

        /// <summary>
        /// Replaced by the constructor's background load, but refilled in place by `LoadProfiles`
        /// once it exists.
        /// </summary>
        public IList<UserProfile> Profiles
        {
            get { return this.profiles; }
            set { this.SetProperty(ref this.profiles, value); }
        }

        private bool emailingLogs;

        /// <summary>
        /// True only while logs are being zipped and sent; `EmailLogs` clears it in its `finally`
        /// block.
        /// </summary>
        public bool EmailingLogs
        {
            get { return this.emailingLogs; }
            set { this.SetProperty(ref this.emailingLogs, value); }
        }

        public string CurrentIcon
        {
            get
            {
                if (!this.IsSelected)
                {
                    return "ic_action_settings.png";
                }

                return "ic_action_settings_selected.png";
            }
        }

        /// <summary>
        /// Recomputed on each read from the update service; `DocunetWebViewService_PropertyChanged`
        /// raises it when either underlying flag changes.
        /// </summary>
        public bool UpdatesOrInstalls
        {
            get
            {
                return docunetUpdateService.DownloadingUpdates || docunetUpdateService.InstallingUpdates;
            }
        }

        private bool wasFullScreenActivated;

        private string buildNumber;

        public string BuildNumber
        {
            get { return this.buildNumber; }
            set { this.SetProperty(ref this.buildNumber, value); }
        }

        public string Version { get; private set; }

        private bool canUnpin = true;

        /// <summary>
        /// On UWP both the pin's visibility and the local flag must be true; on other platforms the
        /// local flag is ignored. `ViewInstalledDocuments` clears the flag on UWP.
        /// </summary>
        public bool CanUnpin
        {
            get
            {
                if (Device.RuntimePlatform == Device.UWP)
                {
                    return this.layoutService.PinIsVisible && canUnpin;
                }
                else
                {
                    return this.layoutService.PinIsVisible;
                }
            }
            set { this.SetProperty(ref this.canUnpin, value); }
        }

        /// <summary>
        /// On UWP this mirrors pin visibility. On other platforms the pin shows only in landscape
        /// and when the screen is not in compact split mode. `SplitModeChanged` and
        /// `OnDeviceOriented` re-raise it.
        /// </summary>
        public bool ShowPin
        {
            get
            {
                if (Device.RuntimePlatform == Device.UWP)
                {
                    return this.layoutService.PinIsVisible;
                }
                else
                {
                    return DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Landscape && !this.isSplit;
                }
            }
        }

        /// <summary>
        /// A non-null selection stores its key as text, so choosing "Scale By Height" (key 2)
        /// writes "2" to `PDFZoomToFit`. Null leaves the configuration as it was.
        /// </summary>
        public PDFZoomLevel SelectedPDFZoomLevel
        {
            get { return this.selectedPDFZoomLevel; }
            set
            {
                SetProperty(ref this.selectedPDFZoomLevel, value);
                if (value != null)
                {
                    DocunetConfiguration.PDFZoomToFit = value.Key.ToString();
                }
            }
        }

        public string CurrentUsername
        {
            get
            {
                return this.userService.CurrentUser.DisplayName;
            }
        }

        public string CurrentUserDesignator
        {
            get
            {
                return this.userService.CurrentUser.Designator;
            }
        }

        public string CurrentUserEndPoint
        {
            get { return this.userService.CurrentUser.EndPoint; }
        }

        /// <summary>
        /// The return value of `SetProperty` is not checked, so the configuration write and
        /// `SaveLayout` run on every assignment, even when the value is unchanged. The same holds
        /// for the three setters below.
        /// </summary>
        private double textScaleSliderIndex;
        public double TextScaleSliderIndex
        {
            get
            {
                return this.textScaleSliderIndex;
            }
            set
            {
                this.SetProperty(ref this.textScaleSliderIndex, value);
                DocunetConfiguration.TextSize = value;
                this.layoutService.SaveLayout();
            }
        }

        private double maxTabWidth;
        public double MaxTabWidth
        {
            get { return this.maxTabWidth; }
            set
            {
                this.SetProperty(ref this.maxTabWidth, value);
                DocunetConfiguration.MaxTabWidth = value;
                this.layoutService.SaveLayout();
            }
        }

        private bool enableScroll = true;

        public bool EnableScroll
        {
            get
            {
                return enableScroll;
            }
            set
            {
                this.SetProperty(ref enableScroll, value);
                DocunetConfiguration.EnableScroll = value;
                this.layoutService.SaveLayout();
            }
        }

        private bool enableTabTextSize;
        public bool EnableTabTextSize
        {
            get
            {
                return enableTabTextSize;
            }
            set
            {
                this.SetProperty(ref this.enableTabTextSize, value);
                this.DocunetConfiguration.EnableTabTextSize = value;
                this.layoutService.SaveLayout();
            }
        }

        private bool canResetCrewNet = true;
        public bool CanResetCrewNet
        {
            // Reports false while the local flag is cleared or while updates are downloading or
            // installing; the setter only changes the local flag.
            get { return canResetCrewNet && !UpdatesOrInstalls; }
            set
            {
                this.SetProperty(ref this.canResetCrewNet, value);
            }
        }

        private string resetCrewNetButtonText;
        public string ResetCrewNetButtonText
        {
            get { return resetCrewNetButtonText; }
            set
            {
                this.SetProperty(ref this.resetCrewNetButtonText, value);
            }
        }

        private bool isTagApplied;
        private bool isTagFilterVisible;
        private bool disableAddProfile = false;

        public bool IsTagApplied
        {
            get { return isTagApplied; }
            set
            {
                this.SetProperty(ref this.isTagApplied, value);
            }
        }

        public bool IsTagFilterVisible
        {
            get { return isTagFilterVisible; }
            set
            {
                this.SetProperty(ref this.isTagFilterVisible, value);
            }
        }

        public bool CanExecuteCommand { private get; set; }
        public ILayoutService LayoutService => this.layoutService;
        public IDocunetWebViewService DocunetWebViewService => this.docunetWebViewService;
        public IList<Tag> AllTags => this.tagService.AllTags;
        public IList<Tag> SelectedTags => this.tagService.SelectedTags;
        public DelegateCommand EnableScrollToggledCommand { get; set; }
        public DelegateCommand<SfSwitch> FullscreenRequestCommand { get; set; }
        public DelegateCommand<SettingsPageSlider> TextZoomChangedCommand { get; set; }
        public DelegateCommand<SettingsPageSlider> TextSizeChangedCommand { get; set; }
        public DelegateCommand ResetTextZoomCommand { get; set; }
        public DelegateCommand<View> ShowPDFZoomControlsCommand { get; set; }
        public DelegateCommand ManageProfilesCommand { get; set; }
        public DelegateCommand ResetCrewNetCommand { get; set; }
        public DelegateCommand ViewInstalledDocumentsCommand { get; set; }
        public DelegateCommand ResyncAnnotationsCommand { get; set; }
        public DelegateCommand CompactManualsCommand { get; set; }
        public DelegateCommand EmailLogsCommand { get; set; }
        public DelegateCommand ThirdPartyLicensesCommand { get; set; }
        public DelegateCommand BackButtonCommand { get; set; }
        public DelegateCommand<UserProfile> SelectProfileCommand { get; set; }
        public DelegateCommand<UserProfile> DeleteProfileCommand { get; set; }
        public DelegateCommand AddProfileCommand { get; set; }
        public DelegateCommand FilterTagsCommand { get; set; }
        /// <summary>
        /// Reads and writes straight through to the web-view service, which `ResetSettings` also
        /// checks and clears.
        /// </summary>
        public bool WasPreviouslyUnPinned
        {
            get => this.docunetWebViewService.PreviouslyUnpinned;
            set => this.docunetWebViewService.PreviouslyUnpinned = value;
        }
        public string CurrentDeviceId => this.userService.CurrentUser.DeviceID;

        /// <summary>
        /// Reads all stored profiles again with the current device's profile first, the same
        /// ordering the constructor uses.
        /// </summary>
        public void LoadProfiles()
        {
            var profiles = this.persistenceService.GetAllRecords<UserProfile, IUserProfileRecord>()
                    .OrderByDescending(u => this.userService.CurrentUser.DeviceID.Equals(u.DeviceID))
                   .ToList();
            // The constructor's background load may not have set Profiles yet.
            if (this.Profiles == null)
            {
                this.Profiles = profiles;
                return;
            }
            // When a list already exists it is emptied and refilled in place rather than replaced,
            // so this path raises no `PropertyChanged` for `Profiles`.
            this.Profiles.Clear();
            foreach (var profile in profiles)
            {
                this.Profiles.Add(profile);
            }
        }

        /// <summary>
        /// With a tick of 1 the slider value is rounded to a whole number: 112.6 becomes 113.
        /// `Math.Round` rounds halves to even, so 112.5 becomes 112 and 113.5 becomes 114. The
        /// configuration is written only when the rounded value differs, and the zoom timer
        /// publishes it on its next tick.
        /// </summary>
        public void HandleTextZoomRequest(double sliderValue)
        {
            double tickVal = 1;

            double newValue = Math.Round(sliderValue / tickVal);
            double SliderValue = newValue * tickVal;
            if (DocunetConfiguration.HtmlTextZoom != SliderValue)
            {
                DocunetConfiguration.HtmlTextZoom = SliderValue;
            }
        }

        /// <summary>
        /// Detaches the cleaner-service handlers so that service stops calling into this object
        /// after it is destroyed.
        /// </summary>
        public override void Destroy()
        {
            base.Destroy();
            this.cleanerService.CleanupStatusChanged -= this.CleanerService_CleanupStatusChanged;
            this.cleanerService.CleanupCompleted -= this.CleanerService_CleanupCompleted;
            this.cleanerService.CleanupFailed -= this.CleanerService_CleanupFailed;
        }

        /// <summary>
        /// Runs for every property notification this object raises, including names forwarded from
        /// the services.
        /// </summary>
        protected override void OnPropertyChanged(PropertyChangedEventArgs args)
        {
            base.OnPropertyChanged(args);

            switch (args.PropertyName)
            {
                // When settings become inactive the page returns to its main view without the
                // back-button unpin logic. `CanDelete` is re-raised either way, since its inputs
                // may have changed while the page was hidden.
                case nameof(this.IsSettingsActive):
                    if (!this.IsSettingsActive)
                    {
                        this.ResetSettings(false);
                    }
                    this.RaisePropertyChanged(nameof(this.CanDelete));
                    break;
            }
        }

        private void TagService_OnSaveTagChanges(object sender, EventArgs e)
        {
            this.IsTagApplied = DocunetConfiguration.SelectedTags.Count > 0;
            this.IsTagFilterVisible = this.tagService.AllTags.Count > 0;
        }

        /// <summary>
        /// The button is disabled and relabeled first, and `finally` restores both on every path:
        /// success, cancel, offline or exception. The flow is: check connectivity, confirm with the
        /// user, delete the documents (logging how many were removed), then download again with
        /// `true` and log how many saved documents result. Exceptions are logged only; no alert is
        /// shown for them.
        /// </summary>
        private async Task ResetCrewNet()
        {
            this.CanResetCrewNet = false;
            this.ResetCrewNetButtonText = ResetCrewNetRunningLabel;
            try
            {
                if (this.networkService.CheckConnectivity())
                {
                    var condfirmResetCrewNet = await this.pageDialogService.DisplayAlertAsync(ResetCrewNetLabel, "Are you sure you want to reset CrewNet?", "Reset", "Cancel");
                    if (condfirmResetCrewNet)
                    {
                        var noticesRemovedCount = await this.docunetUpdateService.ResetCrewNetDocuments();

                        this.LoggerFacade.LogWithExtra("CrewNet reset delete completed", new Dictionary<string, string> { { "notices Removed", noticesRemovedCount.ToString() } });

                        // A false result means the delete already happened but nothing was
                        // downloaded, and the user is told so in the else branch.
                        var resetCrewNetDownloadResult = await this.docunetUpdateService.GetCrewnetUpdatesAsync(true);

                        if (resetCrewNetDownloadResult)
                        {
                            var noticesDownloadedCount = this.documentService.GetSavedCrewNetDocuments().Count;

                            this.LoggerFacade.LogWithExtra("CrewNet reset download completed", new Dictionary<string, string> { { "notices Downloaded", noticesDownloadedCount.ToString() } });

                            await this.pageDialogService.DisplayAlertAsync(ResetCrewNetLabel, "CrewNet reset completed.", "Dismiss");
                        }
                        else
                        {
                            await this.pageDialogService.DisplayAlertAsync(ResetCrewNetLabel, "CrewNet reset did not download notices.", "Dismiss");
                        }
                    }
                }
                else
                {
                    await this.pageDialogService.DisplayAlertAsync(ResetCrewNetLabel, "DocuNet needs to be online in order to reset CrewNet.", "Dismiss");
                }
            }
            catch (Exception ex)
            {
                this.LoggerFacade.LogException(ex, "Error resetting CrewNet");
            }
            finally
            {
                this.CanResetCrewNet = true;
                this.ResetCrewNetButtonText = ResetCrewNetLabel;
            }
        }

        private async Task SelectDocumentTagsAsync()
        {
            await this.NavigationService.NavigateAsync("DocumentTagsPopup");
        }

        /// <summary>
        /// Resets both controls: `HtmlTextZoom` goes back to 100, which the zoom timer then
        /// publishes, and the scale slider goes back to 1, which also saves the layout.
        /// </summary>
        private void HandleTextSizeRequest()
        {
            this.HandleTextZoomRequest(100);
            this.TextScaleSliderIndex = 1;
        }

        private bool isSplit;

        /// <summary>
        /// Only compact mode counts as split; any other mode lets the pin show again in landscape.
        /// </summary>
        private void SplitModeChanged(ScreenSplitMode splitMode)
        {
            this.isSplit = splitMode == ScreenSplitMode.Compact;
            this.RaisePropertyChanged(nameof(this.ShowPin));
        }

        /// <summary>
        /// Adds the options in display order with their keys: Full Scale (3), then width (1), then
        /// height (2). Each one is marked selected when its key, as text, equals `PDFZoomToFit`.
        /// </summary>
        private void BuildZoomLevels(bool nightMode)
        {
            ZoomLevels.Clear();

            ZoomLevels.Add(new PDFZoomLevel(DocunetConfiguration)
            {
                Title = "Full Scale",
                Key = 3,
                Selected = DocunetConfiguration.PDFZoomToFit == "3",
                DayImageName = "ic_scale_pdf_full.png",
                NightImageName = "ic_scale_pdf_full_nightmode.png",
            });

            ZoomLevels.Add(new PDFZoomLevel(DocunetConfiguration)
            {
                Key = 1,
                Title = "Scale By Width",
                Selected = DocunetConfiguration.PDFZoomToFit == "1",
                DayImageName = "ic_scale_pdf_width.png",
                NightImageName = "ic_scale_pdf_width_nightmode.png",
            });

            ZoomLevels.Add(new PDFZoomLevel(DocunetConfiguration)
            {
                Title = "Scale By Height",
                Key = 2,
                Selected = DocunetConfiguration.PDFZoomToFit == "2",
                DayImageName = "ic_scale_pdf_height.png",
                NightImageName = "ic_scale_pdf_height_nightmode.png",
            });

            // Only fills an empty selection. If `PDFZoomToFit` is "1", the width option is chosen;
            // if it matches no key, for example "0", the selection stays null.
            if (this.SelectedPDFZoomLevel == null)
                this.SelectedPDFZoomLevel = ZoomLevels.FirstOrDefault(z => z.Key.ToString() == DocunetConfiguration.PDFZoomToFit);
        }

        private void OnDeviceOriented(DisplayOrientation orientation)
        {
            this.RaisePropertyChanged(nameof(this.ShowPin));
        }

        private void Connectivity_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            RaisePropertyChanged(nameof(ConnectionAvailable));
        }

        private Timer zoomTimer;

        /// <summary>
        /// The work is queued to the main thread because it changes bound properties. `ToList`
        /// takes a snapshot of the documents before iterating. Documents flagged as the `IsCrewNet`
        /// or `IsBranding` kind, and those that are not `HDocument`, contribute no tags.
        /// </summary>
        private void BuildTagLists()
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                List<Tag> selectedTags = new List<Tag>();
                var allTags = new List<Tag>();

                foreach (var document in this.documentService.Documents.Where(d => !d.IsCrewNet() && !d.IsBranding()).ToList())
                {
                    if (document is HDocument documents)
                    {
                        var documentDetails = documents.Contents as HDocumentResponse;
                        if (documentDetails.Tags != null && documentDetails.Tags.Any()) 
                        {
                            foreach (var fileTags in documentDetails.Tags)
                            {
                                this.tagService.AddTag(fileTags);
                            }
                        }
                    }
                }

                // With no tag selected, the switch is disabled and `IncludeDocumentsWithNoTags` is
                // forced to true, so untagged documents stay included while no filter is active.
                if (this.tagService.SelectedTags.Count() == 0)
                {
                    IncludeDocumentsWithNoTagsSwitchEnabled = false;
                    DocunetConfiguration.IncludeDocumentsWithNoTags = true;
                }
                else
                {
                    IncludeDocumentsWithNoTagsSwitchEnabled = true;
                }
                IsTagFilterVisible = this.tagService.AllTags.Count() > 0;
            });
        }

        /// <summary>
        /// Records fullscreen changes reported by the event aggregator, so the configuration
        /// matches the actual display state.
        /// </summary>
        private void FullScreenActivated(bool isFullScreen)
        {
            wasFullScreenActivated = isFullScreen;
            DocunetConfiguration.Fullscreen = wasFullScreenActivated;
        }

        /// <summary>
        /// Settings-active, configuration and connectivity changes are forwarded under the same
        /// name. The two update flags instead map to the derived `UpdatesOrInstalls` and
        /// `CanResetCrewNet`.
        /// </summary>
        private void DocunetWebViewService_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(this.IsSettingsActive):
                case nameof(this.DocunetConfiguration):
                case "ConnectivityAvailable":
                    this.RaisePropertyChanged(e.PropertyName);
                    break;
                case "DownloadingUpdates":
                case "InstallingUpdates":
                    this.RaisePropertyChanged(nameof(this.UpdatesOrInstalls));
                    this.RaisePropertyChanged(nameof(this.CanResetCrewNet));
                    break;
            }
        }

        /// <summary>
        /// Set by `DisableAddProfileEvent`. Once true, `NavigateToAddUserPage` returns at once.
        /// </summary>
        private void HandleDisableProfile(bool disable)
        {
            this.disableAddProfile = disable;
        }

        /// <summary>
        /// The method is `async void` because it is called from a command, so exceptions after an
        /// `await` are not caught here. The connectivity check comes before any teardown, so an
        /// offline device keeps its current session.
        /// </summary>
        private async void NavigateToAddUserPage()
        {
            if (this.disableAddProfile)
            {
                return;
            }

            if (!this.networkService.CheckConnectivity())
            {
                await this.pageDialogService.DisplayAlertAsync("Error", "Connection to the Network has been lost. Check your connection and try again.", "Ok");
                return;
            }

            this.layoutService.RemoveConfigChangeListener();
            this.docunetWebViewService.IsNavigating = true;

            this.networkService.ResetNetworkForNewUser();
            this.EventAggregator.GetEvent<ReinstantiateSingletonsEvent>().Publish();
            this.EventAggregator.GetEvent<ResetCronScheduler>().Publish();

            if (this.NavigationService != null)
            {
                await this.NavigationService.NavigateAsync("AuthenticationPage");
            }
        }

        /// <summary>
        /// A device with a single user must be online to delete it; offline, the call returns
        /// silently. `AvailableUpdates` is cleared before the confirmation, so it is empty even if
        /// the user cancels.
        /// </summary>
        private async void DeleteUserProfile(UserProfile profile)
        {
            if (this.userService.AllUsers.Count() == 1)
            {
                if (!this.networkService.CheckConnectivity())
                {
                    return;
                }
            }

            this.LoggerFacade.Log("A unregistration was requested.", Category.Warn, Priority.Medium);

            this.docunetUpdateService.AvailableUpdates.Clear();

            var confirmed = await this.pageDialogService.DisplayAlertAsync("Warning!", "Deleting this profile will delete all associated documents from this device.\nTo restore them you will need to be online to register again and download the relevant documents.\nAre you sure you want to continue?", "Yes", "Cancel");

            if (confirmed)
            {
                await this.docunetUpdateService.RemoveProfileAsync(profile);
                var savedTabs = this.tabService.GetSavedTabs(profile.DeviceID);

                // Open document tabs are closed only when the deleted profile belongs to the
                // signed-in user; tabs saved for other profiles are left alone.
                if (this.userService.CurrentUserId == profile.DeviceID)
                {
                    var docsToClose = new List<IDocument>();

                    foreach (var tab in savedTabs)
                    {
                        var position = tab.CurrentPosition;
                        var currentTabDoc = position?.GetDocument();

                        if (currentTabDoc != null && !"BRANDING".Equals(currentTabDoc))
                        {
                            docsToClose.Add(currentTabDoc);
                        }
                    }

                    foreach (var doc in docsToClose)
                    {
                        await this.docunetUpdateService.CloseOpenDocumentTabs(doc.Response, profile.DeviceID, false, true);
                    }
                }


                // The deleted profile is passed to the unregistration page under the key
                // "profile".
                var parameters = new NavigationParameters();
                parameters.Add("profile", profile);

                this.docunetWebViewService.IsNavigating = true;

                this.layoutService.RemoveConfigChangeListener();

                this.EventAggregator.GetEvent<ReinstantiateSingletonsEvent>().Publish();
                this.EventAggregator.GetEvent<ResetCronScheduler>().Publish();

                if (this.NavigationService != null)
                {
                    await this.NavigationService.NavigateAsync("UnregistrationPage", parameters);
                }
            }

            // Runs whether or not the deletion was confirmed, so the list reflects the stored
            // records afterwards.
            this.LoadProfiles();
        }

        /// <summary>
        /// The unpinned pane is restored only on a back-button press, when it was previously
        /// unpinned, on a non-phone device that is not in portrait. Restoring it clears the flag
        /// and `LeftPinned`. Every call then publishes `SelectCurrentPageEvent`.
        /// </summary>
        private void ResetSettings(bool backButton)
        {
            this.PageDisplayed = "Settings";

            if (backButton && this.docunetWebViewService.PreviouslyUnpinned
                && Device.Idiom != TargetIdiom.Phone
                && App.Orientation != DisplayOrientation.Portrait)
            {
                this.docunetWebViewService.PreviouslyUnpinned = false;
                DocunetConfiguration.LeftPinned = false;
                this.EventAggregator.GetEvent<ShowLeftPaneUnpinnedEvent>().Publish();
            }

            this.EventAggregator.GetEvent<SelectCurrentPageEvent>().Publish();
        }

        private async Task ViewThirdPartyLicenses()
        {
            await this.NavigationService.NavigateAsync("ThirdPartyLicensesPopup");
        }

        /// <summary>
        /// Blocks adding profiles through the event aggregator before showing the profile list;
        /// this class's own subscription sets `disableAddProfile`.
        /// </summary>
        private void HandleDisplayManageProfiles()
        {
            this.EventAggregator.GetEvent<DisableAddProfileEvent>().Publish(true);
            this.ManageProfiles();
        }

        /// <summary>
        /// Publishes the new page name so the detail area switches to the profile list.
        /// </summary>
        private void ManageProfiles()
        {
            this.PageDisplayed = "ManageProfiles";
            this.EventAggregator.GetEvent<UpdateDetailEvent>().Publish(this.PageDisplayed);
        }

        /// <summary>
        /// On UWP the left pane is pinned and unpinning is disabled before navigating, which
        /// changes what `CanUnpin` reports.
        /// </summary>
        private void ViewInstalledDocuments()
        {
            if (Device.RuntimePlatform == Device.UWP)
            {
                this.CanUnpin = false;
                this.EventAggregator.GetEvent<PinorUnpinLeftPaneEvent>().Publish(true);
            }

            this.EventAggregator.GetEvent<NavigateDetailToPage>().Publish(typeof(InstallsDetailPage));
            this.EventAggregator.GetEvent<UpdateDetailEvent>().Publish("ViewInstalls");
        }

        /// <summary>
        /// `IsNavigating` is set before the login attempt. On failure it is cleared again and an
        /// alert is shown, and none of the teardown events are published.
        /// </summary>
        private async Task NavigateToProfile(UserProfile profile)
        {
            this.LoggerFacade.LogWithExtra("Logging in as", new Dictionary<string, string> { { "name", profile.FullName } });
            this.EventAggregator.GetEvent<SwitchProfileEvent>().Publish();
            this.docunetUpdateService.AvailableUpdates.Clear();
            this.docunetWebViewService.IsNavigating = true;

            if (this.userService.AttemptToLogin(profile, false))
            {
                this.layoutService.RemoveConfigChangeListener();
                this.EventAggregator.GetEvent<ReinstantiateSingletonsEvent>().Publish();
                this.EventAggregator.GetEvent<ResetCronScheduler>().Publish();

                var parameters = new NavigationParameters();
                parameters.Add("userService", this.userService);

                if (this.NavigationService != null)
                {
                    await this.NavigationService.NavigateAsync("ChangeUsersPage", parameters);
                }
            }
            else
            {
                this.docunetWebViewService.IsNavigating = false;
                await this.pageDialogService.DisplayAlertAsync("Error", $"Failed to login as {profile?.FullName}", "Ok");
            }
        }

        /// <summary>
        /// Does nothing while annotations are disabled, so the disable flag passed on is always
        /// false here.
        /// </summary>
        private async Task ResyncAnnotations()
        {
            if (!DocunetConfiguration.DisableAnnotations)
                await this.annotateService.SyncAnnotations(true, DocunetConfiguration.DisableAnnotations, DocunetConfiguration.DeleteAnnotations);
        }

        /// <summary>
        /// The show event fires before the await. The matching hide comes from
        /// `CleanerService_CleanupCompleted` or `CleanerService_CleanupFailed`, not from this
        /// method.
        /// </summary>
        private async Task CompactDocuments()
        {
            ShowDocumentCleanup?.Invoke(this, new EventArgs());
            await cleanerService.CleanDocuments();
        }

        private string GetChainStart(string chain)
        {
            var subChain = chain.Split('-');
            return subChain.Length > 2 ? subChain[0] : string.Empty;
        }

        /// <summary>
        /// The message-queue report runs before `EmailingLogs` turns on. The zipped logs go to the
        /// app service, which returns a pair: the first item is success and the second a message.
        /// On failure the user is alerted and the message is logged; exceptions are only logged;
        /// `finally` always clears the flag.
        /// </summary>
        private async Task EmailLogs()
        {
            try
            {
                await this.docunetUpdateService.ReportOnWhatIsLeftInMessageQueue();

                this.EmailingLogs = true;
                var result = await this.storageService.ZipLogFiles();

                var emailResult = await this.AppService.EmailLogs(result.Path, this.userService.CurrentUser);

                if (emailResult.Item1 == false)
                {
                    await this.pageDialogService.DisplayAlertAsync("Email Logs", "The Viewer was not able to send mail.\nConfirm that an email account been set up on this device?", "Ok");
                    this.LoggerFacade.LogWithExtra("Email Logs failed", new Dictionary<string, string> { { "message", emailResult.Item2 } }, Category.Exception, Priority.High);
                }
            }
            catch (Exception ex)
            {
                this.LoggerFacade.LogException(ex, "Error Emailing Logs");
            }
            finally
            {
                this.EmailingLogs = false;
            }
        }

        /// <summary>
        /// Starts at 0, so the first tick publishes the configured zoom unless it is 0.
        /// </summary>
        private double lastZoomRequest = 0;

        /// <summary>
        /// Runs on the timer thread. If the zoom goes 100, 100, 120, only the first 100 and the 120
        /// are published.
        /// </summary>
        private void ZoomRequest(object sender, ElapsedEventArgs e)
        {
            double zoom = this.DocunetConfiguration.HtmlTextZoom;

            if (zoom != lastZoomRequest)
            {
                this.lastZoomRequest = zoom;
                this.EventAggregator.GetEvent<HandleTextZoomEvent>().Publish(zoom);
            }
        }

        /// <summary>
        /// A null switch state counts as off. If no `IDisplayConfiguration` is registered, neither
        /// the display nor the configuration changes.
        /// </summary>
        private void ToggleFullscreen(SfSwitch zwitch)
        {
            var isFullscreen = zwitch.IsOn.GetValueOrDefault();

            var displayConfig = DependencyService.Get<IDisplayConfiguration>();

            if (displayConfig == null)
            {
                return;
            }

            if (isFullscreen)
            {
                displayConfig.SwitchFullscreen();
            }
            else
            {
                displayConfig.SwitchNormal();
            }

            this.DocunetConfiguration.Fullscreen = isFullscreen;
        }

        private void HandleEnableScrollChanged()
        {
        }

        /// <summary>
        /// Disables the theme switch, then asks the layout service for the night or day theme by
        /// code. `LayoutService_OnNightModeEnabled` enables the switch again when the service
        /// reports back.
        /// </summary>
        private void HandleNightModeChanged(bool nightModeEnabled)
        {
            this.CanChangeTheme = false;

            this.LoggerFacade?.LogWithExtra("Setting night mode", new Dictionary<string, string>() { { "isnightmode", nightModeEnabled.ToString() } });

            if (nightModeEnabled)
            {
                this.layoutService.ChangeTheme("vnt");
            }
            else
            {
                this.layoutService.ChangeTheme("vt");
            }
        }

        /// <summary>
        /// Always closes the dropdown; the value "-1" means close without changing the zoom key,
        /// and any other value is stored as the new `PDFZoomToFit`.
        /// </summary>
        private void ResetPDFZoomCategoriesArrow(string val)
        {
            ShowPDFZoomCategories = false;
            if (val != "-1")
                DocunetConfiguration.PDFZoomToFit = val;
        }

        /// <summary>
        /// The alert is started but not awaited, so the handler returns before the user dismisses
        /// it.
        /// </summary>
        private void CleanerService_CleanupFailed(object sender, EventArgs e)
        {
            HideDocumentCleanup?.Invoke(this, e);
            this.pageDialogService.DisplayAlertAsync("Settings", "Document clean up failed.", "Dismiss");
        }
        private void CleanerService_CleanupCompleted(object sender, EventArgs e)
        {
            HideDocumentCleanup?.Invoke(this, e);
            this.pageDialogService.DisplayAlertAsync("Settings", "Document clean up completed.", "Dismiss");
        }
        /// <summary>
        /// Copies the cleaner's current status text into a bound property so the progress view can
        /// show it.
        /// </summary>
        private void CleanerService_CleanupStatusChanged(object sender, EventArgs e)
        {
            CleanStatusMessage = this.cleanerService.StatusMessage;
        }

        /// <summary>
        /// Re-raises the properties whose values depend on the theme, forwards the new mode to
        /// other subscribers, and only then enables the theme switch again.
        /// </summary>
        private void LayoutService_OnNightModeEnabled(object sender, bool e)
        {
            RaisePropertyChanged("NightMode");
            RaisePropertyChanged("SelectedPDFZoomLevel");
            RaisePropertyChanged("UpdatesOrInstalls");

            EventAggregator.GetEvent<HandleNightModeChangedEvent>().Publish(e);
            CanChangeTheme = true;
        }

        private string cleanupStatusMessage;

        public string CleanStatusMessage
        {
            get { return cleanupStatusMessage; }
            set { SetProperty(ref this.cleanupStatusMessage, value); }
        }

        public class ObservableCollectionRangeItems : ObservableCollection<Range.Items>
        {
            public ObservableCollectionRangeItems()
            {
            }
        }

        /// <summary>
        /// Each item keeps the configuration it was built with, so `Image` picks the night or day
        /// file at the moment it is read. `Notify` raises changes for `Image` and
        /// `BackgroundColour`, so bindings re-read them. The `Selected` setter raises its change
        /// even when the value is unchanged.
        /// </summary>
        public class PDFZoomLevel : INotifyPropertyChanged
        {
            private readonly DocunetConfiguration config;

            public event PropertyChangedEventHandler PropertyChanged;

            public PDFZoomLevel(DocunetConfiguration config)
            {
                this.config = config;
            }

            public string DayImageName { get; set; }
            public string NightImageName { get; set; }
            /// <summary>
            /// Looked up in the application resources on each read rather than stored, so it
            /// follows whatever the resource holds at that moment.
            /// </summary>
            public Color BackgroundColour => (Color)Application.Current.Resources["inactiveBackground"];
            public ImageSource Image => StaticMethods.GetImagePath(this.config.NightMode ? this.NightImageName : this.DayImageName);

            public string Title { get; set; }
            public int Key { get; set; }

            private bool selected;
            public bool Selected
            {
                get { return selected; }
                set
                {
                    selected = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Selected)));
                }
            }

            public void Notify()
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Image)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(BackgroundColour)));
            }
        }
    }
}
