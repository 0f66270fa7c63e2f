/*
 * XAML-backed page that, each time it appears, can push its grid down by a top padding read from
 * static values on ViewModelBase.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Docunet.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MigrationPage : ContentPage
    {
        public MigrationPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // When OverideTopPadding is false, the grid keeps whatever padding it already has.
            if (ViewModels.ViewModelBase.OverideTopPadding)
            {
                MigrationGrid.Padding = new Thickness(0, ViewModels.ViewModelBase.HeightToPad, 0, 0);
            }
        }
    }
}
