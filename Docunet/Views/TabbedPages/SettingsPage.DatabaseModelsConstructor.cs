/*
 * Constructs the settings tab page, a partial class whose layout comes from its compiled XAML.
 */
using Docunet.Behaviours;
using Docunet.Database.Models;
using Docunet.ViewModels;
using Prism.Navigation;
using Syncfusion.XForms.PopupLayout;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Docunet.Views.TabbedPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsPage : ContentPage, IActiveAware, IDestructible
    {
        public SettingsPage()
        {
            // Must run before any code uses elements declared in the XAML, since it creates them.
            InitializeComponent();
        }
    }
}
