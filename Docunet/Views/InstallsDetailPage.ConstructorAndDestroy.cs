/*
 * Sets up a page with no navigation bar whose padding tracks a safe-inset value, picks up its view
 * model from the binding context, and lets go of that view model and the tree view's templates
 * when Prism destroys the page.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Docunet.ViewModels;
using Prism.Navigation;
using Syncfusion.XForms.TreeView;
using Dordetro.Core.Services;

using AppCenter = Microsoft.AppCenter.Crashes.Crashes;

using Docunet.Models;

namespace Docunet.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InstallsDetailPage : ContentPage, IDestructible
    {
        public InstallsDetailPage()
        {
            InitializeComponent();

            // Padding follows the SafeInsetThickness property of whatever the binding context is,
            // so it updates whenever that property changes.
            this.SetBinding(Page.PaddingProperty, new Binding("SafeInsetThickness"));
            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(On<Xamarin.Forms.PlatformConfiguration.iOS>(), true);

            // The "as" cast gives null unless the binding context is already an
            // InstallDetailPageViewModel once InitializeComponent returns.
            this.ViewModel = this.BindingContext as InstallDetailPageViewModel;

            BackgroundColor = (Color)Application.Current.Resources[Strings.WebviewBackgroundColor];
            NavigationPage.SetHasBackButton(this, false);
            NavigationPage.SetHasNavigationBar(this, false);
        }

        public void Destroy()
        {
            // Clearing these references lets the view model and template-built views be collected
            // after the page leaves the navigation stack.
            this.ViewModel = null;
            InstallTreeView.ExpanderTemplate = null;
            InstallTreeView.ItemTemplate = null;
        }
    }
}
