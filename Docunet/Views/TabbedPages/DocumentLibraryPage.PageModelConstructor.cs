/*
 * Builds the document library tab page, using its injected page model as the binding context for
 * the compiled XAML.
 */
using Docunet.Behaviours;
using Docunet.ViewModels;
using Prism.Navigation;
using Xamarin.Forms.Xaml;
using Xamarin.Forms;


namespace Docunet.Views.TabbedPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DocumentLibraryPage : ContentPage, IActiveAware, IDestructible
    {
        public DocumentLibraryPage(DocumentLibraryPageModel model)
        {
            InitializeComponent();

            // XAML bindings resolve against this model.
            this.BindingContext = model;
        }
    }
}
