/*
 * Creates the document library page through a parameterless constructor whose only work is loading
 * the page's layout from XAML, which the XamlCompilation attribute has compiled ahead of time
 * rather than parsed at runtime.
 */
using Docunet.Behaviours;
using Docunet.CustomElements;
using Docunet.Helper;
using Docunet.Selectors;
using Docunet.ViewModels;
using Docunet.ViewModels.TabbedPages;
using Microsoft.AppCenter.Analytics;
using Syncfusion.DataSource;
using Syncfusion.DataSource.Extensions;
using Syncfusion.GridCommon.ScrollAxis;
using Syncfusion.ListView.XForms;
using Syncfusion.XForms.ComboBox;
using Syncfusion.XForms.DropDownView;
using Syncfusion.XForms.PopupLayout;
using Syncfusion.XForms.TextInputLayout;
using System.Linq.Expressions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Docunet.Views.TabbedPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DocumentLibraryPage : ContentPage, IActiveAware, Prism.Navigation.IDestructible
    {
        public DocumentLibraryPage()
        {
            // InitializeComponent builds the controls declared in XAML and fills the fields for
            // named elements, so code that uses those elements works only after this call.
            InitializeComponent();
        }
    }
}
