/*
 * Xamarin.Forms page whose back button calls ExitApp on the view model's AppService, reaching the
 * view model by casting the page's BindingContext.
 */
using Xamarin.Forms;
using Dordetro.Core.ViewModels;
namespace Dordetro.Core.Views {
    
    
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class AndroidStoragePermissionPage : global::Xamarin.Forms.ContentPage {

        public AndroidStoragePermissionPage()
        {
            InitializeComponent();
        }

        protected override bool OnBackButtonPressed()
        {
            AndroidStoragePermissionPageViewModel.AppService.ExitApp();
            // Returning false does not cancel the default back handling.
            return false;
        }

        /// <summary>
        /// Yields null unless BindingContext holds this view model type.
        /// </summary>
        public AndroidStoragePermissionPageViewModel AndroidStoragePermissionPageViewModel => BindingContext as AndroidStoragePermissionPageViewModel;
    }
}
