/*
 * Code-behind for an Rg.Plugins.Popup page whose layout is compiled from its paired XAML.
 */
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Docunet.Views.PopupPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DocumentChangeOverPopup : PopupPage
    {
        public DocumentChangeOverPopup()
        {
            // Builds the XAML-defined controls; named elements are null until this runs.
            InitializeComponent();
        }

    }
}
