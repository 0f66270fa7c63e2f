/*
 * Builds the data template for the group headers of the search list. Each header is a padded grid
 * with one bold label. The label's text comes from a converter applied to the group object itself.
 * Its font size follows TextScaleFactor on the binding context of SearchGrid. FindStaticResource
 * resolves both converters, checking the page's resources before the application's.
 */
#pragma warning disable CS1591 

using Prism.Navigation;
using Xamarin.Forms;
using Docunet.Behaviours;

using Xamarin.Forms.Xaml;
using Dordetro.Core.Extensions;

namespace Docunet.Views.TabbedPages
{
    public partial class SearchPage : ContentPage, IActiveAware, IDestructible
    {
        private DataTemplate CreateSearchGroupHeaderTemplate()
        {
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    Padding = new Thickness(10, 10, 10, 10),
                    ColumnSpacing = 0,
                    MinimumHeightRequest = 48,
                    RowSpacing = 0
                };
                grid.SetDynamicResource(VisualElement.BackgroundColorProperty, "listHeaderBackground");
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(300) });

                var label = new Label
                {
                    FontAttributes = FontAttributes.Bold,
                    HorizontalOptions = LayoutOptions.Start,
                    InputTransparent = true,
                    VerticalTextAlignment = TextAlignment.Center
                };
                Grid.SetRow(label, 0);
                Grid.SetColumn(label, 0);
                // The source is SearchGrid rather than the header's own binding context, which is
                // the group, so the size tracks the page-level scale factor.
                label.SetBinding(Label.FontSizeProperty, new Binding(
                    "BindingContext.TextScaleFactor",
                    converter: (IValueConverter)FindStaticResource("TitleTextSizeConverter"),
                    source: SearchGrid));
                // The path "." passes the whole group object to the converter.
                label.SetBinding(Label.TextProperty, new Binding(
                    ".",
                    converter: (IValueConverter)FindStaticResource("SearchGroupTableTitleConverter")));
                label.SetDynamicResource(Label.TextColorProperty, "activeText");

                grid.Children.Add(label);
                return grid;
            });
        }

        private object FindStaticResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            // With no current application the result is null, so the cast at the call site yields
            // a null converter.
            return Application.Current?.Resources[key];
        }
    }
}
