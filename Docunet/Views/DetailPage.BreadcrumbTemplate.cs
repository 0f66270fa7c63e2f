/*
 * Builds the view for one breadcrumb item on the detail page: a horizontal row with an icon label
 * and a single-line title label, both bound to the item. Tapping the row runs the
 * BreadcrumbSelected command of the page's DetailContainer, with the item as parameter. Converters
 * come from the page's resources first, then from the application's.
 */
using Prism.Navigation;
using Dordetro.Core.Utilities.Fonts;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Docunet.Views
{
    public partial class DetailPage : ContentPage, IDestructible
    {
        DataTemplate CreateBreadcrumbTemplate()
        {
            // The factory runs for each item the template creates, so every row gets its own
            // layout, labels and tap recognizer.
            return new DataTemplate(() =>
            {
                var layout = new StackLayout
                {
                    Margin = new Thickness(4, 0),
                    HorizontalOptions = LayoutOptions.Start,
                    IsClippedToBounds = true,
                    MinimumHeightRequest = 36,
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 4,
                    VerticalOptions = LayoutOptions.Center
                };

                var breadcrumbImage = new Label
                {
                    Margin = new Thickness(8, 0, 8, 0),
                    FontFamily = FontUtils.FontAwesome,
                    FontSize = 20,
                    HorizontalOptions = LayoutOptions.Start,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    StyleId = "breadcrumbImage"
                };

                // Each row has its own name scope, so the icon's registered name resolves within
                // that row and does not clash across rows.
                var nameScope = new NameScope();
                NameScope.SetNameScope(layout, nameScope);
                ((INameScope)nameScope).RegisterName("breadcrumbImage", breadcrumbImage);

                var tapGesture = new TapGestureRecognizer();
                // The command comes from the container's BindingContext rather than from the row,
                // because the row's BindingContext is the breadcrumb item itself.
                tapGesture.SetBinding(TapGestureRecognizer.CommandProperty,
                    new Binding("BindingContext.BreadcrumbSelected", source: FindByName("DetailContainer")));
                // Binding to "." passes the whole tapped item to the command.
                tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                layout.GestureRecognizers.Add(tapGesture);

                breadcrumbImage.SetBinding(Label.TextProperty,
                    new Binding(".", converter: (IValueConverter)FindBreadcrumbResource("BreadcrumbIconConverter")));
                breadcrumbImage.SetDynamicResource(Label.TextColorProperty, "activeText");
                layout.Children.Add(breadcrumbImage);

                var titleLabel = new Label
                {
                    LineBreakMode = LineBreakMode.TailTruncation,
                    MaxLines = 1,
                    VerticalOptions = LayoutOptions.Center,
                    VerticalTextAlignment = TextAlignment.Center
                };
                // The title's font size follows the item's TextScaleFactor through the converter.
                titleLabel.SetBinding(Label.FontSizeProperty,
                    new Binding("TextScaleFactor", converter: (IValueConverter)FindBreadcrumbResource("TitleTextSizeConverter")));
                titleLabel.SetBinding(Label.TextProperty, new Binding("Title"));
                titleLabel.SetDynamicResource(Label.TextColorProperty, "activeText");
                layout.Children.Add(titleLabel);

                return layout;
            });
        }

        object FindBreadcrumbResource(string key)
        {
            // A key in the page's resources wins; otherwise the application dictionary's indexer
            // is used, which throws if the key is absent there too.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }
    }
}
