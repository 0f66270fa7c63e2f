/*
 * Builds the template for the area revealed when a document item is swiped open. It is a full-size
 * grid coloured with the "swipeOpen" resource and holds a centred 32×32 icon. Tapping the grid
 * runs a command from DocumentLibraryGrid's binding context, passing the swiped item.
 */
namespace Docunet.Views.TabbedPages
{
    using Docunet.Behaviours;
    using Prism.Navigation;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    public partial class DocumentLibraryPage : ContentPage, IActiveAware, IDestructible
    {
        #region Fields
        #endregion

        #region Constructors
        #endregion

        #region Properties
        #endregion

        #region Delegates
        #endregion

        #region Events
        #endregion

        #region Methods       
        private DataTemplate CreateSwipeOpenTemplate()
        {
            // The factory runs once per realized item, so each item gets its own grid and tap
            // recognizer.
            return new DataTemplate(() =>
            {
                object swipeOpenColor;
                // Page resources are checked first. Application resources are used only when the
                // page has no entry and Application.Current exists.
                if (!Resources.TryGetValue("swipeOpen", out swipeOpenColor) && Application.Current != null)
                {
                    Application.Current.Resources.TryGetValue("swipeOpen", out swipeOpenColor);
                }

                var swipeGrid = new Grid
                {
                    BackgroundColor = (Color)swipeOpenColor,
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Fill
                };
                // The star rows above and below the Auto row keep the icon row vertically centred.
                swipeGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                swipeGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                swipeGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

                var openTap = new TapGestureRecognizer();
                // This binds to DocumentLibraryGrid's context, not the item's, because the
                // template's own BindingContext is the item.
                openTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.SwipeToDisplayContentSections", source: DocumentLibraryGrid));
                // "." passes the bound item itself as the command parameter.
                openTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                swipeGrid.GestureRecognizers.Add(openTap);

                var openImage = new Image
                {
                    BackgroundColor = Color.Transparent,
                    HeightRequest = 32,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    WidthRequest = 32
                };
                Grid.SetRow(openImage, 1);
                // The icon comes from the same grid context as the command.
                openImage.SetBinding(Image.SourceProperty, new Binding("BindingContext.OpenInNewTabImage", source: DocumentLibraryGrid));
                swipeGrid.Children.Add(openImage);

                return swipeGrid;
            });
        }
        #endregion
    }
}
