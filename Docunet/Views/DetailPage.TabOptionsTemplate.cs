/*
 * Builds the tab options panel for the detail page in code, as a two-column grid with icons on the
 * left and tappable text labels on the right. Each label is wired to a click handler defined
 * elsewhere in this partial class. The two bulk-close labels show only while the detail
 * container's binding context reports other tabs that can be closed. Font sizes follow the
 * TextScaleFactor binding through a converter found in page or application resources. Colors are
 * dynamic resources, so theme changes apply without rebuilding the views.
 */
namespace Docunet.Views
{
    using Prism.Navigation;
    using System;
    using Dordetro.Core.Utilities.Fonts;
    using Xamarin.Forms;

    public partial class DetailPage : ContentPage, IDestructible
    {
        /// <summary>
        /// A new DataTemplate is returned on every read, and each time it is instantiated it calls
        /// CreateTabOptions, so each instance gets its own views and tap recognizers.
        /// </summary>
        private DataTemplate TabOptionsTemplate => new DataTemplate(CreateTabOptions);

        private View CreateTabOptions()
        {
            // Rows 0 to 2 hold the close commands, row 3 is a fixed 2-unit separator row and row 4
            // holds the new tab command; column 0 sizes to the icons and column 1 takes the
            // remaining width.
            var grid = new Grid
            {
                Padding = new Thickness(8, 8, 8, 0),
                ColumnSpacing = 4,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Star }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = 2 },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };

            // Only row 0 gets an icon, so rows 1 and 2 leave column 0 empty beneath it.
            grid.Children.Add(CreateTabOptionsIcon("\uF00D", 0, TextAlignment.Start));
            grid.Children.Add(CreateTabOptionsButton("CloseTabButton", "Close", 0, CloseTabButton_Clicked, false));
            grid.Children.Add(CreateTabOptionsButton("CloseAllTabButton", "Close all", 1, CloseAllTabsButton_Clicked, true));
            grid.Children.Add(CreateTabOptionsButton("CloseAllButThisButton", "Close all but this", 2, CloseAllButThisTabButton_Clicked, true));

            var separator = new BoxView
            {
                HorizontalOptions = LayoutOptions.Fill,
                Opacity = 0.25
            };
            // Spans both columns of row 3, and its color comes from the "activeText" resource at
            // 25% opacity.
            Grid.SetRow(separator, 3);
            Grid.SetColumn(separator, 0);
            Grid.SetColumnSpan(separator, 2);
            separator.SetDynamicResource(BackgroundColorProperty, "activeText");
            grid.Children.Add(separator);

            grid.Children.Add(CreateTabOptionsIcon("\uF067", 4, TextAlignment.Center));
            grid.Children.Add(CreateTabOptionsButton("NewTabButton", "New tab", 4, NewTabButton_Clicked, false));

            return grid;
        }

        private Label CreateTabOptionsIcon(string glyph, int row, TextAlignment horizontalTextAlignment)
        {
            var label = new Label
            {
                Margin = new Thickness(0, 4),
                FontFamily = FontUtils.FontAwesome,
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = horizontalTextAlignment,
                Text = glyph,
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            Grid.SetRow(label, row);
            Grid.SetColumn(label, 0);
            // No source is given, so the binding resolves against the binding context the label
            // inherits from the grid.
            label.SetBinding(Label.FontSizeProperty, new Binding("TextScaleFactor", converter: GetTitleTextSizeConverter()));
            label.SetDynamicResource(Label.TextColorProperty, "activeHighlight");
            return label;
        }

        private Label CreateTabOptionsButton(string styleId, string text, int row, EventHandler tapped, bool onlyWithOtherTabs)
        {
            var label = new Label
            {
                StyleId = styleId,
                Margin = new Thickness(0, 4),
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.Start,
                HorizontalTextAlignment = TextAlignment.Start,
                Text = text,
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            Grid.SetRow(label, row);
            Grid.SetColumn(label, 1);
            label.SetBinding(Label.FontSizeProperty, new Binding("TextScaleFactor", converter: GetTitleTextSizeConverter()));
            if (onlyWithOtherTabs)
            {
                // The source is DetailContainer, so the path reads its BindingContext rather than
                // the label's own context; when the value is false the label is hidden.
                label.SetBinding(IsVisibleProperty, new Binding("BindingContext.CanCloseOtherTabs", source: DetailContainer));
            }

            label.SetDynamicResource(Label.TextColorProperty, "activeText");

            var tapGesture = new TapGestureRecognizer();
            tapGesture.Tapped += tapped;
            label.GestureRecognizers.Add(tapGesture);
            return label;
        }

        private IValueConverter GetTitleTextSizeConverter()
        {
            // A converter in the page's own resources takes precedence; otherwise the application
            // resources are indexed, which throws if the key is absent there too, and either cast
            // throws if the entry is not an IValueConverter.
            if (Resources.TryGetValue("TitleTextSizeConverter", out var converter))
            {
                return (IValueConverter)converter;
            }

            return (IValueConverter)Application.Current.Resources["TitleTextSizeConverter"];
        }
    }
}
