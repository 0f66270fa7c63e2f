/*
 * Runs the main page's start-up: on navigation it gets storage permission on Android, initialises
 * storage and, when the "user" parameter is "CheckStatus", checks registration over the network.
 * On a network error it sends the user to the authentication page; otherwise it fetches the
 * licence and asks for storage permission. The constructor subscribes to three aggregator events
 * (auth navigation, storage initialised, app resume), and Destroy removes the same handlers. When
 * storage is initialised, documents are reset and tags rebuilt on the main thread, then the table
 * is reloaded and search and annotation services start. Resume re-publishes the left-pane layout
 * state.
 */
using Dordetro.Core.Services.Interfaces;
using Xamarin.Forms;
using Dordetro.Core.Events;
using Docunet.Services;
using Docunet.Events.Layout;
using Docunet.Events.Table;
using Prism.Services;
using Prism.Events;
using Prism.Navigation;
using Dordetro.Core.Model.AppData;
using System.Collections.Generic;
using Docunet.Events;
using System.Threading.Tasks;
using Docunet.Events.Navigation;
using Dordetro.Core.Utilities.General;
using Prism.Logging;
using System;
using Docunet.Utilities;
using WebView = Xamarin.Forms.WebView;
using Syncfusion.XForms.TreeView;
using Dordetro.Core.Utilities;
using Microsoft.AppCenter;
using IAppService = Docunet.Services.IAppService;

namespace Docunet.ViewModels
{
    public class MainPageViewModel : ViewModelBase
    {
        private readonly IPageDialogService pageDialogService;
        private readonly IUserService userService;
        private readonly INetworkService networkService;
        private readonly IDocunetWebViewService docunetWebViewService;
        private readonly IStorageService storageService;
        private readonly IDordetroService dordetroService;
        private readonly IAnnotateService annotateService;
        private readonly ISearchService searchService;
        private readonly ILayoutService layoutService;
        private readonly IDocumentService documentService;
        /// <summary>
        /// Backing field for LeftPaneBehaviour; the pane starts in Split mode, and changes made
        /// through the property raise change notification for bindings.
        /// </summary>
        private MasterBehavior leftPaneBehaviour = MasterBehavior.Split;
        

        public MainPageViewModel(
            INavigationService navigationService,
            IEventAggregator eventAggregator,
            IPageDialogService pageDialogService,
            IUserService userService,
            INetworkService networkService,
            IDocunetWebViewService docunetWebViewService,
            IStorageService storageService,
            ILoggingService loggingService,
            IDordetroService dordetroService,
            IAnnotateService annotateService,
            ISearchService searchService,
            IAppService appService,
            ILayoutService layoutService,
            IDocumentService documentService) : base(navigationService, appService, loggingService, eventAggregator)
        {
            this.Title = "Main Page";
            this.pageDialogService = pageDialogService;
            this.userService = userService;
            this.networkService = networkService;
            this.docunetWebViewService = docunetWebViewService;
            this.dordetroService = dordetroService;
            this.storageService = storageService;
            this.annotateService = annotateService;
            this.searchService = searchService;
            this.layoutService = layoutService;
            this.documentService = documentService;
            // Each subscription passes a method group that Destroy unsubscribes with the same
            // method, so the pairs must be kept in step when handlers are added or renamed.
            this.EventAggregator.GetEvent<NavigateToAuthEvent>().Subscribe(NavigateToAuth);
            this.EventAggregator.GetEvent<StorageServiceInitialisedEvent>().Subscribe(HandleStorageServiceInitialised);
            this.EventAggregator.GetEvent<OnResumeEvent>().Subscribe(HandleResumeFromSleep);
            // Reads CurrentUser directly, so a current user must already exist when this view
            // model is built; its full name becomes the App Center user id, and its Designator is
            // sent as the "airline" custom property.
            Microsoft.AppCenter.AppCenter.SetUserId(this.userService.CurrentUser.FullName);
            var appCenterProperties = new Microsoft.AppCenter.CustomProperties();
            appCenterProperties.Set("airline", this.userService.CurrentUser.Designator);
            Microsoft.AppCenter.AppCenter.SetCustomProperties(appCenterProperties);
        }

        public MasterBehavior LeftPaneBehaviour
        {
            get => leftPaneBehaviour;
            set => SetProperty(ref leftPaneBehaviour, value);
        }

