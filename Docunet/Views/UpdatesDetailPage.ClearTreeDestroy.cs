/*
 * Implements Prism's IDestructible teardown for the updates page by clearing the tree view's
 * binding context, and exposes the page's binding context cast to its view model type.
 */
using Docunet.ViewModels;
using Syncfusion.XForms.TreeView;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Prism.Navigation;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Unity;
using Dordetro.MobileDU.Core;
using Dordetro.MobileDU.Permissions.Interfaces;
using Dordetro.Utilities.Interface;
using Xamarin.Essentials;

namespace Docunet.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UpdatesDetailPage : ContentPage, IDestructible
    {
        /// <summary>
        /// The "as" cast yields null when BindingContext is unset or of another type.
        /// </summary>
        private UpdatesDetailPageViewModel GetViewModel =>
            BindingContext as UpdatesDetailPageViewModel;

        public void Destroy()
        {
            // Detaches the tree view from its bound data during teardown.
            UpdatesTreeView.BindingContext = null;
        }
    }
}
