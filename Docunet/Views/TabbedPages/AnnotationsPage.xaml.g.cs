#pragma warning disable 1591
namespace Docunet.Views.TabbedPages {
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    [global::Xamarin.Forms.Xaml.XamlFilePathAttribute("Views/TabbedPages/AnnotationsPage.xaml")]
    public partial class AnnotationsPage : global::Xamarin.Forms.ContentPage, Docunet.Behaviours.IActiveAware, global::Prism.Navigation.IDestructible {
        
        private void InitializeComponent() {
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(AnnotationsPage));
            button = this.FindByName<Xamarin.Forms.Button>("button");
            elements = this.FindByName<Xamarin.Forms.Picker>("elements");
            formFields = this.FindByName<Xamarin.Forms.CollectionView>("formFields");
        }
    }
}
#pragma warning restore 1591
