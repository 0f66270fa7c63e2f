/*
 * Gives the page a parameterless constructor that builds its controls from the compiled XAML
 * markup.
 */
using Docunet.Models;
using Docunet.Services;
using Docunet.Methods;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Syncfusion.SfTreeView.XForms;
using Syncfusion.SfListView.XForms;
using Syncfusion.DataSource;
using Syncfusion.SfComboBox.XForms;
using Dordetro.Models;
using Realms;
using Docunet.Views.Popups;
using Docunet.ViewModels;
using Prism.Navigation;

namespace Docunet.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UpdatesDetailPage : ContentPage, IDestructible
    {
        public UpdatesDetailPage()
        {
            // Must run before any named XAML element is used, because those fields stay null until
            // the markup is loaded.
            InitializeComponent();
        }
    }
}
