/*
 * Builds in code the view shown behind an annotation when it is swiped for deletion. The view is a
 * grid with the "swipeDelete" background colour, a centred image and a tap gesture that runs a
 * delete command. Resources and named elements are looked up through parentValues, which must be
 * set before LoadDataTemplate is called. The command and image are bound to the BindingContext of
 * the element named "DocunetPageContainer", while the command parameter comes from the swiped
 * item's own context.
 */
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace Docunet.Views.TabbedPages
{
    public partial class AnnotationsPage : ContentPage, Docunet.Behaviours.IActiveAware, Prism.Navigation.IDestructible
    {
        private sealed partial class RightSwipeToDeleteTemplateLoader
        {
            /// <summary>
            /// Elements searched in order for resources and name scopes; if this is still null when
            /// LoadDataTemplate runs, the foreach loops throw.
            /// </summary>
            internal object[] parentValues;
            internal object LoadDataTemplate()
            {
                // If no dictionary holds "swipeDelete", FindResource returns null and the cast to
                // the Color value type throws.
                var swipeGrid = new Grid
                {
                    BackgroundColor = (Color)FindResource("swipeDelete"),
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Fill,
                    RowDefinitions =
                    {
                        new RowDefinition { Height = GridLength.Star },
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Star }
                    }
                };

                var deleteTap = new TapGestureRecognizer();
                deleteTap.SetBinding(TapGestureRecognizer.CommandProperty,
                    new Binding("BindingContext.SwipeToDeleteAnnotationCommand", source: FindReference("DocunetPageContainer")));
                // With no source set, this binds to the item's own context, so the command
                // receives that item's Id.
                deleteTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("Id"));
                swipeGrid.GestureRecognizers.Add(deleteTap);

                var deleteImage = new Image
                {
                    BackgroundColor = Color.Transparent,
                    HeightRequest = 32d,
                    WidthRequest = 32d,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetRow(deleteImage, 1);
                deleteImage.SetBinding(Image.SourceProperty,
                    new Binding("BindingContext.SwipeToDeleteImage", source: FindReference("DocunetPageContainer")));
                swipeGrid.Children.Add(deleteImage);

                return swipeGrid;
            }

            private object FindResource(string key)
            {
                foreach (var value in parentValues)
                {
                    // The first match wins, so earlier entries shadow later ones.
                    if (value is VisualElement element && element.Resources != null
                        && element.Resources.TryGetValue(key, out var resource))
                        return resource;
                }

                if (Application.Current?.Resources != null
                    && Application.Current.Resources.TryGetValue(key, out var appResource))
                    return appResource;

                return null;
            }

            private object FindReference(string name)
            {
                foreach (var value in parentValues)
                {
                    if (value is BindableObject bindable)
                    {
                        // Elements without a name scope are skipped, and the search stops at the
                        // first scope that finds the name.
                        var found = NameScope.GetNameScope(bindable)?.FindByName(name);
                        if (found != null)
                            return found;
                    }
                }

                return null;
            }
        }
    }
}
