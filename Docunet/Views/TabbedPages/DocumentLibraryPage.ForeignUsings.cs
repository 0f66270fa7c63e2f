using System.Runtime.CompilerServices;
using Docunet.Behaviours;
using Docunet.Resources;
using Docunet.Utilities;
using Docunet.ViewModels.Controls;
using Docunet.ViewModels.TabbedPages;
using Prism.Navigation;
using Syncfusion.GridCommon.ScrollAxis;
using Dordetro.DataModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Docunet.Views.TabbedPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DocumentLibraryPage : ContentPage, IActiveAware, IDestructible
    {
    }
}
