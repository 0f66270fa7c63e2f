/*
 * Code-behind for a tabbed page whose lifecycle is tied to an UpdatesPageViewModel held in the
 * BindingContext. The constructor subscribes to a tab event on the view model's event aggregator,
 * and Destroy removes that subscription before tearing the view model down. Appearing applies top
 * padding and resets the update-history flag. On iOS, that step is also replayed when the tab
 * event names an UpdatesPage. Disappearing clears a one-shot unpinned flag, turns off left pinning
 * and publishes an event to show the unpinned left pane.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Docunet.Behaviours;
using Docunet.Events;
using Docunet.Events.Table;
using Docunet.ViewModels;
using Docunet.ViewModels.TabbedPages;
using Prism.Navigation;

namespace Docunet.Views.TabbedPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UpdatesPage : ContentPage, IActiveAware, IDestructible
    {
        private bool isActive;
        public event EventHandler IsActiveChanged;

        public UpdatesPage()
        {
            InitializeComponent();

            if (Device.RuntimePlatform == Device.UWP)
            {
                Title = "Updates";
            }

            // The view model is read straight from BindingContext here, so it must already be an
            // UpdatesPageViewModel when the page is built.
            UpdatesPageViewModel.EventAggregator.GetEvent<MasterPageTabEvent>().Subscribe(HandleMasterPageTab);

        }

        public bool IsActive
        {
            get => isActive;

            set
            {
                // The event is raised only on a real change, so setting the same value again stays
                // silent.
                if (isActive != value)
                {
                    isActive = value;
                    IsActiveChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        #region Properties

        public UpdatesPageViewModel UpdatesPageViewModel => BindingContext as UpdatesPageViewModel;

        #endregion

        #region Public Methods

        /// <summary>
        /// Does the same reset as OnDisappearing but without its idiom and orientation checks.
        /// </summary>
        public void OnDisappearingIOS()
        {
            if (UpdatesPageViewModel == null)
                return;

            if (UpdatesPageViewModel.WasPreviouslyUnpinned)
            {
                UpdatesPageViewModel.WasPreviouslyUnpinned = false;
                UpdatesPageViewModel.DocunetConfiguration.LeftPinned = false;
                UpdatesPageViewModel.EventAggregator.GetEvent<ShowLeftPaneUnpinnedEvent>().Publish();
            }
        }

        public void Destroy()
        {
            // The unsubscribe comes first because once BindingContext is cleared, the view model
            // property returns null.
            UpdatesPageViewModel.EventAggregator.GetEvent<MasterPageTabEvent>().Unsubscribe(HandleMasterPageTab);

            if (BindingContext is IDestructible vm)
                vm.Destroy();

            BindingContext = null;
        }

        #endregion

        #region ContentPage Overrides

        /// <summary>
        /// Returning false leaves the back press unhandled, so the default behavior applies.
        /// </summary>
        protected override bool OnBackButtonPressed() => false;

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (UpdatesPageViewModel == null)
                return;

            if (ViewModelBase.OverideTopPadding)
            {
                UpdatesTabGrid.Padding = new Thickness(0, ViewModelBase.HeightToPad, 0, 0);
            }

            UpdatesPageViewModel.IsUpdateHistoryActive = false;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            if (UpdatesPageViewModel == null)
                return;

            // The unpinned layout is restored only on non-phone devices not in portrait. Clearing
            // the flag keeps the restore from repeating.
            if (UpdatesPageViewModel.WasPreviouslyUnpinned && Device.Idiom != TargetIdiom.Phone && App.Orientation != DisplayOrientation.Portrait)
            {
                UpdatesPageViewModel.WasPreviouslyUnpinned = false;
                UpdatesPageViewModel.DocunetConfiguration.LeftPinned = false;
                UpdatesPageViewModel.EventAggregator.GetEvent<ShowLeftPaneUnpinnedEvent>().Publish();
            }
        }

        #endregion

        #region Event Aggregators

        private void HandleMasterPageTab(Page page)
        {
            // On iOS, selecting this tab replays OnAppearing so the padding and the history flag
            // are applied again.
            if (page is UpdatesPage && Device.RuntimePlatform == Device.iOS)
                OnAppearing();
        }
        #endregion
    }
}
