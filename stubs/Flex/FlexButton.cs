// Stand-in for the Flex package (Flex.Controls.FlexButton), written from the app's callers.
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace Flex.Controls
{
    /// <summary>
    /// A bordered button: a Frame holding a Label. A tap (its TapGestureRecognizer) runs
    /// ClickedCommand with ClickedCommandParameter; with ToggleMode it first
    /// flips IsToggled and raises Toggled. Highlight(bool) switches to the highlight colours.
    /// </summary>
    public class FlexButton : ContentView
    {
        public static readonly BindableProperty TextProperty = Create(nameof(Text), typeof(string), null);
        public static readonly BindableProperty CornerRadiusProperty = Create(nameof(CornerRadius), typeof(int), 0);
        public static readonly BindableProperty BorderThicknessProperty = Create(nameof(BorderThickness), typeof(int), 0);
        public static readonly BindableProperty BorderColorProperty = Create(nameof(BorderColor), typeof(Color), Color.Default);
        public static readonly BindableProperty ForegroundColorProperty = Create(nameof(ForegroundColor), typeof(Color), Color.Default);
        public static readonly BindableProperty HighlightForegroundColorProperty = Create(nameof(HighlightForegroundColor), typeof(Color), Color.Default);
        public static readonly BindableProperty HighlightBackgroundColorProperty = Create(nameof(HighlightBackgroundColor), typeof(Color), Color.Default);
        public static readonly BindableProperty HighlightBorderColorProperty = Create(nameof(HighlightBorderColor), typeof(Color), Color.Default);
        public static readonly BindableProperty FontSizeProperty = Create(nameof(FontSize), typeof(double), 14d);
        public static readonly BindableProperty ClickedCommandProperty = Create(nameof(ClickedCommand), typeof(ICommand), null);
        public static readonly BindableProperty ClickedCommandParameterProperty = Create(nameof(ClickedCommandParameter), typeof(object), null);
        public static readonly BindableProperty ToggleModeProperty = Create(nameof(ToggleMode), typeof(bool), false);
        public static readonly BindableProperty IsToggledProperty = Create(nameof(IsToggled), typeof(bool), false);

        readonly Frame frame;
        readonly Label label;
        bool highlighted;

        public FlexButton()
        {
            label = new Label { HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center };
            frame = new Frame { Padding = 0, HasShadow = false, Content = label };
            Content = frame;
            var tap = new TapGestureRecognizer();
            tap.Tapped += (s, e) => OnTapped();
            GestureRecognizers.Add(tap);
            Highlight(false);
        }

        public event EventHandler<ToggledEventArgs> Toggled;

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public int CornerRadius { get => (int)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }
        public int BorderThickness { get => (int)GetValue(BorderThicknessProperty); set => SetValue(BorderThicknessProperty, value); }
        public Color BorderColor { get => (Color)GetValue(BorderColorProperty); set => SetValue(BorderColorProperty, value); }
        public Color ForegroundColor { get => (Color)GetValue(ForegroundColorProperty); set => SetValue(ForegroundColorProperty, value); }
        public Color HighlightForegroundColor { get => (Color)GetValue(HighlightForegroundColorProperty); set => SetValue(HighlightForegroundColorProperty, value); }
        public Color HighlightBackgroundColor { get => (Color)GetValue(HighlightBackgroundColorProperty); set => SetValue(HighlightBackgroundColorProperty, value); }
        public Color HighlightBorderColor { get => (Color)GetValue(HighlightBorderColorProperty); set => SetValue(HighlightBorderColorProperty, value); }
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public ICommand ClickedCommand { get => (ICommand)GetValue(ClickedCommandProperty); set => SetValue(ClickedCommandProperty, value); }
        public object ClickedCommandParameter { get => GetValue(ClickedCommandParameterProperty); set => SetValue(ClickedCommandParameterProperty, value); }
        public bool ToggleMode { get => (bool)GetValue(ToggleModeProperty); set => SetValue(ToggleModeProperty, value); }

        /// <summary>Setting it repaints the button; only a tap raises Toggled.</summary>
        public bool IsToggled { get => (bool)GetValue(IsToggledProperty); set => SetValue(IsToggledProperty, value); }

        static BindableProperty Create(string name, Type type, object defaultValue)
        {
            return BindableProperty.Create(name, type, typeof(FlexButton), defaultValue,
                propertyChanged: (b, o, n) =>
                {
                    var button = (FlexButton)b;
                    button.Highlight(name == nameof(IsToggled) ? button.IsToggled : button.highlighted);
                });
        }

        /// <summary>
        /// A tap runs at once, with no press phase, so the highlight colours show only through
        /// IsToggled; Flex's own button also shows them while a finger is held down on it.
        /// </summary>
        void OnTapped()
        {
            if (!IsEnabled)
            {
                return;
            }
            if (ToggleMode)
            {
                IsToggled = !IsToggled;
                Toggled?.Invoke(this, new ToggledEventArgs(IsToggled));
            }
            var command = ClickedCommand;
            if (command != null && command.CanExecute(ClickedCommandParameter))
            {
                command.Execute(ClickedCommandParameter);
            }
        }

        /// <summary>Paints the highlight colours (true) or the normal ones (false).</summary>
        void Highlight(bool on)
        {
            highlighted = on;
            if (label == null)
            {
                return;
            }
            label.Text = Text;
            if (IsSet(FontSizeProperty))
            {
                label.FontSize = FontSize;
            }
            label.TextColor = on ? HighlightForegroundColor : ForegroundColor;
            frame.BackgroundColor = on ? HighlightBackgroundColor : BackgroundColor;
            frame.BorderColor = BorderThickness > 0 ? (on ? HighlightBorderColor : BorderColor) : Color.Transparent;
            frame.CornerRadius = CornerRadius;
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == BackgroundColorProperty.PropertyName)
            {
                Highlight(highlighted);
            }
        }
    }
}
