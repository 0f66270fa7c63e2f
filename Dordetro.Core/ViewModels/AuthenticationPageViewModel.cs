/*
 * Drives the login page. It picks a server URL from a small table of named environments and lets
 * the user swap a settings panel in place of the web view. It also takes a user obtained elsewhere
 * through a registration check, licence fetch, login, profile restore or first-login event,
 * storage setup and navigation to the app's base path. HandleUserObtainedAsync is that main path;
 * it sets IsLoading, whose setter re-raises change notices for the derived button flags. The
 * bundle identifier, read once in the constructor, decides whether the URL can change and whether
 * buttons are enabled at all. Settings changes are broadcast through a static delegate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Plugin.Permissions;
using Prism.Commands;
using Prism.Logging;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Events;
using Prism.Services;
using Realms;
using Dordetro.Core.Events;
using Dordetro.Core.Model.AppData;
using Dordetro.Core.Services.Interfaces;
using Dordetro.Core.Utilities.General;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Dordetro.Core.ViewModels {
    public class AuthenticationPageViewModel : BindableBase, IDestructible {

        /// <summary>
        /// Environment keys; each indexes knownUrls, and the same strings are listed in
        /// _urlPickerKeys, so all three places must stay in step.
        /// </summary>
        private const string LIVE = "Live";
        private const string UAT = "UAT";
        private const string TESTA = "TestA";
        private const string TESTB = "TestB";


        public delegate void SettingsUpdateDelegate();
        /// <summary>
        /// Static, so one invocation list is shared by every instance; UpdateSettings fires it with
        /// no arguments, and a handler stays attached until it is removed.
        /// </summary>
        public static SettingsUpdateDelegate OnSettingsUpdated;

        private readonly IUserService userService;
        private readonly INetworkService networkService;
        private readonly IDordetroService dordetroService;
        private readonly ILoggingService loggerFacade;
        private readonly INavigationService navigationService;
        private readonly IPageDialogService pageDialogService;
        private readonly IStorageService storageService;
        private readonly IAppService appService;
        private readonly Dictionary<string, string> knownUrls;
        private bool enableButtons = true;


        public bool WebviewVisible {
            get => webviewVisible;
            set => SetProperty(ref webviewVisible, value);
        }

        public Thickness SafeInsetThickness {
            // The getter reads the application's current bottom inset on every access rather than
            // returning _safeInsetThickness.
            get => new Thickness(0, 0, 0, DordetroPrismApplication.SafeInsetsTopBottomDP);
            set => SetProperty(ref _safeInsetThickness, value);
        }

        private bool webviewVisible = true;

        private string serverUrl = "https://usernet.example";
        public string ServerUrl {
            get => serverUrl;
            set => SetProperty(ref serverUrl, value);
        }

        private string _bundleId = "";
        public string BundleId {
            get => _bundleId;
            set => SetProperty(ref _bundleId, value);
        }

        private Thickness _safeInsetThickness = new Thickness(0, 0, 0, DordetroPrismApplication.SafeInsetsTopBottomDP);

        public AuthenticationPageViewModel(
            IUserService userService,
            INetworkService networkService,
            IEventAggregator eventAggregator,
            IDordetroService dordetroService,
            ILoggingService loggerFacade,
            INavigationService navigationService,
            IPageDialogService pageDialogService,
            IStorageService storageService,
            IAppService appService
            ) {

            this.loggerFacade = loggerFacade;

            this.userService = userService;
            this.networkService = networkService;
            this.dordetroService = dordetroService;
            this.navigationService = navigationService;
            EventAggregator = eventAggregator;
            this.pageDialogService = pageDialogService;
            this.storageService = storageService;
            this.appService = appService;

            // UrlItemSelected looks the picker's selection up here, so every picker key needs an
            // entry or the lookup throws KeyNotFoundException.
            knownUrls = new Dictionary<string, string> {
                { LIVE, "https://usernet.example" },
                { UAT, "https://usernet-uata.example" },
                { TESTA, "https://usernet-testa.example" },
                { TESTB, "https://usernet-testb.example" }
            };

            ServerUrl = knownUrls[DefaultPickerKey];

            ToggleSettingsCommand = new DelegateCommand(DisplaySettings);
            UpdateSettingsCommand = new DelegateCommand(UpdateSettings);
            CancelCommand = new DelegateCommand(CancelNewUser);
            // ToList copies the ordering into a new list with the most recent login first, so
            // later changes to AllUsers appear only when Profiles is set again.
            Profiles = userService.AllUsers.OrderByDescending(f => f.LastLogin).ToList();

            // BundleId must be assigned before GetEnableButtons runs, since that method branches
            // on it; the two exact sms identifiers then pin the server, release to the live URL
            // and test to the UAT one.
            BundleId = appService.GetiOSBundleIdentifer();
            if (!GetEnableButtons()) {
                if (String.Equals(BundleId, "com.dordetro.sms", StringComparison.InvariantCultureIgnoreCase)) {

                    ServerUrl = "https://usernet.example";
                }
                if (String.Equals(BundleId, "com.dordetro.sms.test", StringComparison.InvariantCultureIgnoreCase)) {
                    ServerUrl = "https://usernet-uata.example";
                }
            }
        }

        private IList<string> _urlPickerKeys = new List<string>{ "Live","UAT","TestA", "TestB" };
        public IList<string> UrlPickerKeys {
            get => _urlPickerKeys;
            set => SetProperty(ref _urlPickerKeys, value);
        }

        public IEventAggregator EventAggregator { get; }

        public string DefaultPickerKey {
            get => LIVE;
        }

        private string _loadingText = "Loading...";
        public string LoadingText {
            get => _loadingText;
            set => SetProperty(ref _loadingText, value);
        }

        private bool _isLoading = true;
        /// <summary>
        /// EnableButtons, HasUsersToSelect and CanCancel are computed from IsLoading, so their
        /// notices are raised by hand after every set, even when the value did not change.
        /// </summary>
        public bool IsLoading {
            get => _isLoading;
            set {
                SetProperty(ref _isLoading, value);
                RaisePropertyChanged("EnableButtons");
                RaisePropertyChanged("HasUsersToSelect");
                RaisePropertyChanged("CanCancel");
            }
        }

        public bool SettingsVisible {
            get { return settingsVisible; }
            set {
                SetProperty(ref settingsVisible, value);
            }
        }

        bool settingsVisible = false;

        public System.Collections.Generic.IList<UserProfile> Profiles {
            get { return profiles; }
            set {
                SetProperty(ref profiles, value);
            }
        }

        /// <summary>
        /// Needs at least two profiles, so a single saved profile gives false whatever the loading
        /// state.
        /// </summary>
        public bool HasUsersToSelect {
            get => Profiles.Count > 1 && EnableButtons;
        }

        IList<UserProfile> profiles;

        /// <summary>
        /// True only when some profile has Valid set and buttons are enabled.
        /// </summary>
        public bool CanCancel {
            get => CheckIfUserValid() && EnableButtons;

        }

        /// <summary>
        /// When IsLoading is false, waiting on connection, etc, these are enabled again.
        /// </summary>
        public bool EnableButtons {
            get => GetEnableButtons();
        }

        public DelegateCommand ToggleSettingsCommand {
            get => toggleSettingsCommand;
            set => SetProperty(ref toggleSettingsCommand, value);
        }
        public DelegateCommand UpdateSettingsCommand {
            get => updateSettingsCommand;
            set => SetProperty(ref updateSettingsCommand, value);
        }
        public DelegateCommand CancelCommand {
            get => cancelCommand;
            set => SetProperty(ref cancelCommand, value);
        }

        DelegateCommand cancelCommand;
        DelegateCommand updateSettingsCommand;
        DelegateCommand toggleSettingsCommand;
        /// <summary>
        /// Bundles containing "sms" in any case are decided by name alone: the two exact locked
        /// identifiers give false and any other sms identifier gives true even while loading, e.g.
        /// "com.dordetro.sms.beta" gives true. Every other bundle, including an empty one, gives
        /// !IsLoading.
        /// </summary>
        public bool GetEnableButtons() {
            if (!String.IsNullOrEmpty(this.BundleId) && this.BundleId.Contains("sms", StringComparison.InvariantCultureIgnoreCase)) {

                if (String.Equals(BundleId, "com.dordetro.sms", StringComparison.InvariantCultureIgnoreCase) ||
                        String.Equals(BundleId, "com.dordetro.sms.test", StringComparison.InvariantCultureIgnoreCase)) {
                    return false;
                }
                return true;
            } else {
                return !IsLoading;
            }

        }
        public void Destroy() {
        }

        /// <summary>
        /// For the two locked bundles the selection is ignored and the pinned URL stays; otherwise
        /// the selected item is cast to string and used as a knownUrls key.
        /// </summary>
        public void UrlItemSelected(Picker urlPicker) {
            if (!String.Equals(BundleId, "com.dordetro.sms", StringComparison.InvariantCultureIgnoreCase) &&
                !String.Equals(BundleId, "com.dordetro.sms.test", StringComparison.InvariantCultureIgnoreCase)) {
                ServerUrl = knownUrls[(string)urlPicker.SelectedItem];
            }
        }

        /// <summary>
        /// Only on Android and for one exact, case-sensitive application name is permission checked
        /// first; if it is refused, the app navigates to the permission page and returns without
        /// calling Init.
        /// </summary>
        private async Task SetUpStorageService() {
            if (Device.RuntimePlatform == Device.Android) {
                if (dordetroService.CurrentApplication.ApplicationName.Equals("docunet")) {
                    if (!await storageService.GetStoragePermissions()) {
                        if (navigationService != null) {
                            await navigationService.NavigateAsync("AndroidStoragePermissionPage");
                        }
                        return;
                    }
                }
            }
            await storageService.Init();
        }

        /// <summary>
        /// Hides the web view and settings, then runs strictly in order: registration check,
        /// licence fetch, login, then either profile restore or the first-login event, storage
        /// setup and navigation. An existing user is matched before login so its stored device ID
        /// can be reported.
        /// </summary>
        internal async Task HandleUserObtainedAsync(UserProfile user) {

            IsLoading = true;
            WebviewVisible = false;
            SettingsVisible = false;

            loggerFacade.LogWithExtra("Contacting Usernet for user details", new Dictionary<string, string> {
                { "deviceId", user.DeviceID },
                { "displayname", user.DisplayName}
            }, Category.Info, Priority.Medium);

            LoadingText = "Contacting UserNet...";
            var registered = await networkService.IsUserRegistered(user);

            // Only Yes continues; every other result, including a failure to reach the server,
            // ends at the unregistration page.
            switch (registered) {
                case UserUtils.UserRegistered.Yes:
                    break;
                default:
                    loggerFacade.Log("User not registered", Category.Warn, Priority.High);
                    if (navigationService != null) {
                        // The error message travels URL-encoded in the query string.
                        await navigationService.NavigateAsync("UnregistrationPage?error=Could%20not%20contact%20UserNet%2C%20please%20try%20again%20later.");
                    }
                    return;
            }

            // The licence is fetched before login; its result isn't used here.
            await networkService.GetCrewNetLicenceAsync(user);
            loggerFacade.Log("Authenticating and launching", Category.Info, Priority.Medium);

            if (userService.DoesUserAlreadyExist(user)) {
                // Read before AttemptToLogin so the restore event can carry both the old and the
                // new device ID.
                string oldDeviceId = userService.GetMatchingUser(user).DeviceID;

                loggerFacade.LogWithExtra("Found exisiting user", new Dictionary<string, string> {
                    { "DeviceID", oldDeviceId },
                    { "UserName",user.DisplayName },
                    { "DeviceStatus",user.DeviceStatus }
                }, Category.Info, Priority.Medium);

                //do existing login stuff
                userService.AttemptToLogin(user, true);

                LoadingText = "Restoring Profile, please be patient.";

                loggerFacade.LogWithExtra("Restoring Profile", new Dictionary<string, string> {
                    { "OldDeviceID", oldDeviceId },
                    { "NewDeviceID", user.DeviceID},
                    { "UserName",user.DisplayName },
                    { "DeviceStatus",user.DeviceStatus }
                }, Category.Info, Priority.Medium);

                var userRestoredEvent = new UserRestoredEventArgs(user, oldDeviceId);
                EventAggregator.GetEvent<UserRestoredEvent>().Publish(userRestoredEvent);
                // Waiting on the event's result holds the flow until the restore work completes,
                // so storage setup and navigation start only after it.
                await userRestoredEvent.ResultAsync();

                loggerFacade.LogWithExtra("Profile restored", new Dictionary<string, string> {
                    { "DeviceID", user.DeviceID },
                    { "UserName",user.DisplayName },
                    { "DeviceStatus",user.DeviceStatus }
                }, Category.Info, Priority.Medium);
                await SetUpStorageService();
                await NavigateUser(user);
            } else {
                //do new login stuff
                userService.AttemptToLogin(user, false);

                // Unlike the restore path, no result is awaited after publishing.
                EventAggregator.GetEvent<UserAuthenticatedEvent>().Publish(user);

                LoadingText = "Preparing for first launch, please be patient.";

                // If permission is refused, SetUpStorageService has already navigated to the
                // permission page, and NavigateUser still runs after it returns.
                await SetUpStorageService();

                await NavigateUser(user);
            }
        }

        /// <summary>
        /// Cancels new User, returns to previous user profile
        /// </summary>
        private async void CancelNewUser() {
            // async void because the command takes a plain Action; the latest saved profile is
            // reopened with the settings control requested.
            UserProfile user = userService.GetLatestProfile();
            await NavigateUser(user,true);
        }

        /// <summary>
        /// Does nothing for a null user or when OnFirstLoginAsync returns false. Otherwise it
        /// navigates on the main thread to "/" plus the base path; Prism treats a leading slash as
        /// absolute, replacing the stack. The cancel path also sets CurrentUser and passes
        /// control=Settings.
        /// </summary>
        private async Task NavigateUser(UserProfile user, bool isCancel=false) {
            if (user != null) {
                var application = (DordetroPrismApplication)Application.Current;
                var result = await application.OnFirstLoginAsync(user);
                if (result) {
                    await MainThread.InvokeOnMainThreadAsync(async () =>
                    {
                        if (isCancel) {
                            userService.CurrentUser = user;
                            var parameters = new NavigationParameters();
                            parameters.Add("control", "Settings");
                            await navigationService.NavigateAsync("/"+application.ApplicationBasePath, parameters);
                        } else {
                            await navigationService.NavigateAsync("/" + application.ApplicationBasePath);
                        }
                    });

                }
            }
        }


        /// <summary>
        /// Flags change before listeners are notified, so handlers see the panel closed and the web
        /// view shown.
        /// </summary>
        void UpdateSettings() {
            SettingsVisible = false;
            WebviewVisible = true;
            OnSettingsUpdated?.Invoke();
        }

        /// <summary>
        /// Shows the settings panel in place of the web view; UpdateSettings reverses both flags.
        /// </summary>
        void DisplaySettings() {
            SettingsVisible = true;
            WebviewVisible = false;
        }

        /// <summary>
        /// Returns on the first profile with Valid set; an empty list or one with no valid profile
        /// gives false.
        /// </summary>
        private bool CheckIfUserValid() {
            bool valid=false;
            if (Profiles.Count > 0) {
                foreach (UserProfile userProfile in Profiles) {
                    if (userProfile.Valid) {
                        return true;
                    }
                }
                return valid;
            } else {
                return false;
            }
        }

    }
}
