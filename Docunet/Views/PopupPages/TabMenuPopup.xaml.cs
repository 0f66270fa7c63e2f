/*
 * Code-behind for a Xamarin.Forms page whose XAML is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Docunet.Views.PopupPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TabMenuPopup : ContentPage
    {
        public TabMenuPopup()
        {
            // Named XAML elements exist only after this call.
            InitializeComponent();
        }
    }
}
