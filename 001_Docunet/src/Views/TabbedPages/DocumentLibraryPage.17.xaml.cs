using Docunet.Behaviours;
using Docunet.Enums;
using Docunet.Services;
using Docunet.ViewModels;
using Prism.Navigation;
using Syncfusion.DataSource.Extensions;
using Syncfusion.SfTreeView.XForms;
using Syncfusion.TreeView.Engine;
using Dordetro.Core.Helper;
using Dordetro.Models;
using Dordetro.Models.Core.Sorting;
using Dordetro.Models.Extentions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Docunet.Views.TabbedPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DocumentLibraryPage : ContentPage, IActiveAware, IDestructible
    {
        public DocumentLibraryPage()
        {
            // Builds the compiled XAML layout, so named elements exist only after this call.
            InitializeComponent();

            // Subscribing after InitializeComponent means a BindingContext assigned inside the
            // XAML does not reach this handler; every later assignment of the page's binding
            // context does.
            BindingContextChanged += DocumentLibraryPage_BindingContextChanged;
        }
    }
}
