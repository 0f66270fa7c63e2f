/*
 * Code-behind for a settings page that passes UI events to its SettingsPageViewModel, which it
 * gets by casting BindingContext. On appearing, it enables commands, loads profiles and subscribes
 * to the view model's document-cleanup events, which show and dismiss a popup. On disappearing, it
 * disables commands and removes those subscriptions. It also tracks an active flag and lets the
 * page tear down its view model.
 */
using System;
using Docunet.Behaviours;
using Docunet.Events;
using Docunet.ViewModels;
using Docunet.ViewModels.TabbedPages;
using Prism.Navigation;
using Syncfusion.SfRangeSlider.XForms;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Docunet.Views.TabbedPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsPage : ContentPage, IActiveAware, IDestructible
    {
        bool isActive;

        public SettingsPage()
        {
            InitializeComponent();
            // Each profile cell is built through ProfileCellTemplate and receives this page in
            // parentValues.
            ProfilesList.ItemTemplate = new DataTemplate(() => new ProfileCellTemplate { parentValues = new object[] { this } }.LoadDataTemplate());
            if (Device.RuntimePlatform == Device.UWP)
                Title = "Settings";

            if (FullscreenLayout != null && Device.RuntimePlatform == Device.UWP)
                FullscreenLayout.IsVisible = true;
        }

        public event EventHandler IsActiveChanged;

        public bool IsActive
        {
            get { return isActive; }
            set
            {
                // IsActiveChanged is raised only on a real change, so setting the same value twice
                // fires nothing.
                if (isActive != value)
                {
                    isActive = value;
                    IsActiveChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Yields null when BindingContext is another type or was cleared by Destroy; the slider
        /// and tap handlers use ?. for that case.
        /// </summary>
        SettingsPageViewModel SettingsPageViewModel => (BindingContext as SettingsPageViewModel);

        public void Destroy()
        {
            (BindingContext as IDestructible)?.Destroy();
            // Clearing BindingContext after destroying the view model drops the page's reference
            // to it.
            BindingContext = null;
        }

        protected override bool OnBackButtonPressed() => false;

        protected override void OnAppearing()
        {
            base.OnAppearing();
            SettingsPageViewModel.CanUnpin = true;

            // When the shared override flag is set, the grid is pushed down by HeightToPad.
            if (ViewModelBase.OverideTopPadding)
                LayoutGrid.Padding = new Thickness(0, ViewModelBase.HeightToPad, 0, 0);

            SettingsPageViewModel.CanExecuteCommand = true;
			SettingsPageViewModel.LoadProfiles();
			// Removed again in OnDisappearing, so repeated appearances keep at most one handler of
			// each.
			SettingsPageViewModel.ShowDocumentCleanup += SettingsPageViewModel_ShowDocumentCleanup;
			SettingsPageViewModel.HideDocumentCleanup += SettingsPageViewModel_HideDocumentCleanup;
        }


		protected override void OnDisappearing()
        {
            base.OnDisappearing();

            SettingsPageViewModel.CanExecuteCommand = false;
            // On UWP in a non-portrait orientation, an earlier unpin resets LeftPinned and
            // publishes ShowLeftPaneUnpinnedEvent; the flag is cleared first so this happens once
            // per unpin.
            if (SettingsPageViewModel.WasPreviouslyUnPinned && Device.RuntimePlatform == Device.UWP && App.Orientation != DisplayOrientation.Portrait)
            {
                SettingsPageViewModel.WasPreviouslyUnPinned = false;
                SettingsPageViewModel.DocunetConfiguration.LeftPinned = false;
                SettingsPageViewModel.EventAggregator.GetEvent<ShowLeftPaneUnpinnedEvent>().Publish();
            }

			SettingsPageViewModel.ShowDocumentCleanup -= SettingsPageViewModel_ShowDocumentCleanup;
			SettingsPageViewModel.HideDocumentCleanup -= SettingsPageViewModel_HideDocumentCleanup;
        }

        void ZoomSlider_ValueChanging(object sender, ValueEventArgs e)
        {
            // Uses the slider's in-progress value, so zoom follows the drag.
            SettingsPageViewModel?.HandleTextZoomRequest(e.Value);
        }

		void ProfilesList_ItemTapped(object sender, ItemTappedEventArgs e)
		{
			// A tapped item that is not a UserProfile reaches the command as null.
			SettingsPageViewModel?.SelectProfileCommand.Execute(e.Item as Dordetro.Core.Model.AppData.UserProfile);
		}

		void SettingsPageViewModel_HideDocumentCleanup(object sender, EventArgs e)
		{
			popupCleanup.Dismiss();
		}

		void SettingsPageViewModel_ShowDocumentCleanup(object sender, EventArgs e)
		{
			popupCleanup.Show(false);
		}
	}
}
