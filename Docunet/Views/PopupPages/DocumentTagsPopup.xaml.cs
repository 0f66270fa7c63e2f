/*
 * Code-behind for a popup page that reads its view model from the binding context, enables that
 * model's command once the XAML is loaded, and fades the content in after the appearing animation.
 */
using Rg.Plugins.Popup.Pages;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Docunet.Views.PopupPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DocumentTagsPopup : PopupPage
    {
        internal Docunet.ViewModels.PopupPages.DocumentTagsPopupViewModel DocumentTagsPopupViewModel => BindingContext as Docunet.ViewModels.PopupPages.DocumentTagsPopupViewModel;

        public DocumentTagsPopup()
        {
            InitializeComponent();

            // This must come after InitializeComponent, and the binding context must then be the
            // view model; otherwise the cast gives null and this line throws.
            DocumentTagsPopupViewModel.CanExecuteCommand = true;
        }

        protected override Task OnAppearingAnimationEndAsync()
        {
            // Fades to full opacity over 250 milliseconds.
            return Content.FadeTo(1, 250);
        }

        private void tagGroup_SelectionChanged(object sender, Syncfusion.Buttons.XForms.SfChip.SelectionChangedEventArgs e)
        {
        }
    }
}
