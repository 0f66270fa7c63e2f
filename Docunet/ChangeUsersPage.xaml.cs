/*
 * Hosts the change-users screen: the page skips the base back-button handling, adds top padding to
 * its grid when the shared view-model flag asks for it, and on Destroy tears down and detaches its
 * binding context.
 */
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using Dordetro.Core.Utilities;
using PrismApp = Prism.PrismApplicationBase;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Docunet.ViewModels;

namespace Docunet
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChangeUsersPage : ContentPage, IDestructible
    {
        public ChangeUsersPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returning false without calling base skips the base page's back handling and reports the
        /// press as unhandled.
        /// </summary>
        protected override bool OnBackButtonPressed() => false;

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if(ViewModelBase.OverideTopPadding)
            {
                // Only the top edge is padded, by the shared height value.
                UnregistrationGrid.Padding = new Thickness(0, ViewModelBase.HeightToPad, 0, 0);
            }
        }

        public void Destroy()
        {
            // The view model is destroyed first, while it is still reachable through the binding
            // context.
            if (BindingContext is IDestructible destructibleVm)
                destructibleVm.Destroy();

            // Clearing the context drops the page's bindings and its reference to the view model.
            BindingContext = null;
        }

        private ChangeUsersPageViewModel ChangeUsersPageViewModel => BindingContext as ChangeUsersPageViewModel;
    }
}
