/*
 * Builds a divider for the document library page: a thin, half-transparent line stretched across
 * the width inside a stack layout, with its colour taken from a theme resource.
 */
using Docunet.Behaviours;
using Prism.Navigation;
using Xamarin.Forms;

namespace Docunet.Views.TabbedPages
{
    public partial class DocumentLibraryPage : ContentPage, IActiveAware, IDestructible
    {
        #region Templates

        // Divider shown at the bottom of an item, coloured by the active text resource
        private static View CreateActiveSeparatorTemplate()
        {
            var separator = new BoxView
            {
                HeightRequest = 1d,
                HorizontalOptions = LayoutOptions.Fill,
                Opacity = 0.5,
                VerticalOptions = LayoutOptions.End
            };
            // A dynamic resource is looked up by key and re-applied whenever the "activeText"
            // entry changes, so the line follows theme changes at runtime instead of keeping its
            // first colour.
            separator.SetDynamicResource(VisualElement.BackgroundColorProperty, "activeText");

            var layout = new StackLayout();
            layout.Children.Add(separator);
            return layout;
        }

        #endregion
    }
}
