/*
 * The App class runs startup for the whole application on top of a Prism and Unity base class. On
 * initialization it pulls the shared services from the container and subscribes to events that
 * rebuild singletons and clear scheduled jobs. It then applies the saved theme in the background,
 * starts App Center analytics and crash reporting with the device log attached, and adds
 * identifying headers to outgoing network calls. Finally it picks the start page: import,
 * migration or repair each replace the main page and bypass authentication. It also checks
 * branding after first login and deletes a device's stored documents and folder when the device is
 * unregistered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Prism;
using Xamarin.Forms.Xaml;
using Xamarin.Forms;
using Dordetro.Core;
using Dordetro.Core.Services.Interfaces;
using Dordetro.Core.Utilities.Platform;
using Dordetro.Core.Model.AppData;
using Docunet.Services;
using Dordetro.Core.Utilities.General;
using Docunet.Constants;
using Prism.Ioc;
using Prism.Navigation;
using Docunet.Model.Documents;
using Dordetro.Core.Cron;
using Docunet.Events;
using Prism.Events;
using Dordetro.Core.Events;
using PCLStorage;
using Docunet.Model.AppData.Documents;
using Realms;
using Prism.Unity;
using Unity;
using Unity.Lifetime;
using Docunet.Converters;
using Microsoft.AppCenter;
using Xamarin.Essentials;
using Microsoft.AppCenter.Analytics;
using Syncfusion.XForms.Buttons;
using Syncfusion.Data;
using Syncfusion.SfRangeSlider.XForms;
using Syncfusion.XForms.ComboBox;
using Microsoft.Azure.NotificationHubs;
using Newtonsoft.Json;
using Microsoft.AppCenter.Crashes;
using Docunet.Native;
using Prism.Logging;
using IAppService = Docunet.Services.IAppService;

namespace Docunet
{
    // Learn more about making custom code visible in the Xamarin.Forms previewer
    // by visiting https://aka.ms/xamarinforms-previewer
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : DordetroPrismApplication
    {
        /// <summary>
        /// Page names used as navigation targets; one of them is held in selectedStartPage and
        /// returned as ApplicationBasePath.
        /// </summary>
        public const string DocunetPage = nameof(Views.MainPage);
        public const string ImportPage = nameof(Views.ImportPage);
        public const string MigrationPage = nameof(Views.MigrationPage);
        public const string RepairPage = nameof(Views.RepairPage);
        public const string Android10UpdatePage = nameof(Views.Android10MigrationPage);
        private string selectedStartPage = DocunetPage;

        private IDocunetManualService docunetManualService;
        private IDocunetUpdateService docunetUpdateService;
        private IStorageService storageService;
        private INetworkService networkService;
        private ILoggingService loggerFacade;
        private IEventAggregator eventAggregator;
        private ITabService tabService;
        private ILayoutService layoutService;
        private IDocumentService documentService;
        private IMigrationService migrationService;
        private IThemeService themeService;
        private IRepairService repairService;
        private IDocunetImportAdapter docunetImportAdapter;
        private string installId;

        /// <summary>
        /// Set once any of the import, migration or repair checks chooses its page, and reported
        /// through ShouldOverrideAuthenticationWorkflow.
        /// </summary>
        private bool shouldOverrideAuthWorkflow;

        /// <summary>
        /// Kept from RegisterTypes so ReregisterSingletons can reach the underlying Unity
        /// registrations later.
        /// </summary>
        private Prism.Unity.UnityContainerExtension globalContainerRegistry;

        public static int ScreenHeight { get; set; }
        public static int ScreenWidth { get; set; }
        public static double NavigationBarHeight { get; set; }

        public string ChannelId { get; set; } = "Test";

        public string HubConnectionString => "Endpoint=sb://notification-hub.example/;SharedAccessKeyName=DefaultFullSharedAccessSignature;SharedAccessKey=<shared-access-key>";
        public string HubName => "Docunet-Tablet-Hub";

        public NotificationHubClient NotificationClient { get; set; }

        /// <summary>
        /// Read from the main display once, when the type is first used; it is not refreshed here
        /// after that.
        /// </summary>
        public static DisplayOrientation Orientation { get; set; } = DeviceDisplay.MainDisplayInfo.Orientation;
        public static string SyncFusionKey { get; } = "<syncfusion-license-key>";


        public static bool IsSleeping { get; set; } = false;
        public static bool SafeMode { get; set; } = false;
        public static int SafeInsetsTopBottomPixels { get; set; } = 0;

        public string InstallationId 
        {
            get => installId;
            // Besides storing the value, the setter copies it into the network service resolved
            // from the container, so the service always holds the current installation id.
            set
            {
                installId = value;
                Container.Resolve<INetworkService>().InstalllationId = InstallationId;
            }
        }

        /// <summary>
        /// Starts as the main page and can be switched to import, migration or repair in
        /// OnDordetroApplicationInitialized; ResetBasePath puts it back.
        /// </summary>
        public override string ApplicationBasePath => selectedStartPage;

        public override string ApplicationName => "docunet";

        public override void OnDordetroApplicationInitialized()
        {
            // custom init
            docunetManualService = Container.Resolve<IDocunetManualService>();
            docunetUpdateService = Container.Resolve<IDocunetUpdateService>();
            storageService = Container.Resolve<IStorageService>();
            networkService = Container.Resolve<INetworkService>();
            loggerFacade = Container.Resolve<ILoggingService>();
            eventAggregator = Container.Resolve<IEventAggregator>();
            tabService = Container.Resolve<ITabService>();
            layoutService = Container.Resolve<ILayoutService>();
            documentService = Container.Resolve<IDocumentService>();
            migrationService = Container.Resolve<IMigrationService>();
            repairService = Container.Resolve<IRepairService>();
            themeService = Container.Resolve<IThemeService>();
            docunetImportAdapter = DependencyService.Get<IDocunetImportAdapter>();
            // Raised elsewhere when the cached web view, update and annotate singletons must be
            // rebuilt.
            eventAggregator.GetEvent<ReinstantiateSingletonsEvent>().Subscribe(ReregisterSingletons);

            eventAggregator.GetEvent<ResetCronScheduler>().Subscribe(ResetCronSchedulers);

            // Runs off the UI thread so reading secure storage does not delay startup.
            Task.Run(async () =>
            {
                // Default used when secure storage throws; if the key is missing, GetAsync returns
                // null and Convert.ToBoolean(null) also gives false, so either case selects the
                // "vt" theme.
                var nightModeSetting = "False";
                try
                {
                    nightModeSetting = await SecureStorage.GetAsync("DNNightMode");
                }
                catch { }

                var nightModeActive = Convert.ToBoolean(nightModeSetting);
                if (nightModeActive)
                {
                    themeService.SetupService("vnt");
                }
                else
                {
                    themeService.SetupService("vt");
                }
            });

            // Other platforms share one secret string keyed by platform; on iOS the secret depends
            // on the bundle identifier, so each app variant reports to its own App Center app.
            if (Device.RuntimePlatform != Device.iOS)
            {
                Microsoft.AppCenter.AppCenter.Start("uwp=<appcenter-uwp-secret>;android=<appcenter-android-secret>;ios=<appcenter-phone-secret>;",
                        typeof(Analytics), typeof(Crashes));
            }
            else
            {
                var app = DependencyService.Get<IAppService>();
                var bundleIdentifier = app.GetBundleIdentifier();

                // Stored on PlatformUtils so other code can read the bundle identifier without
                // asking the native service again.
                PlatformUtils.BundleIdentifier = bundleIdentifier;

                InitialiseAppCenter(bundleIdentifier);
            }

            Analytics.SetEnabledAsync(true);
            Crashes.SetEnabledAsync(true);
            Crashes.SendingErrorReport += Crashes_SendingErrorReport;
            Crashes.SentErrorReport += Crashes_SentErrorReport;
            Crashes.FailedToSendErrorReport += Crashes_FailedToSendErrorReport;
            // Called by App Center when it builds a crash report; it blocks on the log file task
            // and always returns exactly one "Device Log" text attachment.
            Crashes.GetErrorAttachments = (report) =>
            {
                try
                {
                    var logs = storageService.GetLogFile().Result;
                    if (logs == null)
                    {
                        return new ErrorAttachmentLog[] { ErrorAttachmentLog.AttachmentWithText(string.Empty, "Device Log") }; // Need to add something in to log to avoid assert when log is null
                    }

                    var logContent = string.Empty;

                    // Reads the whole log file into memory before attaching it.
                    using (var sr = new System.IO.StreamReader(logs.Path))
                    {
                        logContent = sr.ReadToEnd();
                    }

                    return new ErrorAttachmentLog[] { ErrorAttachmentLog.AttachmentWithText(logContent, "Device Log") };
                }
                catch (Exception ex)
                {
                    // Any failure (missing file, read error) becomes an attachment holding the
                    // stack trace, so the callback never throws back into App Center.
                    return new ErrorAttachmentLog[] { ErrorAttachmentLog.AttachmentWithText("Failed to attach logs.\n" + ex.StackTrace, "Device Log") };
                }
            };

            DependencyService.Get<IAppService>().SetupNotifications();

            AddGlobalHeaders();

            // These three checks run in order and each overwrites selectedStartPage, so the last
            // one that matches wins: repair over migration over import. A null service or adapter
            // counts as "no".
            if (docunetImportAdapter?.CanImportFromPreviousApplication() ?? false)
            {
                selectedStartPage = ImportPage;
                shouldOverrideAuthWorkflow = true;
                // Links the shared web view service now, because these pages skip the login path
                // that normally calls SetCommonService.
                SetCommonService();
            }

            if (migrationService?.ShouldMigrateDataTables() ?? false)
            {
                selectedStartPage = MigrationPage;
                shouldOverrideAuthWorkflow = true;
                SetCommonService();
            }

            if (repairService?.ShouldRepairData() ?? false)
            {
                selectedStartPage = RepairPage;
                shouldOverrideAuthWorkflow = true;
                SetCommonService();
            }
        }

        /// <summary>
        /// Triggered by an incoming push message; it logs the message and requests all updates,
        /// passing false.
        /// </summary>
        public void MessageRecieved()
        {
            loggerFacade.Log("Message Received", Category.Info, Priority.High);
            docunetUpdateService.GetAllUpdates(false);
        }

        public override bool ShouldOverrideAuthenticationWorkflow()
        {
            return shouldOverrideAuthWorkflow;
        }

        /// <summary>
        /// Hands one web view service instance to both the manual and update services so they work
        /// on the same shared DOM; called again after singletons are rebuilt.
        /// </summary>
        public override void SetCommonService()
        {
            var webService = (Container.Resolve<IDocunetWebViewService>()) as DocunetWebViewService; // This will allow us to share a DOM to all views.
            var manualService = Container.Resolve<IDocunetManualService>();
            var updateService = Container.Resolve<IDocunetUpdateService>();
            manualService.DocunetWebViewService = webService;
            updateService.DocunetWebViewService = webService;
        }

        public override async Task<UserUtils.UserRegistered> IsUserRegistered(UserProfile user)
        {
            return await networkService.IsUserRegistered(user);
        }

        /// <summary>
        /// Returns true when branding is available for the device, fetching it once from the server
        /// if it is absent.
        /// </summary>
        public override async Task<bool> OnFirstLoginAsync(UserProfile user)
        {
            SetCommonService();
            var branding = docunetManualService.GetDocument("BRANDING", user.DeviceID); // May have been done in first setup but check anyway
            if (branding == null)
            {
                await docunetUpdateService.UpdateBranding();
                // Checked again after the update, because UpdateBranding does not report success
                // itself.
                if (docunetManualService.GetDocument("BRANDING", user.DeviceID) == null)
                {
                    var navParams = new NavigationParameters { { "profile", user }, { "error", "Failed to get Branding from the Server. Please try again." } };
                    // The leading slash makes this an absolute Prism navigation, replacing the
                    // navigation stack with the unregistration page, which shows the error text.
                    await NavigationService.NavigateAsync($"/{nameof(Dordetro.Core.Views.UnregistrationPage)}", navParams);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Removes everything stored for the user's device, one category at a time, then deletes
        /// the device's folder in common storage; a null user does nothing.
        /// </summary>
        public override async Task OnDeviceUnregistration(UserProfile user)
        {
            if (user == null)
                return;

            var deviceId = user.DeviceID;

            // Loads the saved tabs before closing them all, so the close covers the tabs that were
            // persisted.
            tabService.LoadPreviousTabs();
            tabService.CloseAllTabs();

            layoutService.RemoveLayout();

            // Firstly delete all Documents
            IList<Document> savedDocuments = documentService.GetSavedDocuments(deviceId);
            foreach (var doc in savedDocuments)
            {
                documentService.Remove(doc);
            }

            // Now H Documents
            IList<HDocument> hDocuments = documentService.GetSavedHDocuments(deviceId);
            foreach (var doc in hDocuments)
            {
                documentService.Remove(doc);
            }

            // H Group forms
            IList<HGroupDocumentResponse> hGroup = documentService.GetHGroupResponses(deviceId);
            foreach (var doc in hGroup)
            {
                documentService.Remove(doc);
            }

            // CrewNet Docs
            var crewNetDocs = documentService.GetSavedCrewNetDocuments(deviceId);
            foreach (var doc in crewNetDocs)
            {
                documentService.Remove(doc);
            }

            // Update history
            var updateHistory = documentService.GetUpdateHistory(deviceId);
            foreach (var doc in updateHistory)
            {
                documentService.Remove(doc);
            }

            // The folder lookup is keyed by the device id of the user being removed, which need
            // not be the active profile.
            var folder = await storageService.GetContextualFolderAsyncForDifferentUser(storageService.CommonStorageDirectory, user.DeviceID);

            if(folder != null)
            {
                try
                {
                    // A failed delete is logged and swallowed, so unregistration still completes
                    // after the stored records are gone.
                    await folder.DeleteAsync();
                }
                catch (Exception ex)
                {
                    loggerFacade.LogException(ex, "Failed to delete profile folder");
                }
            }
        }

        /// <summary>
        /// Base registrations come first; the logger mapping below is registered afterwards, so it
        /// is the ILoggingService that the container resolves.
        /// </summary>
        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            base.RegisterTypes(containerRegistry);
            globalContainerRegistry = containerRegistry as Prism.Unity.UnityContainerExtension;

            containerRegistry.RegisterSingleton<ILoggingService, AppCenterLogger>();
        }

        protected override void Initialize()
        {
            // Loads the XAML resources before the base startup, which goes on to resolve services
            // and navigate.
            InitializeComponent();
            base.Initialize();
        }

        /// <summary>
        /// Called to return to the main page once an import, migration or repair flow is finished.
        /// </summary>
        protected override void ResetBasePath()
        {
            selectedStartPage = DocunetPage;
        }

        private void ReregisterSingletons() // Scrap bodge needed for some reason Prism singletons cache their instances??!!!!
        {
            // Selects the registrations for the web view, update and annotate services only; other
            // singletons keep their instances.
            var webServices = globalContainerRegistry.Instance.Registrations.Where(p => p.RegisteredType == typeof(IDocunetWebViewService) || p.RegisteredType == typeof(IDocunetUpdateService) || p.RegisteredType == typeof(IAnnotateService));

            foreach (var registration in webServices)
            {
                // Drops the cached instance, then registers the same mapping with a new
                // container-controlled lifetime, so the next Resolve builds a fresh singleton.
                registration.LifetimeManager.RemoveValue();
                globalContainerRegistry.Instance.RegisterType(registration.RegisteredType, registration.MappedToType, registration.Name, new ContainerControlledLifetimeManager());
            }

            // Relinks the manual and update services to the newly built web view service.
            SetCommonService();
        }

        /// <summary>
        /// Added once at startup; every request the network service sends then carries the device
        /// type, layout version, app version and build.
        /// </summary>
        private void AddGlobalHeaders()
        {
            loggerFacade.Log("Adding global headers to NetworkService", Category.Info, Priority.Medium);
            networkService.GlobalHeaders.Add("X-VA-CLIENT-TYPE", PlatformUtils.DeviceType);
            networkService.GlobalHeaders.Add("X-VA-LAYOUT-VERSION", DocunetConstants.LayoutType);
            networkService.GlobalHeaders.Add("VA-APP-VERSION", DocunetConstants.Version);
            networkService.GlobalHeaders.Add("VA-APP-BUILD", DocunetConstants.Build);
        }

        /// <summary>
        /// Removes only the three named jobs, and only when they exist, so a reset works whether or
        /// not they were ever scheduled.
        /// </summary>
        private void ResetCronSchedulers()
        {
            if(CronScheduler.Default.HasTask("CheckMandatoryReadAndSign"))
                CronScheduler.Default.RemoveTask("CheckMandatoryReadAndSign");

            if (CronScheduler.Default.HasTask("ExtCleanup"))
                CronScheduler.Default.RemoveTask("ExtCleanup");

            if (CronScheduler.Default.HasTask("CheckForUpdates"))
                CronScheduler.Default.RemoveTask("CheckForUpdates");
        }

        /// <summary>
        /// Maps the test, phone and tablet bundle identifiers to their App Center secrets; any
        /// other identifier uses the tablet secret.
        /// </summary>
        private void InitialiseAppCenter(string appIdentifier)
        {
            switch (appIdentifier)
            {
                case "com.dordetro.docunet-test":
                    AppCenter.Start("<appcenter-test-secret>",
                        typeof(Analytics), typeof(Crashes));
                    break;
                case "com.dordetro.docunet.phone":
                    AppCenter.Start("<appcenter-phone-secret>",
                        typeof(Analytics), typeof(Crashes));
                    break;
                case "com.dordetro.docunet":
                    AppCenter.Start("<appcenter-tablet-secret>",
                        typeof(Analytics), typeof(Crashes));
                    break;
                default:
                    AppCenter.Start("<appcenter-tablet-secret>",
                        typeof(Analytics), typeof(Crashes));
                    break;
            }
        }

        /// <summary>
        /// Logs that a crash report is being sent, tagged with the device manufacturer name from
        /// the report.
        /// </summary>
        private void Crashes_SendingErrorReport(object sender, Microsoft.AppCenter.Crashes.SendingErrorReportEventArgs e)
        {
            var stackTrace = e.Report?.StackTrace ?? "No Stack Trace";

            loggerFacade.LogWithExtra($"App Crashed and error report is being sent", new Dictionary<string, string> { { "device",  e.Report.Device.OemName } }, Category.Info, Priority.High);
            
        }

        /// <summary>
        /// Logs the stack trace of a sent report, or "No Stack Trace" when the report or its trace
        /// is null.
        /// </summary>
        private void Crashes_SentErrorReport(object sender, Microsoft.AppCenter.Crashes.SentErrorReportEventArgs e)
        {
            var stackTrace = e.Report?.StackTrace ?? "No Stack Trace";

            loggerFacade.LogWithExtra($"App Crashed and error report has beeen sent", new Dictionary<string, string> { { "stack", stackTrace } }, Category.Info, Priority.High);
        }

        /// <summary>
        /// Same as the sent handler, but records that sending failed; the report is not resent
        /// here.
        /// </summary>
        private void Crashes_FailedToSendErrorReport(object sender, Microsoft.AppCenter.Crashes.FailedToSendErrorReportEventArgs e)
        {
            var stackTrace = e.Report?.StackTrace ?? "No Stack Trace";

            loggerFacade.LogWithExtra($"App Crashed and error report has failed to send", new Dictionary<string, string> { { "stack", stackTrace } }, Category.Info, Priority.High);
        }
    }
}
