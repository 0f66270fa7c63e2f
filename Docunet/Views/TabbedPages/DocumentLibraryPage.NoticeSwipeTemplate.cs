/*
 * Builds the template for a list item's revealed swipe area: a full-size grid tinted with the
 * "swipeOpen" colour, with a 32-by-32 icon in its middle row. Tapping anywhere on the grid runs
 * the SwipeToDisplayNoticesAndRevisions command, passing the item itself as the parameter. The
 * command and icon come from the BindingContext of the element named DocumentLibraryGrid.
 */
using Docunet.Behaviours;
using Prism.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DataTemplate = Xamarin.Forms.DataTemplate;

namespace Docunet.Views.TabbedPages
{
    public partial class DocumentLibraryPage : IActiveAware, IDestructible
    {
        private DataTemplate CreateSwipeTemplate()
        {
            return new DataTemplate(() =>
            {
                object swipeOpen;
                // The page's own resource wins; otherwise the application-wide entry is used, and
                // that indexer throws if the key is missing there too.
                if (!Resources.TryGetValue("swipeOpen", out swipeOpen))
                {
                    swipeOpen = Application.Current.Resources["swipeOpen"];
                }

                // Binding with this element as the source lets each row reach the page-level
                // context rather than its own item context.
                var documentLibraryGrid = FindByName("DocumentLibraryGrid");

                var root = new Grid
                {
                    BackgroundColor = (Color)swipeOpen,
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Fill
                };

                // The two star rows share the leftover height equally, which keeps the Auto row,
                // and so the icon, vertically centred.
                var row0 = new RowDefinition { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*") };
                var row1 = new RowDefinition { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto") };
                var row2 = new RowDefinition { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*") };
                root.RowDefinitions.Add(row0);
                root.RowDefinitions.Add(row1);
                root.RowDefinitions.Add(row2);

                var tapGestureRecognizer = new TapGestureRecognizer();
                tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty,
                    new Binding("BindingContext.SwipeToDisplayNoticesAndRevisions", source: documentLibraryGrid));
                // "." binds to the row's own BindingContext, so the command receives the tapped
                // item.
                tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                root.GestureRecognizers.Add(tapGestureRecognizer);

                var swipeBar = new Image
                {
                    BackgroundColor = Color.Transparent,
                    HeightRequest = 32,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    WidthRequest = 32
                };
                Grid.SetRow(swipeBar, 1);
                // The icon source also comes from the page-level context, not from the item.
                swipeBar.SetBinding(Image.SourceProperty,
                    new Binding("BindingContext.OpenInNewTabImage", source: documentLibraryGrid));
                root.Children.Add(swipeBar);

                return root;
            });
        }
    }
}
