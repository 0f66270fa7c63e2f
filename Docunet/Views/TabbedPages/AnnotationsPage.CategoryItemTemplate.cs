/*
 * Builds in code the view for one category row: a 44-high horizontal row holding a 36x36 image and
 * a single-line label. Each visual property is bound by name to the row's binding context, and the
 * object return type matches the Func<object> that a DataTemplate constructor accepts.
 */
using Docunet.Behaviours;
using Prism.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Docunet.Views.TabbedPages
{
    public partial class AnnotationsPage : ContentPage, IActiveAware, IDestructible
    {
        private object LoadDataTemplate()
        {
            var layout = new StackLayout()
            {
                HeightRequest = 44,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal,
                Spacing = 4,
                VerticalOptions = LayoutOptions.Fill
            };
            // String paths resolve against each item's BindingContext at runtime, so a misspelled
            // property fails silently and leaves the default value.
            layout.SetBinding(VisualElement.BackgroundColorProperty, "BackgroundColor");

            var imageView = new Image
            {
                Aspect = Aspect.AspectFit,
                HeightRequest = 36,
                WidthRequest = 36
            };
            // When HasImage is false the image is not laid out, so the label starts at the row's
            // left edge.
            imageView.SetBinding(VisualElement.IsVisibleProperty, "HasImage");
            imageView.SetBinding(Image.SourceProperty, "Image");

            layout.Children.Add(imageView);
            var label = new Label
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                LineBreakMode = LineBreakMode.NoWrap,
            };
            label.SetBinding(Label.TextProperty, "Text");
            label.SetBinding(Label.TextColorProperty, "TextColor");
            label.VerticalOptions = LayoutOptions.Center;
            // ProvideValue is called with a null service provider and its result is unboxed to
            // double, which throws if it returns another type.
            label.FontSize = (double)new Dordetro.Core.Extensions.CustomNamedSizeExtension() { NamedSize = Dordetro.Core.Extensions.DordetroNamedSize.Small, TargetType = "Label" }.ProvideValue(null);
            layout.Children.Add(label);
            return layout;
        }
    }
}
