/*
 * Hosts the app's main tab shell: it keeps tab icon selection in step with the shown tab and
 * reports each tab change on a shared event aggregator and to the host page. It acts on pending
 * URI-scheme links both when it appears and when a URISchemeEvent is published, handling settings,
 * safe-mode, debug and document links. Document links wait until storage is ready and tabs are
 * restored, run one at a time behind a one-slot semaphore, and may switch profile first. Most
 * outcomes clear the shared URI singleton. The annotations tab is added or removed to match
 * configuration, and Destroy undoes the subscriptions.
 */
using Docunet.Behaviours;
using Docunet.Constants;
using Docunet.Custom;
using Docunet.Events;
using Docunet.Events.Layout;
using Docunet.Events.Table;
using Docunet.External;
using Docunet.Internal;
using Docunet.Model;
using Docunet.Model.AppData.Documents;
using Docunet.Model.Documents;
using Docunet.Utilities;
using Docunet.Utilities.UriScheme;
using Docunet.ViewModels;
using Docunet.ViewModels.TabbedPages;
using Docunet.Views.TabbedPages;
using Newtonsoft.Json;
using Prism.Events;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Dordetro.Core.Model.AppData;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Docunet.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MasterPage : CustomTabbedPage, IDestructible

    {
        /// <summary>
        /// Static, so it is shared by every MasterPage instance and stays true once any instance
        /// has appeared, even if the page is created again.
        /// </summary>
        private static bool hasBeenActivated;
        /// <summary>
        /// Holds the tab that was shown before the latest change, so the change handler can
        /// deselect its icon before moving to the new tab.
        /// </summary>
        private Page currentPage;

        public MasterPage()
        {
            // The calls below read MasterPageViewModel, which casts BindingContext, so
            // BindingContext must already hold a MasterPageViewModel when InitializeComponent
            // returns; otherwise the property is null and these calls throw.
            InitializeComponent();

            // Set tabs to load once
            Xamarin.Forms.PlatformConfiguration.AndroidSpecific.TabbedPage.SetOffscreenPageLimit(On<Xamarin.Forms.PlatformConfiguration.Android>(), 6);
            // On Android, an offscreen limit of 6 keeps up to six pages on each side of the
            // current tab loaded, so switching tabs does not rebuild them.
            NavigationPage.SetHasNavigationBar(this, false);

            // Set default selected tab
            ((DocumentLibraryPageViewModel)DocumentsPage.BindingContext).IsSelected = true;

            // Attach event for tab changes
            CurrentPageChanged += MasterPage_CurrentPageChanged;
            // The first child is treated as the first shown tab; it is published below so
            // subscribers know the starting tab before any change happens.
            currentPage = Children[0];

            // Register Events
            MasterPageViewModel.EventAggregator.GetEvent<URISchemeEvent>().Subscribe(OnActivateUriScheme);
            // This is a publish, not a subscribe: it announces the starting tab once.
            MasterPageViewModel.EventAggregator.GetEvent<MasterPageTabEvent>().Publish(currentPage);
            MasterPageViewModel.EventAggregator.GetEvent<ShowLibraryAndDisplayDocumentEvent>().Subscribe(ShowLibraryAndDisplayDocument);
            MasterPageViewModel.EventAggregator.GetEvent<SelectCurrentPageEvent>().Subscribe(SelectCurrentPage);
            MasterPageViewModel.EventAggregator.GetEvent<NavigateToMangeProfilesEvent>().Subscribe(NavigateToManageProfiles);

            //Lock orientation on iPhone
            if (Device.RuntimePlatform == "iOS")
            {
                if (Device.Idiom == TargetIdiom.Phone)
                {
                    // iPhones are held in portrait; iPads and other platforms are left free to
                    // rotate.
                    DependencyService.Get<IOrientationHandler>().ForcePortrait();
                }
            }
        }

        /// <summary>
        /// Set from outside this class; tab changes are passed to it only when it is not null.
        /// </summary>
        public MainPage HostPage { get; internal set; }

        /// <summary>
        /// Returns null when BindingContext is not a MasterPageViewModel, including after Destroy
        /// sets it to null.
        /// </summary>
        public MasterPageViewModel MasterPageViewModel => BindingContext as MasterPageViewModel;
        /// <summary>
        /// Has one slot, so only one document link is handled at a time.
        /// </summary>
        private readonly SemaphoreSlim flowControlForURIHandling = new SemaphoreSlim(1);

        /// <summary>
        /// Must run while BindingContext still holds the view model, because each Unsubscribe call
        /// goes through the MasterPageViewModel property.
        /// </summary>
        public void Destroy()
        {
            CurrentPageChanged -= MasterPage_CurrentPageChanged;

            MasterPageViewModel.EventAggregator.GetEvent<URISchemeEvent>().Unsubscribe(OnActivateUriScheme);
            MasterPageViewModel.EventAggregator.GetEvent<ShowLibraryAndDisplayDocumentEvent>().Unsubscribe(ShowLibraryAndDisplayDocument);
            MasterPageViewModel.EventAggregator.GetEvent<SelectCurrentPageEvent>().Unsubscribe(SelectCurrentPage);
            MasterPageViewModel.EventAggregator.GetEvent<NavigateToMangeProfilesEvent>().Unsubscribe(NavigateToManageProfiles);

            if (BindingContext is IDestructible d)
                d.Destroy();

            // After this the MasterPageViewModel property returns null, so later callbacks that do
            // not check for null would throw.
            BindingContext = null;
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning false marks the press as not handled, so the platform's default back
            // behaviour runs.
            return false;
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // Records only positive widths that differ from the stored one; for example, a
            // rotation from 390 to 844 logs and stores 844 once, and repeated layout passes at 844
            // do nothing.
            if (width > 0 && width != MasterPageViewModel.LayoutService.MasterPageWidth)
            {
                var props = new Dictionary<string, string>
                {
                    {"width", width.ToString() },

                };
                MasterPageViewModel.LoggerFacade.LogWithExtra("Master width assigned", props, Prism.Logging.Category.Debug, Prism.Logging.Priority.Medium);
                MasterPageViewModel.LayoutService.MasterPageWidth = width;
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The page can appear before or after its view model is gone; with none there is
            // nothing to read, so annotations are not reconciled either.
            if (MasterPageViewModel is null)
            {
                return;
            }

            var uriInfo = new URISchemeInformation(MasterPageViewModel.DocumentService, MasterPageViewModel.UserService, MasterPageViewModel.DocunetConfiguration);

            // An empty Uri means no link is pending; annotations are still reconciled below either
            // way.
            if (!uriInfo.Uri.Equals(string.Empty))
            {
                if (uriInfo.IsSettings)
                {
                    // Settings and application links publish MasterOnAppearingEvent before being
                    // handled; safe-mode and debug links do not.
                    MasterPageViewModel.EventAggregator.GetEvent<MasterOnAppearingEvent>().Publish();
                    HandleSettingsUriScheme(uriInfo);
                }
                else if (uriInfo.IsSafeMode)
                {
                    // On Android, a safe-mode link that arrives after any MasterPage has already
                    // appeared is refused and the pending URI is cleared; otherwise App.SafeMode
                    // is set and the URI is not cleared here.
                    if (hasBeenActivated && DeviceInfo.Platform == DevicePlatform.Android)
                    {
                        // The alert must run on the main thread; the URI is cleared only after the
                        // user dismisses it, while the log line below runs at once.
                        MainThread.BeginInvokeOnMainThread(async () =>
                        {
                            await DisplayAlert("Error", "DocuNet must be closed first before opening in Safe Mode", "OK");

                            var singleton = URISchemeSingleton.GetInstance();
                            singleton.UriScheme = null;

                        });
                        MasterPageViewModel.LoggerFacade.Log("Attempt to enter safe mode while running", Prism.Logging.Category.Info, Prism.Logging.Priority.High);
                    }
                    else
                    {
                        App.SafeMode = true;
                    }
                }
                else if (uriInfo.IsDebugMode)
                {
                    MasterPageViewModel.LoggerFacade.SetDebugLevel();
                }
                else
                {
                    MasterPageViewModel.EventAggregator.GetEvent<MasterOnAppearingEvent>().Publish();
                    HandleApplicationUriScheme(uriInfo);
                }
            }

            HandleAnnotationsDisabled(MasterPageViewModel.DocunetConfiguration.DisableAnnotations);

            // Set last, so the safe-mode check above sees false during the first appearance.
            hasBeenActivated = true;
        }

        private void NavigateToManageProfiles()
        {
            // The last child is taken as the manage-profiles tab; the event is posted to the main
            // thread so it is raised after the tab switch.
            CurrentPage = Children[Children.Count -1];
            Device.BeginInvokeOnMainThread(() =>
            {
                if(MasterPageViewModel != null)
                {
                   
                    MasterPageViewModel.EventAggregator.GetEvent<DisplayManageProfilesEvent>().Publish();
                }
            });
           
        }

        /// <summary>
        /// The order matters: the old tab's icon is cleared while currentPage still points to it,
        /// then currentPage moves to the new tab before its icon is set and the change is
        /// published.
        /// </summary>
        private async void MasterPage_CurrentPageChanged(object sender, EventArgs e)
        {
            // On iOS the updates page is told it is leaving through OnDisappearingIOS.
            if (currentPage is UpdatesPage updatesPage && Device.RuntimePlatform == "iOS")
            {
                updatesPage.OnDisappearingIOS();
            }

            if (currentPage.BindingContext is IIconChange currentIconBind)
            {
                currentIconBind.IsSelected = false;
            }

            currentPage = CurrentPage;

            if (currentPage.BindingContext is IIconChange newIconBind)
            {
                newIconBind.IsSelected = true;
            }

            if (!(MasterPageViewModel is null))
            {
                MasterPageViewModel.EventAggregator.GetEvent<MasterPageTabEvent>().Publish(currentPage);
            }

            // Refreshes the history flag and tab badges after every tab change, whichever tab was
            // chosen.
            if (!(UpdatesPage.UpdatesPageViewModel is null))
            {
                UpdatesPage.UpdatesPageViewModel.RaisePropertyChangedIsHistoryDisplayed();
                UpdatesPage.UpdatesPageViewModel.RefreshTabBadges();
            }

            // Reaching the library tab while the web view service is showing the library scrolls
            // to and highlights the document there.
            if (currentPage is DocumentLibraryPage && MasterPageViewModel.DocunetWebViewService.ShowDocumentLibrary)
            {
                (currentPage.BindingContext as DocumentLibraryPageViewModel).HighlightAndScrollToDocumentInLibrary();
            }

            if (!(HostPage is null))
            {
                // Awaited last, after all local state and events for the new tab are updated.
                await HostPage.ChangePage(currentPage);
            }
        }

        private void SelectCurrentPage()
        {
            // Republishes the current tab so subscribers can resync without a tab change.
            MasterPageViewModel.EventAggregator.GetEvent<MasterPageTabEvent>().Publish(CurrentPage);
        }

        private async void ShowLibraryAndDisplayDocument(IDocument document)
        {
            CurrentPage = DocumentsPage;
            // The 100 ms pause gives the tab switch time to take effect before the library's
            // sections are shown; a null document only switches to the library tab.
            await Task.Delay(100);

            if (!(document is null))
            {
                DocumentsPage.DocumentLibraryPageViewModel.HandleDisplayDocumentSections(document);
            }
        }

        private void HandleSettingsUriScheme(URISchemeInformation scheme)
        {
            // Applies the link's config, serialises the whole configuration into the layout's
            // ConfigJson and saves the layout, so the settings persist; the annotations tab is
            // then reconciled with the new setting.
            MasterPageViewModel.DocunetConfiguration.ConfigureUsingURI(scheme.Config);
            MasterPageViewModel.LayoutService.Layout.ConfigJson = JsonConvert.SerializeObject(MasterPageViewModel.DocunetConfiguration);
            MasterPageViewModel.LayoutService.SaveLayout();

            HandleAnnotationsDisabled(MasterPageViewModel.DocunetConfiguration.DisableAnnotations);
        }

        /// <summary>
        /// Despite its name, isEnabled is true when there are exactly four tabs, which the code
        /// treats as the annotations tab being absent. With any other count and annotations
        /// disabled, index 2 is removed; with four tabs and annotations enabled, an AnnotationsPage
        /// is inserted at index 2. For example, five tabs with disabled true gives RemoveAt(2),
        /// leaving four, and a second call then returns early.
        /// </summary>
        private void HandleAnnotationsDisabled(bool disabled)
        {
            var isEnabled = false;
            if (Children.Count == 4)
            {
                isEnabled = true;
            }

            if (isEnabled && disabled)
            {
                return;
            }

            if (!isEnabled && !disabled)
            {
                return;
            }

            if (!isEnabled && disabled)
            {
                Children.RemoveAt(2);
            }

            if (isEnabled && !disabled)
            {
                Children.Insert(2, new AnnotationsPage());
            }

            // Reached only when a tab was added or removed, so the web view reloads only on a real
            // change.
            MasterPageViewModel.EventAggregator.GetEvent<ReloadWebviewEvent>().Publish();
        }

        /// <summary>
        /// Handles links that arrive while the page is running. It differs from OnAppearing: safe
        /// mode is refused when storage is already initialised rather than after a first
        /// appearance, and otherwise it turns on safe mode through ViewModelBase. No
        /// MasterOnAppearingEvent is published.
        /// </summary>
        private async void OnActivateUriScheme()
        {
            var uriInfo = new URISchemeInformation(MasterPageViewModel.DocumentService, MasterPageViewModel.UserService, MasterPageViewModel.DocunetConfiguration);

            if (!uriInfo.Uri.Equals(string.Empty))
            {
                if (uriInfo.IsSettings)
                {
                    HandleSettingsUriScheme(uriInfo);
                }
                else
                {
                    if (uriInfo.IsSafeMode && MasterPageViewModel.StorageService.Initialised)
                    {
                        MainThread.BeginInvokeOnMainThread(async () =>
                        {
                            await DisplayAlert("Error", "DocuNet must be closed first before opening in Safe Mode", "OK");

                            var singleton = URISchemeSingleton.GetInstance();
                            singleton.UriScheme = null;

                        });

                        MasterPageViewModel.LoggerFacade.Log("Attempt to enter safe mode while running", Prism.Logging.Category.Info, Prism.Logging.Priority.High);
                        return;
                    }
                    else if(uriInfo.IsDebugMode)
                    {
                        MasterPageViewModel.LoggerFacade.SetDebugLevel();
                        // Debug and accepted safe-mode links return without clearing the pending
                        // URI.
                        return;
                    }
                    else if (uriInfo.IsSafeMode)
                    {
                        MasterPageViewModel.LoggerFacade.Log("App started in safe mode", Prism.Logging.Category.Info, Prism.Logging.Priority.High);
                        ViewModelBase.SetSafeMode(true);
                        return;
                    }
                    else
                    {
                        HandleApplicationUriScheme(uriInfo);
                    }
                }
            }
        }

        private async void HandleApplicationUriScheme(URISchemeInformation scheme)
        {
            // This polls every 10 ms until storage is ready, because the document lookups below
            // need it, and until the previous tabs are restored, so that the restore (which opens
            // the branding when the newest tab has no position) does not cover the link's new tab.
            // The Yield lets the UI thread keep running between checks.
            while (!MasterPageViewModel.StorageService.Initialised || MasterPageViewModel.TabService.Tabs.Count() == 0)
            {
                await Task.Yield();
                await Task.Delay(10);
            }

            // An empty document list is reset before any lookup, so GetDocument below has data to
            // search.
            if (MasterPageViewModel.DocumentService.Documents.Count == 0)
            {
                MasterPageViewModel.DocumentService.ResetDocuments();
            }

            var readCode = scheme.Code;
            var readRevision = scheme.PrefferedRevision;
            var readAnchor = scheme.Anchor;
            var readDesignator = scheme.Designator;

            var props = new Dictionary<string, string>
            {
                {"designator", readDesignator },
                {"code", readCode }, 
                {"revision", readRevision },
                {"anchor", readAnchor },
                {"uri", scheme.Uri },
            };
            MasterPageViewModel.LoggerFacade.LogWithExtra("URI", props, Prism.Logging.Category.Info, Prism.Logging.Priority.Medium);

            // If another link is still being handled, the wait times out after 1 ms and this link
            // is skipped without clearing the URI.
            var haveFlowControl = await flowControlForURIHandling.WaitAsync(millisecondsTimeout: 1);
            if (haveFlowControl)
            {
                try
                {
                    // The designator check ignores case, and an empty designator counts as the
                    // current profile.
                    if (string.IsNullOrEmpty(readDesignator) || readDesignator.ToLower() == MasterPageViewModel.UserService.CurrentUser.Designator.ToLower())
                    {
                        // An IsOnlyOpen link only brings the app forward; the URI is cleared and
                        // nothing else happens.
                        if (scheme.IsOnlyOpen)
                        {
                            ClearURI();
                            return;
                        }

                        // A matching designator without a code gives the "document could not be
                        // found" alert, while no code and no designator gives the combined alert
                        // below.
                        if (string.IsNullOrEmpty(readCode) && !string.IsNullOrEmpty(readDesignator) && readDesignator.ToLower() == MasterPageViewModel.UserService.CurrentUser.Designator.ToLower())
                        {
                            await DisplayAlert("Error", "The document could not be found on this installation of DocuNet. If no document was specified, please ignore this message.", "OK");
                            ClearURI();
                            return;
                        }

                        if (string.IsNullOrEmpty(readCode) && string.IsNullOrEmpty(readDesignator))
                        {
                            await DisplayAlert("Error", "The designator and/or the document could not be found on this installation of DocuNet.", "OK");
                            ClearURI();
                            return;
                        }


                        // Without a revision the lookup is by code alone; with one, by both code
                        // and revision.
                        var document = string.IsNullOrEmpty(readRevision) ?
                            MasterPageViewModel.DocumentService.GetDocument(readCode) :
                            MasterPageViewModel.DocumentService.GetDocument(readCode, readRevision);

                        if (document is null)
                        {
                            var urlProps = new Dictionary<string, string>
                            {
                                {"designator", readDesignator },
                                {"code", readCode },
                                {"revision", readRevision },
                                {"anchor", readAnchor }
                            };
                            MasterPageViewModel.LoggerFacade.LogWithExtra("URI doc not found", urlProps, Prism.Logging.Category.Info, Prism.Logging.Priority.Medium);

                            if (string.IsNullOrEmpty(readRevision))
                            {
                                await DisplayAlert("Document not found", "The Document " + readCode + " could not be found on this system.", "Dismiss");
                            }
                            else
                            {
                                await DisplayAlert("Document not found", "The Document " + readCode + " with revision " + readRevision + " could not be found on this system.", "Dismiss");
                            }

                            ClearURI();
                            return;
                        }

                        // At or above MAXTABCOUNT no new tab is opened; the document is shown in
                        // the library instead and, if there is an anchor, at the table-of-contents
                        // section found for it.
                        if (MasterPageViewModel.TabService.Tabs.Count() >= DocunetConstants.MAXTABCOUNT) // Limit this to 20 tabs to prevent a crash
                        {
                            if (string.IsNullOrEmpty(readAnchor))
                            {
                                (DocumentsPage.BindingContext as DocumentLibraryPageViewModel).HandleDisplayDocumentSections(document);
                            }
                            else //handling anchors
                            {
                                TableContentSection section = null;
                                // Opens the manual's SQLite file for this code and the found
                                // revision; First throws when no toc_section row has the anchor,
                                // and the catch below then clears the URI.
                                using (var db = new SQLiteConnection(MasterPageViewModel.StorageService.GetAbsolutePathOfManualSqLite(readCode, document.Response.RevisionId), "HandleApplicationUriScheme"))
                                {
                                    section = db.Query<TableContentSection>(
                                        "select * from toc_section where toc_section.anchor is ?;", readAnchor).First();
                                }
                                (DocumentsPage.BindingContext as DocumentLibraryPageViewModel).HandleDisplayDocumentSections(document);
                                (DocumentsPage.BindingContext as DocumentLibraryPageViewModel).HandleDisplayContentSections(section);
                            }
                            ClearURI();
                            return;
                        }
                        else
                        {
                            var urlProps = new Dictionary<string, string>
                            {
                                {"designator", readDesignator },
                                {"code", readCode },
                                {"revision", readRevision },
                                {"anchor", readAnchor }
                            };
                            MasterPageViewModel.LoggerFacade.LogWithExtra("URI opening tab", urlProps, Prism.Logging.Category.Info, Prism.Logging.Priority.Medium);

                            // Below the tab limit the document opens in a new tab at the anchor,
                            // if any; the returned flag is not used further.
                            bool tabOpen = await MasterPageViewModel?.PositionService.UserFollowsLinkInNewTab(
                        document, string.Empty, readAnchor);

                            MasterPageViewModel.LoggerFacade.LogWithExtra("URI tab open", urlProps, Prism.Logging.Category.Info, Prism.Logging.Priority.Medium);
                        }
                        ClearURI();
                    }
                    else
                    {
                        // The link's designator differs from the current profile, so the user is
                        // asked whether to switch.
                        var switchDesignator = await DisplayAlert("Change profile",
                            "The Document " + readCode + " is in a different profile to the one currently loaded. Would you like to switch profiles to go to this document? ",
                            "Switch profile",
                            "Cancel");

                        // After a successful switch, documents are reset and the URI is left set,
                        // unlike the other outcomes.
                        if (switchDesignator)
                        {
                            if (!SwitchProfiles(readDesignator))
                            {
                                await DisplayAlert("No profile found", "A profile for " + readDesignator + " could not be found on this system.", "Dismiss");
                                ClearURI();
                                return;
                            }

                            MasterPageViewModel.DocumentService.ResetDocuments();
                        }
                        else
                        {
                            MasterPageViewModel.LoggerFacade.Log("URI handler cancelled on designator query", Prism.Logging.Category.Warn, Prism.Logging.Priority.High);
                            ClearURI();
                            return;
                        }
                    }
                }
                catch
                {
                    // Any exception in the handling clears the pending URI, so it is not handled
                    // again.
                    ClearURI();
                }
                finally
                {
                    // Runs after every early return inside the try as well, so the slot is always
                    // freed once it was taken.
                    flowControlForURIHandling.Release();
                }
            }
        }

        private void ClearURI()
        {
            var singleton = URISchemeSingleton.GetInstance();
            singleton.UriScheme = null;
        }

        private bool SwitchProfiles(string newDesignator)
        {
            // Matches the designator exactly, with case, unlike the case-insensitive check in
            // HandleApplicationUriScheme, and takes the first matching profile.
            var profile = MasterPageViewModel.UserService.AllUsers.Where(p => p.Designator == newDesignator).FirstOrDefault();

            if (!(profile is null))
            {
                // NavigateToProfile is async void, so true is returned as soon as a profile is
                // found, before login and navigation finish.
                NavigateToProfile(profile);
                return true;
            }
            return false;
        }

        private void SwitchToProfileWithDocument(string code, string revision)
        {
            var doc = string.IsNullOrEmpty(revision) ?
                MasterPageViewModel.DocumentService.GetAllDocuments().FirstOrDefault(d => d.Code.Equals(code)) :
                MasterPageViewModel.DocumentService.GetAllDocuments().FirstOrDefault(d => d.Code.Equals(code) && d.RevisionId.Equals(revision));

            if (!(doc is null))
            {
                var profile = MasterPageViewModel.UserService.AllUsers.FirstOrDefault(u => u.DeviceID.Equals(doc.Owner));
                if (!(profile is null))
                {
                    NavigateToProfile(profile);
                }
            }
        }

        private async void NavigateToProfile(UserProfile profile)
        {

            var props = new Dictionary<string, string>
            {
                {"fullName", profile.FullName },
            };
            MasterPageViewModel.LoggerFacade.LogWithExtra("Logging in", props, Prism.Logging.Category.Info, Prism.Logging.Priority.Medium);
            // Available updates are cleared before the login attempt, so they are gone even when
            // login fails.
            MasterPageViewModel.DocunetUpdateService.AvailableUpdates.Clear();
            if (MasterPageViewModel.UserService.AttemptToLogin(profile, false))
            {
                var bindingParameters = new NavigationParameters
                    {
                        { "userService", MasterPageViewModel.UserService }
                    };

                // The path begins with "/", so Prism navigates to ChangeUsersPage as a new
                // absolute stack and passes the user service along.
                await MasterPageViewModel.NavigationService?.NavigateAsync("/ChangeUsersPage", bindingParameters);
            }
            else
            {
                await MasterPageViewModel.PageDialogService.DisplayAlertAsync("Error", "Failed to login as " + profile?.FullName, "Ok");
            }
        }

        /// <summary>
        /// Acts only when the library tab is reselected: it shows the library, switches the web
        /// view service from documents to notices, and scrolls to and highlights the document in
        /// the library.
        /// </summary>
        private void MasterPage_TabReselected(object sender, EventArgs e)
        {
            if (CurrentPage is DocumentLibraryPage tab)
            {
                (CurrentPage.BindingContext as DocumentLibraryPageViewModel).ShowDocumentLibrary = true;
                MasterPageViewModel.DocunetWebViewService.ShowDocuments = false;
                MasterPageViewModel.DocunetWebViewService.ShowNotices = true;
                ((DocumentLibraryPageViewModel)tab.BindingContext).HighlightAndScrollToDocumentInLibrary();
            }
        }
    }
}
