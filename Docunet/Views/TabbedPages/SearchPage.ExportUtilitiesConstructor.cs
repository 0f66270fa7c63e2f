/*
 * Gives SearchPage a constructor that accepts an ExportUtilities argument and builds the page from
 * its compiled XAML.
 */
using Docunet.Behaviours;
using Docunet.Services;
using Prism.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Docunet.Views.TabbedPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SearchPage : ContentPage, IActiveAware,
        IDestructible
    {
        public SearchPage(ExportUtilities exportUtilities) : base()
        {
            // Loads the XAML-defined controls, so this must run before any named element of the
            // page is used.
            InitializeComponent();
        }
    }
}
