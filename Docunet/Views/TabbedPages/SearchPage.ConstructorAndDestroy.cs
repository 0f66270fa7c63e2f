/*
 * Builds the search tab page from its compiled XAML and gives it Prism's active flag and teardown
 * hook, which here only store a value and do nothing.
 */
using System.ComponentModel;
using Docunet.Behaviours;
using Prism.AppModel;
using Prism.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Docunet.Views.TabbedPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SearchPage : ContentPage, IActiveAware, IDestructible
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public bool IsActive { get; set; }
        public SearchPage()
        {
            InitializeComponent();
        }
        public void Destroy()
        {
        }
    }
}
