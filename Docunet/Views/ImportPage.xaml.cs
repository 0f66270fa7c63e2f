/*
 * Code-behind for the import page that passes teardown on to a destructible binding context, pads
 * the grid's top when the shared flag asks for it, and leaves back presses unhandled.
 */
using Docunet.ViewModels;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Docunet.Views
{
    public partial class ImportPage : ContentPage, Prism.Navigation.IDestructible
    {
        public ImportPage()
        {
            InitializeComponent();
        }
        public void Destroy()
        {
            // Prism.Navigation.IDestructible

            (BindingContext as Prism.Navigation.IDestructible)?.Destroy();

            // Cleared after Destroy so the page stops referencing its view model.
            BindingContext = null;
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (ViewModelBase.OverideTopPadding)
            {
                ImportGrid.Padding = new Thickness(0, ViewModelBase.HeightToPad, 0, 0);
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // False leaves the press unhandled, so default back navigation proceeds.
            return false;
        }
    }
}
