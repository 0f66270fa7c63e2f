/*
 * Code-behind for the app's master-detail shell page. It subscribes to Prism event-aggregator
 * events that pin, unpin, show or hide the master pane, and forwards navigation requests to
 * whichever page is current in the detail navigation stack. Display orientation changes are
 * recorded in App.Orientation, pushed to the detail view model and republished as
 * DeviceRotatedEvent. Destroy removes the constructor's subscriptions while the view model is
 * still bound, then destroys and clears the binding context.
 */
using System;
using Docunet.Events;
using Docunet.Internal;
using Docunet.ViewModels;
using Docunet.Events.Layout;
using System.Collections.Generic;
using Xamarin.Essentials;
using Xamarin.Forms;
using Dordetro.Core;
using Docunet.Views.TabbedPages;
using System.Threading.Tasks;
using Docunet.Custom;
using Prism.Navigation;

namespace Docunet.Views
{
    public partial class MainPage : CustomMasterDetailPage, IDestructible
    {
        public MainPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            // The view model's event aggregator is read right after InitializeComponent, so the
            // binding context must already be a MainPageViewModel at this point.
            MainPageViewModel.EventAggregator.GetEvent<PinorUnpinLeftPaneEvent>().Subscribe(PinOrUnpinLeftPane);
            MainPageViewModel.EventAggregator.GetEvent<ShowLeftPaneEvent>().Subscribe(ShowLeftPane);
            MainPageViewModel.EventAggregator.GetEvent<HideMasterEvent>().Subscribe(HideMaster);
            // The no-pin event shares the pin handler, so its bool payload sets the pin state the
            // same way PinorUnpinLeftPaneEvent does.
            MainPageViewModel.EventAggregator.GetEvent<ShowLeftPaneNoPinEvent>().Subscribe(PinOrUnpinLeftPane);
            MainPageViewModel.EventAggregator.GetEvent<ShowLeftPaneUnpinnedEvent>().Subscribe(ShowMasterUnpinned);
            MainPageViewModel.EventAggregator.GetEvent<NavigateDetailToPage>().Subscribe(NavigateDetailToPage);
            DeviceDisplay.MainDisplayInfoChanged += DeviceDisplay_MainDisplayInfoChanged;
            MainPageViewModel?.EventAggregator.GetEvent<AndoridBottomBarEvent>().Subscribe(UpdateAndroidNotch);
            IsPresentedChanged += MainPage_IsPresentedChanged;
            // Only iOS phones are locked to portrait, through the platform-specific orientation
            // handler; tablets and Android keep rotating.
            if (Device.RuntimePlatform == Device.iOS && Device.Idiom == TargetIdiom.Phone)
                DependencyService.Get<IOrientationHandler>().ForcePortrait();
            // Seeding the stored orientation means the rotation handler reacts only when the
            // orientation differs from the one at startup.
            App.Orientation = DeviceDisplay.MainDisplayInfo.Orientation;
            (Master as MasterPage).HostPage = this;
        }

        /// <summary>
        /// Yields null whenever the binding context is not a MainPageViewModel, including after
        /// Destroy clears it.
        /// </summary>
        public MainPageViewModel MainPageViewModel => (BindingContext as MainPageViewModel);

        public void UpdateAndroidNotch()
        {
            // set full screen page view margin extra bottom menu height (used ie anroid nav menu)
            if (detailPage.DetailPageViewModel != null)
            {
                // Only the bottom edge gets the inset; left, top and right stay 0.
                detailPage.DetailPageViewModel.SafeInsetThickness = new Thickness(0, 0, 0, DordetroPrismApplication.SafeInsetsTopBottomDP);
            }
        }

        /// <summary>
        /// Waits 250 ms, then picks an action by the type of the current detail page. A DetailPage
        /// reacts only when page is an UpdatesPage. An UpdatesDetailPage always goes to details,
        /// whatever page is. An InstallsDetailPage goes to updates for an UpdatesPage and to
        /// details otherwise.
        /// </summary>
        public async Task ChangePage(Page page)
        {
            await Task.Delay(250);
            var nav = Detail as NavigationPage;
            if (nav != null)
            {
                var detailPage = nav.CurrentPage;
                if (detailPage is DetailPage)
                {
                    if (page is UpdatesPage)
                    {
                        var viewModel = ((DetailPage)detailPage).DetailPageViewModel;
                        await viewModel.NavigateToUpdatesPage();
                    }
                }
                else if (detailPage is UpdatesDetailPage)
                {
                    var viewModel = ((UpdatesDetailPage)detailPage).UpdatesDetailPageViewModel;
                    await viewModel.NavigateToDetailsPage();
                }
                else if (detailPage is InstallsDetailPage)
                {
                    var viewModel = ((InstallsDetailPage)detailPage).InstallsDetailPageViewModel;
                    if (page is UpdatesPage)
                    {
                        await viewModel.NavigateToUpdatesPage();
                    }
                    else
                    {
                        await viewModel.NavigateToDetailsPage();
                    }
                }
            }
        }

