/*
 * Builds the document library content page, whose XAML is compiled at build time and loaded in the
 * constructor.
 */
using Docunet.Behaviours;
using Docunet.Extensions;
using Docunet.Interfaces;
using Docunet.ViewModels.TabbedPages;
using Prism.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Docunet.Views.TabbedPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DocumentLibraryPage : ContentPage, IActiveAware, IDestructible
    {
        public DocumentLibraryPage()
        {
            // Creates the elements declared in XAML, so fields for named elements stay null until
            // this call.
            InitializeComponent();
        }
    }
}
