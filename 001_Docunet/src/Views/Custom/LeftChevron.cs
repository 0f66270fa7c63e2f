using Xamarin.Forms;
using Xamarin.Forms.Shapes;

namespace Docunet.Views.Custom
{
    /// <summary>
    /// A "‹" chevron drawn as a line, stretched to the view's size, in StrokeColor.
    /// </summary>
    public class LeftChevron : ContentView
    {
        public static readonly BindableProperty StrokeColorProperty = BindableProperty.Create(nameof(StrokeColor), typeof(Color), typeof(LeftChevron), Color.Default,
            propertyChanged: (b, o, n) => ((LeftChevron)b).line.Stroke = new SolidColorBrush((Color)n));

        private readonly Polyline line = new Polyline
        {
            Points = new PointCollection { new Point(1, 0), new Point(0, 1), new Point(1, 2) },
            Aspect = Stretch.Uniform,
            StrokeThickness = 2
        };

        public LeftChevron()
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