        /// <summary>
        /// Every handler is removed before BindingContext is cleared, because MainPageViewModel
        /// reads BindingContext and would return null afterwards.
        /// </summary>
        public void Destroy()
        {
            MainPageViewModel.EventAggregator.GetEvent<PinorUnpinLeftPaneEvent>().Unsubscribe(PinOrUnpinLeftPane);
            MainPageViewModel.EventAggregator.GetEvent<ShowLeftPaneEvent>().Unsubscribe(ShowLeftPane);
            MainPageViewModel.EventAggregator.GetEvent<ShowLeftPaneNoPinEvent>().Unsubscribe(PinOrUnpinLeftPane);
            MainPageViewModel.EventAggregator.GetEvent<ShowLeftPaneUnpinnedEvent>().Unsubscribe(ShowMasterUnpinned);
            MainPageViewModel?.EventAggregator.GetEvent<AndoridBottomBarEvent>().Unsubscribe(UpdateAndroidNotch);
            MainPageViewModel.EventAggregator.GetEvent<NavigateDetailToPage>().Unsubscribe(NavigateDetailToPage);
            MainPageViewModel.EventAggregator.GetEvent<HideMasterEvent>().Unsubscribe(HideMaster);
            DeviceDisplay.MainDisplayInfoChanged -= DeviceDisplay_MainDisplayInfoChanged;
            IsPresentedChanged -= MainPage_IsPresentedChanged;
            (BindingContext as IDestructible)?.Destroy();
            BindingContext = null;
        }

        /// <summary>
        /// Returning true stops the default back navigation; the app service is asked to send the
        /// app to the background instead.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            MainPageViewModel.AppService.TryToBackgroundApp();
            return true;
        }

        void MainPage_IsPresentedChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Unlike the unpinned-show path, this also sets IsPresented to false, so the pane is
        /// closed as well as unpinned.
        /// </summary>
        void HideMaster()
        {
            UnpinAndHideMaster();
            IsPresented = false;
        }

        void ShowLeftPane()
        {
            ShowMaster();
        }

        /// <summary>
        /// Acts only when the current detail page is a DetailPage, and then always opens the
        /// installs page.
        /// </summary>
        async void NavigateDetailToPage(Type pageType)
        {
            var nav = Detail as NavigationPage;
            if (nav != null)
            {
                var detailPage = nav.CurrentPage;
                if (detailPage is DetailPage)
                {
                    await ((DetailPage)detailPage).DetailPageViewModel.NavigateToInstallsPage();
                }
            }
        }

        void PinOrUnpinLeftPane(bool isPinned)
        {
            if (detailPage.DetailPageViewModel == null) return; // don't let us pin or unpin until we are loaded

            // IsPinned is stored before branching, so the unpin path also leaves it false.
            IsPinned = isPinned;
            
            if (!IsPinned)
            {
                UnpinAndHideMaster();
                return;
            }
            
            PinMaster();
            // After pinning, subscribers are told to hide the scrim, since a pinned pane sits
            // beside the detail instead of over it.
            MainPageViewModel?.EventAggregator.GetEvent<HideScrimEvent>().Publish();
        }

        void ShowMasterUnpinned()
        {
            // Forces the unpinned state whatever it was before, so the pane opens as an overlay.
            IsPinned = false;
            UnpinAndShowMaster();
        }

        async void DeviceDisplay_MainDisplayInfoChanged(object sender, DisplayInfoChangedEventArgs e)
        {
            DisplayOrientation didO = DeviceDisplay.MainDisplayInfo.Orientation;

            MainPageViewModel?.LoggerFacade.LogWithExtra("Rotation Event", new Dictionary<string, string>() { { "orientation", didO.ToString() } }, Prism.Logging.Category.Info, Prism.Logging.Priority.Medium);

            // Display-info events that keep the same orientation, such as density changes, are
            // logged but otherwise ignored.
            if (App.Orientation != didO)
            {
                App.Orientation = didO;
                if (App.Orientation == DisplayOrientation.Landscape)
                {
                    if (detailPage.DetailPageViewModel != null)
                    {
                        detailPage.DetailPageViewModel.OnDeviceOriented();
                        detailPage.DetailPageViewModel.RaisePropertyChangedOnPin();
                        // In landscape, Android also needs the detail page's bottom bar laid out
                        // again.
                        if (Device.RuntimePlatform == Device.Android)
                        {
                            detailPage.ForceBottomBarLayout();
                        }
                    }
                }
                else
                {
                    if (detailPage.DetailPageViewModel != null)
                    {
                        detailPage.DetailPageViewModel.OnDeviceOriented();
                        detailPage.DetailPageViewModel.RaisePropertyChangedOnPin();
                    }
                }
                // Published on every real orientation change, even if the detail view model is not
                // yet loaded.
                MainPageViewModel?.EventAggregator.GetEvent<DeviceRotatedEvent>().Publish(App.Orientation);
            }
            
        }

        bool IsAndroidSimulator()
        {
            // True only for an Android emulator; iOS simulators and physical devices give false.
            return DeviceInfo.DeviceType == DeviceType.Virtual && DeviceInfo.Platform == DevicePlatform.Android;
        }
    }
}
