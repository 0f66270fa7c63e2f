/*
 * Draws a right-pointing chevron as a polyline that fills the view and takes its stroke brush from
 * the StrokeColor bindable property. LeftChevron reuses this drawing by flipping it horizontally.
 */
using Xamarin.Forms;
using Xamarin.Forms.Shapes;

namespace Docunet.Views.Custom
{
    /// <summary>
    /// A "›" chevron drawn as a line, stretched to the view's size, in StrokeColor.
    /// </summary>
    public class RightChevron : ContentView
    {
        /// <summary>
        /// Each change builds a new SolidColorBrush for the polyline. The default Color.Default
        /// does not run this callback, so the line keeps no stroke until StrokeColor is set.
        /// </summary>
        public static readonly BindableProperty StrokeColorProperty = BindableProperty.Create(nameof(StrokeColor), typeof(Color), typeof(RightChevron), Color.Default,
            propertyChanged: (b, o, n) => ((RightChevron)b).line.Stroke = new SolidColorBrush((Color)n));

        /// <summary>
        /// The points (0,0), (1,1) and (0,2) make a shape one unit wide and two tall. Uniform
        /// stretch keeps that 1:2 ratio while scaling it to fit the view.
        /// </summary>
        private readonly Polyline line = new Polyline
        {
            Points = new PointCollection { new Point(0, 0), new Point(1, 1), new Point(0, 2) },
            Aspect = Stretch.Uniform,
            StrokeThickness = 2
        };

        public RightChevron()
        {
            Content = line;
        }

        public Color StrokeColor
        {
            get => (Color)GetValue(StrokeColorProperty);
            set => SetValue(StrokeColorProperty, value);
        }
    }
}
