/*
 * Builds the page from its XAML, keeps its content inside the iOS safe area and leaves the
 * hardware back button to its default handling.
 */
using Xamarin.Forms;
using Dordetro.Core.Extensions;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Internals;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace Dordetro.Core.Views
{
    public partial class UnregistrationPage : ContentPage
    {
        public UnregistrationPage()
        {
            InitializeComponent();
            On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);
        }

        /// <summary>
        /// Returning false marks the press unhandled, so the default back navigation still happens.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return false;
        }
    }
}
