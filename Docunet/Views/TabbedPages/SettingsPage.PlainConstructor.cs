/*
 * Builds the settings tab page's XAML-declared content when the page is constructed without
 * arguments.
 */
using Docunet.Behaviours;

using Prism.Navigation;

using Xamarin.Forms.Xaml;



namespace Docunet.Views.TabbedPages


{
    [XamlCompilation(XamlCompilationOptions.Compile)]


    public partial class SettingsPage : IActiveAware, IDestructible


    {


        public SettingsPage()


        {


            // Named XAML elements stay null until this call runs.
            InitializeComponent();


        }

    }


}
