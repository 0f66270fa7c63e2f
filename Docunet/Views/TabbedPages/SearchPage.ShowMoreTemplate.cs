/*
 * Builds the cell template for a "... show more" entry on the search page. Each cell is a tappable
 * grid whose taps go to OnMoreItemSelected. Its label's font size follows TextScaleFactor on
 * SearchGrid's binding context, run through a converter that FindConverter looks up by key in page
 * resources, then application resources.
 */
using Docunet.Behaviours;
using Prism.Navigation;
using Xamarin.Forms;

namespace Docunet.Views.TabbedPages
{
    public partial class SearchPage : ContentPage, IActiveAware, IDestructible
    {
        DataTemplate CreateShowMoreTemplate()
        {
            // The factory runs once per created cell, so each cell gets its own recognizer and
            // label.
            return new DataTemplate(() =>
            {
                var tap = new TapGestureRecognizer();
                tap.Tapped += OnMoreItemSelected;

                var label = new Label
                {
                    Margin = new Thickness(5, 5, 5, 5),
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Center,
                    InputTransparent = true,
                    LineBreakMode = LineBreakMode.WordWrap,
                    Text = "... show more"
                };
                Grid.SetRow(label, 0);
                Grid.SetColumn(label, 0);
                // The source is SearchGrid, so the size comes from the page-level context, not the
                // list item. If the key isn't found, the converter is null and the bound value is
                // applied unconverted.
                label.SetBinding(Label.FontSizeProperty,
                    new Binding("BindingContext.TextScaleFactor",
                        converter: FindConverter("TitleTextSizeConverter"),
                        source: SearchGrid));
                // A dynamic resource keeps the colour in step if "activeHighlight" is replaced at
                // runtime.
                label.SetDynamicResource(Label.TextColorProperty, "activeHighlight");

                var innerGrid = new Grid
                {
                    Margin = new Thickness(0, 0, 0, 1),
                    BackgroundColor = Color.Transparent,
                    ColumnSpacing = 0,
                    RowSpacing = 0,
                    RowDefinitions = { new RowDefinition { Height = new GridLength(50) } },
                    ColumnDefinitions = { new ColumnDefinition { Width = GridLength.Star } }
                };
                innerGrid.Children.Add(label);

                var grid = new Grid();
                // The label is input-transparent, so taps on it reach this outer grid's
                // recognizer.
                grid.GestureRecognizers.Add(tap);
                grid.Children.Add(new BoxView { BackgroundColor = Color.Transparent });
                grid.Children.Add(innerGrid);
                return grid;
            });
        }

        IValueConverter FindConverter(string key)
        {
            // If the page resource exists but isn't a converter, the method returns null rather
            // than checking application resources.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value as IValueConverter;

            var appResources = Application.Current?.Resources;
            if (appResources != null && appResources.TryGetValue(key, out value))
                return value as IValueConverter;

            return null;
        }
    }
}
