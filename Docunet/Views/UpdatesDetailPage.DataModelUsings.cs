using Docunet.DataModel;
using Docunet.Helpers;
using Docunet.ViewModels;
using Prism.Navigation;
using Syncfusion.XForms.ComboBox;
using Dordetro.Core;
using Dordetro.Core.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Dordetro.Core.Log;
using Syncfusion.XForms.ProgressBar;
using Syncfusion.SfRangeSlider.XForms;

namespace Docunet.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UpdatesDetailPage : ContentPage, IDestructible
    {
        
    }
}
