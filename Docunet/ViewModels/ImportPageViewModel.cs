/*
 * Runs the first-run choice between importing a legacy profile and starting a new one. The import
 * path goes in this order: confirm, wait for the previous endpoint to be reachable, check storage
 * permission for the Android "docunet" application, initialise storage, read the legacy user and
 * log in, move old manual data, copy existing document responses, delete old data, update
 * branding, then navigate to the main page. The bindable flags decide which part of the page is
 * visible, and RunImportStepAsync resets them when either command throws. The byte counters are
 * shared by the two copy steps and restarted whenever the adapter reports progress with reset set
 * to true.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Docunet.Extensions;
using Docunet.Model.AppData.Documents;
using Docunet.Native;
using Docunet.Services;
using PCLStorage;
using Prism.Commands;
using Prism.Logging;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using Dordetro.Core.Model.AppData;
using Dordetro.Core.Services.Interfaces;
using Dordetro.Core.Utilities.General;
using Xamarin.Forms;

namespace Docunet.ViewModels
{
    public class ImportPageViewModel : BindableBase
    {
        /// <summary>
        /// Default text shown before any step replaces the label.
        /// </summary>
        private string importProgressLabel = "Importing data, please wait...";
        private string importProgressMessage = string.Empty;
        private bool showImportProgress;
        private float importProgressPercent;
        private bool importingData;
        private bool waitingForConnection;
        private bool displayUserSelection = true;
        /// <summary>
        /// Set by GetUserProfileAndLoginAsync when the profile cannot be used; ImportProfileAsync
        /// reads it after that call returns to decide whether to continue.
        /// </summary>
        private bool importCancelled;
        private DelegateCommand createProfileCommand;
        private DelegateCommand importProfileCommand;

        private readonly IPageDialogService pageDialogService;
        private readonly ILoggingService loggerFacade;
        private readonly IDocunetImportAdapter docunetImportAdapter;
        private readonly IUserService userService;
        private readonly INetworkService networkService;
        private readonly IStorageService storageService;
        private readonly IDocunetManualService docunetManualService;
        private readonly IDocunetUpdateService docunetUpdateService;
        private readonly INavigationService navigationService;
        private readonly IAnnotateService annotationService;
        private readonly IDordetroService dordetroService;
        /// <summary>
        /// Progress state shared by MoveOldManualDataAsync and CopyMasterToRealm through
        /// UpdateProgressBar; threshold is the next whole percent that will be pushed to the UI.
        /// </summary>
        private long totalBytesToCopy;
        private long totalBytesCopied;
        private long threshold;

        public ImportPageViewModel(
            IPageDialogService pageDialogService,
            ILoggingService loggerFacade,
            IUserService userService,
            INetworkService networkService,
            IStorageService storageService,
            IDocunetManualService docunetManualService,
            IDocunetUpdateService docunetUpdateService,
            INavigationService navigationService,
            IAnnotateService annotationService,
            IDordetroService dordetroService)
        {
            this.loggerFacade = loggerFacade;
            this.pageDialogService = pageDialogService;
            // Taken from the Xamarin.Forms DependencyService rather than from the constructor
            // parameters.
            docunetImportAdapter = DependencyService.Get<IDocunetImportAdapter>();
            this.userService = userService;
            this.networkService = networkService;
            this.storageService = storageService;
            this.navigationService = navigationService;
            this.annotationService = annotationService;
            this.dordetroService = dordetroService;
            this.docunetManualService = docunetManualService;
            this.docunetUpdateService = docunetUpdateService;

            // The command awaits the async work through RunImportStepAsync, which logs and shows
            // any exception and restores the selection screen.
            CreateProfileCommand = new DelegateCommand(async () => await RunImportStepAsync(CreateNewProfileAsync));
            ImportProfileCommand = new DelegateCommand(async () => await RunImportStepAsync(ImportProfileAsync));
        }

        /// <summary>
        /// The flags and label are cleared before the alert is awaited, so the selection screen is
        /// already back when the error dialog appears.
        /// </summary>
        private async Task RunImportStepAsync(Func<Task> step)
        {
            try
            {
                await step();
            }
            catch (Exception ex)
            {
                loggerFacade.Log(ex.ToString(), Category.Exception, Priority.High);
                ImportingData = false;
                ShowImportProgress = false;
                WaitingForConnection = false;
                ImportProgressLabel = string.Empty;
                DisplayUserSelection = true;
                await HandleImportErrorAsync(ex.Message);
            }
        }

        public string ImportProgressLabel
        {
            get => importProgressLabel;
            set => SetProperty(ref importProgressLabel, value);
        }

        public string ImportProgressMessage
        {
            get => importProgressMessage;
            set => SetProperty(ref importProgressMessage, value);
        }

        public bool ShowImportProgress
        {
            get => showImportProgress;
            set => SetProperty(ref showImportProgress, value);
        }

        public float ImportProgressPercent
        {
            get => importProgressPercent;
            set => SetProperty(ref importProgressPercent, value);
        }

        public bool DisplayUserSelection
        {
            get => displayUserSelection;
            set => SetProperty(ref displayUserSelection, value);
        }

        public bool ImportingData
        {
            get => importingData;
            set => SetProperty(ref importingData, value);
        }

        public bool WaitingForConnection
        {
            get => waitingForConnection;
            set => SetProperty(ref waitingForConnection, value);
        }

        public bool ImportCancelled
        {
            get => importCancelled;
            set => SetProperty(ref importCancelled, value);
        }

        public DelegateCommand CreateProfileCommand
        {
            get => createProfileCommand;
            set => SetProperty(ref createProfileCommand, value);
        }

        public DelegateCommand ImportProfileCommand
        {
            get => importProfileCommand;
            set => SetProperty(ref importProfileCommand, value);
        }

        /// <summary>
        /// Each stage awaits the previous one, because later steps read data that earlier steps
        /// produce: login must succeed before manual data is moved, and old data is deleted only
        /// after both copy steps finish.
        /// </summary>
        private async Task ImportProfileAsync()
        {
            var confirmImport = await pageDialogService.DisplayAlertAsync("Warning",
                "Your application cannot be stopped during the import process, continue?", "Accept", "Cancel");
            if (!confirmImport)
                return;

            await WaitForConnection();
            loggerFacade.Log("Connection established", Category.Info, Priority.High);

            // The permission check applies only on Android when the current application is named
            // "docunet". A refusal sends the user to the permission page and ends the import
            // before any data is touched.
            if (Device.RuntimePlatform == Device.Android && dordetroService.CurrentApplication.ApplicationName.Equals("docunet"))
            {
                bool haveStoragePermissions = await storageService.GetStoragePermissions();
                if (!haveStoragePermissions)
                {
                    if (navigationService != null)
                        await navigationService.NavigateAsync("AndroidStoragePermissionPage");
                    return;
                }
            }

            await storageService.Init();

            DisplayUserSelection = false;
            ImportingData = true;

            ImportCancelled = false;
            // ConfigureAwait(true) resumes on the captured context, so the bound properties set
            // afterwards are changed from that context.
            await GetUserProfileAndLoginAsync().ConfigureAwait(true);

            // A cancelled login clears the label and shows the selection screen again instead of
            // continuing with the data copy.
            if (ImportCancelled)
            {
                ImportProgressLabel = string.Empty;
                DisplayUserSelection = true;
                return;
            }

            await MoveOldManualDataAsync().ConfigureAwait(true);

            await CopyMasterToRealm();

            // Runs only after the responses have been handed to the manual service, so the legacy
            // data is still readable during both copy steps.
            docunetImportAdapter.DeleteOldData(false);

            ImportProgressLabel = "Contacting update server";
            // The short pause gives the label change a chance to be drawn before the next call
            // starts.
            await Task.Delay(100);

            await docunetUpdateService.UpdateBranding().ConfigureAwait(true);

            ImportProgressLabel = "Navigating to DocuNet";
            await Task.Delay(100);
            // The absolute "/MainPage" route replaces the navigation stack, and the "user"
            // parameter carries "CheckStatus" to the main page.
            var parameters = new NavigationParameters { { "user", "CheckStatus" } };
            await navigationService.NavigateAsync("/MainPage", parameters);
        }

        /// <summary>
        /// Resolves the documents folder from the common storage directory, then asks the adapter
        /// for its existing document responses while it reports progress through UpdateProgressBar.
        /// </summary>
        private async Task CopyMasterToRealm()
        {
            ImportProgressLabel = "Copying database";
            ShowImportProgress = true;
            await Task.Delay(100);

            var commonDirectory = storageService.CommonStorageDirectory;
            var documentsDirectory = await storageService.GetContextualFolderAsync(commonDirectory, CancellationToken.None).ConfigureAwait(true);

            var existingDocumentResponses = await docunetImportAdapter.GetExistingDocumentResponses(documentsDirectory, UpdateProgressBar);

            // Branding responses are skipped here; branding is fetched later by UpdateBranding.
            foreach (var response in existingDocumentResponses)
                if (!response.IsBranding())
                    docunetManualService.AddOrUpdateDocument(response);

            ShowImportProgress = false;
        }

        /// <summary>
        /// Uses the same folder lookup and progress callback as CopyMasterToRealm, so the counters
        /// restart when the adapter reports reset.
        /// </summary>
        private async Task MoveOldManualDataAsync()
        {
            ImportProgressLabel = "Copying over old manual data";
            ShowImportProgress = true;
            await Task.Delay(100);

            var commonDirectory = storageService.CommonStorageDirectory;
            var documentsDirectory = await storageService.GetContextualFolderAsync(commonDirectory, CancellationToken.None).ConfigureAwait(true);

            await docunetImportAdapter.MoveManualData(documentsDirectory, UpdateProgressBar);

            ShowImportProgress = false;
        }

        /// <summary>
        /// Example: reset with 1000 sets the total and makes threshold 0. Adding 250 gives progress
        /// 0.25, percent 25 ≥ 0, so 0.25 is posted and threshold becomes 26. Adding 3 more gives
        /// 25.3, which rounds to 25 &lt; 26, so nothing is posted. The work runs through Task.Run,
        /// and UI properties are set only through BeginInvokeOnMainThread.
        /// </summary>
        private async Task UpdateProgressBar(bool reset, long bytes, string message)
        {
            await Task.Run(() =>
            {
                var progress = 0f;
                if (reset)
                {
                    totalBytesToCopy = bytes;
                    totalBytesCopied = 0;
                    progress = 0;
                    threshold = 0;
                }
                else
                {
                    totalBytesCopied += bytes;
                    // A total of zero leaves progress at 0 instead of dividing by zero.
                    if (totalBytesToCopy > 0)
                        progress = Convert.ToSingle(totalBytesCopied) / Convert.ToSingle(totalBytesToCopy);
                }

                var percent = Convert.ToInt64(progress * 100);
                // progress > 0 keeps a reset from posting 0, so the bar holds its last value until
                // the first chunk arrives.
                if (percent >= threshold && progress > 0)
                {
                    threshold = percent + 1;
                    Device.BeginInvokeOnMainThread(() =>
                        ImportProgressPercent = progress);
                }

                // The message is posted on every call that carries one, whatever the percent
                // throttling decides.
                if (!string.IsNullOrEmpty(message))
                    Device.BeginInvokeOnMainThread(() =>
                        ImportProgressMessage = message);
            });
        }

        /// <summary>
        /// Reads the legacy username, session and hub endpoint. If any of them is null or empty,
        /// the import is cancelled with an error.
        /// </summary>
        private async Task GetUserProfileAndLoginAsync()
        {
            ImportProgressLabel = "Importing User Profile...";
            await Task.Delay(100);
            var (username, session, hubEndPoint) = docunetImportAdapter.GetLegacyUserProfile();
            if (string.IsNullOrEmpty(session) || string.IsNullOrEmpty(username) || string.IsNullOrEmpty(hubEndPoint))
            {
                await HandleImportErrorAsync("User profile failed to import");
                ImportCancelled = true;
                return;
            }

            ImportProgressLabel = "Contacting UserNet for missing user data";
            await Task.Delay(100);
            // The "PAID" profile is built from the legacy values; new Uri throws on a malformed
            // endpoint, and RunImportStepAsync then reports the error.
            var newUserProfile = userService.CreateNewUserProfile(session, username, "PAID", new System.Uri(hubEndPoint));

            var userRegisteredResult = await networkService.IsUserRegistered(newUserProfile);
            // NotRegistered and NetworkError both cancel the import; each gets its own message,
            // but the profile is still passed to UpdateProfile first.
            if (userRegisteredResult == UserUtils.UserRegistered.NotRegistered ||
                userRegisteredResult == UserUtils.UserRegistered.NetworkError)
            {
                var userErrorMessage = userRegisteredResult == UserUtils.UserRegistered.NotRegistered
                                        ? "User is not registered with UserNet"
                                        : "Unable to confirm User registation.\nCheck you have a network connection.";

                // The licence check saved its answer straight to the store; the user list is read again.
                userService.UpdateProfile(newUserProfile);
                await HandleImportErrorAsync(userErrorMessage);
                ImportCancelled = true;
                return;
            }

            // Reached only when the registration check returned something other than the two
            // failure results.
            userService.AttemptToLogin(newUserProfile, false);
        }

        private async Task HandleImportErrorAsync(string error)
        {
            await pageDialogService.DisplayAlertAsync("Error", error, "Ok");
        }

        /// <summary>
        /// Unlike the import path, this skips the connection wait. It deletes old data with true
        /// and then replaces the stack with the authentication page.
        /// </summary>
        private async Task CreateNewProfileAsync()
        {
            var confirmImport = await pageDialogService.DisplayAlertAsync("Warning",
                "This action cannot be undone, are you sure?", "Continue", "Cancel");
            if (!confirmImport)
                return;

            DisplayUserSelection = false;
            docunetImportAdapter.DeleteOldData(true);
            await navigationService.NavigateAsync("/AuthenticationPage");
        }

        /// <summary>
        /// Polls every 5 seconds until the device is online and IsPubhubRunning accepts the
        /// previous endpoint, with no limit on attempts. With no stored endpoint, the wait is
        /// skipped.
        /// </summary>
        private async Task WaitForConnection()
        {
            DisplayUserSelection = false;
            var mobileEndPoint = docunetImportAdapter.GetPreviousMobileEndPoint();
            if (!string.IsNullOrEmpty(mobileEndPoint))
            {
                while (!networkService.CheckConnectivity() || !networkService.IsPubhubRunning(mobileEndPoint))
                {
                    WaitingForConnection = true;
                    loggerFacade.Log("Checking Connection failed", Category.Info, Priority.High);
                    await Task.Delay(5000);
                }
            }

            WaitingForConnection = false;
            loggerFacade.Log("Connection found", Category.Info, Priority.High);
        }
    }
}