        /// <summary>
        /// Called through OnResumeEvent; the work is queued to the main thread, and any exception
        /// inside it is logged rather than rethrown.
        /// </summary>
        public void HandleResumeFromSleep()
        {
            LoggerFacade.Log("MainPageViewModel Handle OnResume", Category.Info, Priority.Medium);
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    // A pinned pane is re-pinned by publishing true; an unpinned pane is shown in
                    // its unpinned form and the master is hidden.
                    if (layoutService.IsPinned)
                    {
                        EventAggregator.GetEvent<PinorUnpinLeftPaneEvent>().Publish(true);
                    }
                    else
                    {
                        EventAggregator.GetEvent<ShowLeftPaneUnpinnedEvent>().Publish();
                        EventAggregator.GetEvent<HideMasterEvent>().Publish();
                    }
                    // The status bar refresh is published in both layout branches.
                    EventAggregator.GetEvent<RefreshStatusBar>().Publish();
                }
                catch (Exception ex)
                {
                    LoggerFacade.LogException(ex, "Exception - MainPageViewModel Handle OnResume");
                }
            });
        }

        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            // On Android, a refused storage permission sends the app to the permission page and
            // returns early, so storage Init and all the parameter checks below are skipped.
            if (Device.RuntimePlatform == Device.Android)
            {
                var storageGranted = await storageService.GetStoragePermissions();
                if (!storageGranted)
                {
                    if(NavigationService != null)
                    {
                        await NavigationService.NavigateAsync("/AndroidStoragePermissionPage");
                    }
                    return; 
                }
            }

            // Storage is initialised on every navigation here, before the licence check.
            await storageService.Init();

            // The migration and repair pages navigate here with user = "CheckStatus", which is
            // what triggers the registration and licence check.
            if ((string)parameters["user"] == "CheckStatus")
            {
                // check we are license 
                LoggerFacade.LogWithExtra("Checking Usernet for license",
                    new Dictionary<string, string>
                    {
                        { "DeviceID", userService.CurrentUser.DeviceID }
                    },
                    Category.Info,
                    Priority.Medium);

                var registered = await networkService.IsUserRegistered(userService.CurrentUser);

                // Only the NetworkError result leads to the authentication page, after a
                // two-second wait; any other result goes on to fetch the licence and request
                // storage permission.
                if (registered == UserUtils.UserRegistered.NetworkError)
                {
                    LoggerFacade.LogWithExtra("Navigating to authentication page ", new Dictionary<string, string>
                    {
                        {"DeviceID" , userService.CurrentUser.DeviceID }
                    }, Category.Info, Priority.Medium);
                    await Task.Delay(2000);
                    LoggerFacade.LogWithExtra("Navigating to authentication page ", new Dictionary<string, string>
                    {
                        {"DeviceID" , userService.CurrentUser.DeviceID }
                    }, Category.Info, Priority.Medium);
                    await NavigationService.NavigateAsync("/AuthenticationPage");
                }
                else
                {
                    await networkService.GetCrewNetLicenceAsync(userService.CurrentUser);
                    await GetPermissions();
                }
            }

            // The "control" and "uwp" checks are independent of each other and of the status
            // check, so one navigation can trigger any combination of them.
            if ((string)parameters["control"] == "Settings")
            {
                EventAggregator.GetEvent<NavigateToMangeProfilesEvent>().Publish();
            }

            if ((string)parameters["uwp"] == "True")
            {
                EventAggregator.GetEvent<ToggleBottomPaneEvent>().Publish();
            }
        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            base.OnNavigatedFrom(parameters);
        }

        /// <summary>
        /// Removes the three subscriptions made in the constructor.
        /// </summary>
        public override void Destroy()
        {
            base.Destroy();
            this.EventAggregator.GetEvent<NavigateToAuthEvent>().Unsubscribe(NavigateToAuth);
            this.EventAggregator.GetEvent<StorageServiceInitialisedEvent>().Unsubscribe(HandleStorageServiceInitialised);
            this.EventAggregator.GetEvent<OnResumeEvent>().Unsubscribe(HandleResumeFromSleep);
        }

        /// <summary>
        /// Handles StorageServiceInitialisedEvent. The document reset and tag rebuild are awaited
        /// on the main thread first, so the table reload, search initialisation and annotation
        /// initialisation below all start only after that work finishes, in that order.
        /// </summary>
        private async void HandleStorageServiceInitialised()
        {
            await Xamarin.Essentials.MainThread.InvokeOnMainThreadAsync(() =>
            {
                documentService.ResetDocuments();
                EventAggregator.GetEvent<BuildTagListEvent>().Publish();
            });

            EventAggregator.GetEvent<ReloadTableContentsEvent>().Publish(new ReloadTableContentsData(false, string.Empty, string.Empty, true));

            await searchService.InitSearchAsync();

            // Annotation initialisation receives the DeleteAnnotations flag from the layout
            // configuration.
            await annotateService.InitService(layoutService.DocunetConfiguration.DeleteAnnotations);
        }

        private void NavigateToAuth()
        {
            // Navigates with an absolute URI, so in Prism the navigation stack is replaced by the
            // authentication page.
            NavigationService.NavigateAsync("/AuthenticationPage");
        }

        /// <summary>
        /// Checks the storage permission and asks for it only when it is not already granted. The
        /// rationale alert is shown first when the platform says one is needed. A request answered
        /// Granted or Unknown yields true; any other answer shows a denial alert and yields false.
        /// When the permission was already granted, no request is made and the initial false is
        /// returned. An exception is shown in an alert on the current main page and also yields
        /// false.
        /// </summary>
        private async Task<bool> GetPermissions()
        {
            var permissionsGranted = false;
            try
            {
                var status = await Plugin.Permissions.CrossPermissions.Current.CheckPermissionStatusAsync<Plugin.Permissions.StoragePermission>();
                if (status != Plugin.Permissions.Abstractions.PermissionStatus.Granted)
                {
                    var readPermission = await Plugin.Permissions.CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Plugin.Permissions.Abstractions.Permission.Storage);

                    if (readPermission)
                    {
                        await pageDialogService.DisplayAlertAsync("Need a permission", "DocuNet requires access to the Storage", "Dismiss");
                    }

                    var permission = await Plugin.Permissions.CrossPermissions.Current.RequestPermissionAsync<Plugin.Permissions.StoragePermission>();

                    if (permission == Plugin.Permissions.Abstractions.PermissionStatus.Granted ||
                        permission == Plugin.Permissions.Abstractions.PermissionStatus.Unknown)
                    {
                        permissionsGranted = true;
                    }
                    else
                    {
                        await pageDialogService.DisplayAlertAsync("Storage permission Denied", "Can not continue, try again.", "Dismiss");
                        permissionsGranted = false;
                    }
                }
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Error", "Error: " + ex.Message, "Ok");
            }

            return permissionsGranted;
        }
    }
}
