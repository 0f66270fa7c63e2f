/*
 * Builds two code-defined Xamarin.Forms data templates for the settings page: a menu item shown as
 * a centered 36x36 image bound to the item's Image, and a status header label bound to
 * CleanStatusMessage. Colors come from dynamic resources, so they follow theme changes at runtime.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Docunet.Behaviours;
using Dordetro.Core.Extensions;
using Prism.Navigation;

namespace Docunet.Views.TabbedPages
{
    public partial class SettingsPage : ContentPage, IActiveAware, IDestructible
    {
        private DataTemplate CreateMenuItemTemplate()
        {
            // The factory lambda runs each time the template creates a view, so every item gets
            // its own views.
            return new DataTemplate(() =>
            {
                var layout = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Spacing = 0,
                    VerticalOptions = LayoutOptions.Fill
                };
                // A dynamic resource re-reads the "webviewBackground" key whenever that resource
                // is replaced.
                layout.SetDynamicResource(VisualElement.BackgroundColorProperty, "webviewBackground");

                var image = new Image
                {
                    Margin = new Thickness(0, 1),
                    Aspect = Aspect.AspectFit,
                    HeightRequest = 36,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    WidthRequest = 36
                };
                // The path is resolved against each item's BindingContext.
                image.SetBinding(Image.SourceProperty, "Image");

                layout.Children.Add(image);
                return layout;
            });
        }

        private DataTemplate CreateStatusHeaderTemplate()
        {
            return new DataTemplate(() =>
            {
                var label = new Label
                {
                    Margin = new Thickness(32, 16),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    VerticalTextAlignment = TextAlignment.Center
                };
                label.SetDynamicResource(VisualElement.BackgroundColorProperty, "activeBackground");
                label.SetBinding(Label.TextProperty, "CleanStatusMessage");
                label.SetDynamicResource(Label.TextColorProperty, "activeText");

                var sizeExtension = new CustomNamedSizeExtension
                {
                    NamedSize = DordetroNamedSize.Medium,
                    TargetType = "Label"
                };
                // ProvideValue gets a null service provider, and the cast throws
                // InvalidCastException unless the result is a boxed double.
                label.FontSize = (double)((IMarkupExtension)sizeExtension).ProvideValue(null);

                return label;
            });
        }
    }
}
