/*
 * Builds the page by loading its compiled XAML markup in the parameterless constructor.
 */
using Docunet.ViewModels;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Xaml.Diagnostics;

namespace Docunet.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DetailPage : ContentPage, Prism.Navigation.IDestructible
    {

        public DetailPage()
        {
            // Creates the XAML-declared controls; named elements are null until this runs.
            InitializeComponent();
        }
    }
}
