/*
 * Declares the settings page as a compiled-XAML ContentPage that implements Prism's activation and
 * destruction interfaces.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Docunet.Behaviours;
using Prism.Navigation;

namespace Docunet.Views.TabbedPages {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsPage : ContentPage, IActiveAware, IDestructible {
        /// <summary>
        /// Runs only ContentPage's parameterless constructor and adds no setup of its own.
        /// </summary>
        public SettingsPage() : base() {
        }
    }
}
