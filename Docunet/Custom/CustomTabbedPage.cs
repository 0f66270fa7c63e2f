using System;
using Xamarin.Forms;

namespace Docunet.Custom
{
    /// <summary>
    /// The side menu's tab bar. HasBackButton and HasNavigationBar are handed on to the
    /// NavigationPage attached properties of this page. TabReselected is raised when the already
    /// selected tab is tapped again.
    /// </summary>
    public class CustomTabbedPage : TabbedPage
    {
        public static readonly BindableProperty HasBackButtonProperty = BindableProperty.Create(nameof(HasBackButton), typeof(bool), typeof(CustomTabbedPage), true,
            propertyChanged: (b, o, n) => NavigationPage.SetHasBackButton(b as Page, (bool)n));

        public static readonly BindableProperty HasNavigationBarProperty = BindableProperty.Create(nameof(HasNavigationBar), typeof(bool), typeof(CustomTabbedPage), true,
            propertyChanged: (b, o, n) => NavigationPage.SetHasNavigationBar(b, (bool)n));

        public event EventHandler TabReselected;

        public bool HasBackButton
        {
            get => (bool)GetValue(HasBackButtonProperty);
            set => SetValue(HasBackButtonProperty, value);
        }

        public bool HasNavigationBar
        {
            get => (bool)GetValue(HasNavigationBarProperty);
            set => SetValue(HasNavigationBarProperty, value);
        }

        /// <summary>
        /// Called by the platform renderer (or the headless driver, as the device's stand-in) when
        /// the user taps the tab that is already selected.
        /// </summary>
        public void SendTabReselected()
        {
            TabReselected?.Invoke(this, EventArgs.Empty);
        }
    }
}
