/*
 * Builds the view shown when an annotation row is swiped open: a full-size grid with a centred
 * icon, where a tap runs a command on the page's view model. The command and icon come through the
 * named page container's binding context, and the colour comes from resources found by
 * FindStaticResource.
 */
using Docunet.Behaviours;
using Prism.Navigation;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Docunet.Views.TabbedPages
{
    public partial class AnnotationsPage : ContentPage, IActiveAware, IDestructible
    {
        private DataTemplate CreateAnnotationSwipeTemplate()
        {
            return new DataTemplate(() =>
            {
                // This lookup runs each time the template creates a view. Binding to this
                // element's BindingContext lets row views reach the page's view model instead of
                // only their own item.
                var pageContainer = this.FindByName<Element>("DocunetPageContainer");

                var grid = new Grid
                {
                    BackgroundColor = (Color)FindStaticResource("swipeOpen"),
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Fill
                };
                // The two star rows split the leftover height equally, so the auto-sized middle
                // row holding the image stays vertically centred.
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

                var tapGesture = new TapGestureRecognizer();
                tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.OnAnnotationSwipeCommand", source: pageContainer));
                // "." passes the swiped item itself, the row's binding context, as the command
                // parameter.
                tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                grid.GestureRecognizers.Add(tapGesture);

                var image = new Image
                {
                    BackgroundColor = Color.Transparent,
                    HeightRequest = 32d,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    WidthRequest = 32d
                };
                Grid.SetRow(image, 1);
                image.SetBinding(Image.SourceProperty, new Binding("BindingContext.OpenInNewTabImage", source: pageContainer));
                grid.Children.Add(image);

                return grid;
            });
        }

        private object FindStaticResource(string key)
        {
            object value;
            // Page resources are checked first, so a page-level key wins over an application-level
            // key of the same name.
            if (Resources != null && Resources.TryGetValue(key, out value))
            {
                return value;
            }
            if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
            {
                return value;
            }
            // The Color cast on "swipeOpen" can't take this null, so that key must exist in one of
            // the two dictionaries.
            return null;
        }
    }
}
