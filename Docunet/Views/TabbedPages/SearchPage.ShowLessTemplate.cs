/*
 * Builds in code a list cell reading "... show less" whose taps go to the owning page's
 * OnLessItemSelected handler. The label's font size follows the TextScaleFactor on the SearchGrid
 * element's binding context, and its colour follows the activeHighlight resource. The root field
 * must be set to the owning page before LoadDataTemplate is called, because the template reads its
 * handler and resources from it.
 */
using Docunet.Behaviours;
using Prism.Navigation;
using Xamarin.Forms;

namespace Docunet.Views.TabbedPages
{
    public partial class SearchPage : ContentPage, IActiveAware, IDestructible
    {
        private sealed partial class ShowLessItemTemplate
        {
            /// <summary>
            /// Each call builds a new ViewCell with its own tap recognizer.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var tapGesture = new TapGestureRecognizer();
                tapGesture.Tapped += root.OnLessItemSelected;

                var tapArea = new BoxView
                {
                    BackgroundColor = Color.Transparent
                };

                // InputTransparent lets taps on the text reach the recognizer on the outer grid.
                var label = new Label
                {
                    Margin = new Thickness(5, 5, 5, 5),
                    InputTransparent = true,
                    LineBreakMode = LineBreakMode.WordWrap,
                    Text = "... show less",
                    VerticalTextAlignment = TextAlignment.Center
                };
                Grid.SetRow(label, 0);
                Grid.SetColumn(label, 0);

                object converter;
                // The page's own converter takes precedence. Otherwise the application dictionary
                // is used, whose indexer throws if the key is missing there too.
                if (!root.Resources.TryGetValue("TitleTextSizeConverter", out converter))
                {
                    converter = Application.Current.Resources["TitleTextSizeConverter"];
                }
                // The path reaches through SearchGrid's BindingContext, so the font size changes
                // whenever the scale factor changes.
                label.SetBinding(Label.FontSizeProperty, new Binding(
                    "BindingContext.TextScaleFactor",
                    converter: (IValueConverter)converter,
                    source: root.FindByName("SearchGrid")));
                // A dynamic resource, so the colour updates if the resource is replaced at
                // runtime.
                label.SetDynamicResource(Label.TextColorProperty, "activeHighlight");

                // The bottom margin of 1 leaves a one-unit strip of the outer grid showing below
                // the content.
                var contentGrid = new Grid
                {
                    Margin = new Thickness(0, 0, 0, 1),
                    BackgroundColor = Color.Transparent,
                    ColumnSpacing = 0,
                    RowSpacing = 0
                };
                contentGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
                contentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                contentGrid.Children.Add(label);

                var cellGrid = new Grid();
                // The recognizer sits on the outermost grid, so a tap anywhere in the cell raises
                // it.
                cellGrid.GestureRecognizers.Add(tapGesture);
                cellGrid.Children.Add(tapArea);
                cellGrid.Children.Add(contentGrid);

                return new ViewCell
                {
                    View = cellGrid
                };
            }
        }

        private sealed partial class ShowLessItemTemplate
        {
            internal object[] parentValues;
            /// <summary>
            /// The owning page, which supplies the tap handler, the converter lookup and the
            /// SearchGrid binding source.
            /// </summary>
            internal SearchPage root;
        }
    }
}
