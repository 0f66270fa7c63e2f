// Stand-in for the Syncfusion.Buttons.XForms package (Syncfusion.XForms.Buttons: SfButton,
// SfChip, SfSwitch), written from the app's callers.
using System;
using Xamarin.Forms;

namespace Syncfusion.XForms.Buttons
{
    public enum VisualType
    {
        Default,
        Material,
        Cupertino
    }

    /// <summary>A button: an optional icon and a label. A tap raises Clicked.</summary>
    public class SfButton : ContentView
    {
        public static readonly BindableProperty TextProperty = CreateVisual(nameof(Text), typeof(string), null);
        public static readonly BindableProperty TextColorProperty = CreateVisual(nameof(TextColor), typeof(Color), Color.Default);
        public static readonly BindableProperty FontFamilyProperty = CreateVisual(nameof(FontFamily), typeof(string), null);
        public static readonly BindableProperty FontSizeProperty = CreateVisual(nameof(FontSize), typeof(double), 14d);
        public static readonly BindableProperty ImageSourceProperty = CreateVisual(nameof(ImageSource), typeof(ImageSource), null);
        public static readonly BindableProperty ImageWidthProperty = CreateVisual(nameof(ImageWidth), typeof(double), 18d);
        public static readonly BindableProperty ShowIconProperty = CreateVisual(nameof(ShowIcon), typeof(bool), false);
        public static readonly BindableProperty IsCheckedProperty = BindableProperty.Create(nameof(IsChecked), typeof(bool), typeof(SfButton), false, BindingMode.TwoWay);
        /// <summary>
        /// BorderWidth is only stored in this stub: it has no change handler and nothing draws a
        /// border, while the package's SfButton draws a border of this width.
        /// </summary>
        public static readonly BindableProperty BorderWidthProperty = BindableProperty.Create(nameof(BorderWidth), typeof(double), typeof(SfButton), 0d);

        readonly Image icon = new Image { IsVisible = false };
        readonly Label label = new Label { VerticalTextAlignment = TextAlignment.Center };

        public SfButton()
        {
            Content = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 4, Children = { icon, label } };
            var tap = new TapGestureRecognizer();
            // A tap here only raises Clicked: IsChecked never changes and no command runs, whereas
            // the package's SfButton flips IsChecked on a tap when IsCheckable is set and runs its
            // Command.
            tap.Tapped += (s, e) => Clicked?.Invoke(this, EventArgs.Empty);
            GestureRecognizers.Add(tap);
        }

        public event EventHandler Clicked;

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public string FontFamily { get => (string)GetValue(FontFamilyProperty); set => SetValue(FontFamilyProperty, value); }
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public ImageSource ImageSource { get => (ImageSource)GetValue(ImageSourceProperty); set => SetValue(ImageSourceProperty, value); }
        public double ImageWidth { get => (double)GetValue(ImageWidthProperty); set => SetValue(ImageWidthProperty, value); }
        public bool ShowIcon { get => (bool)GetValue(ShowIconProperty); set => SetValue(ShowIconProperty, value); }
        public bool IsChecked { get => (bool)GetValue(IsCheckedProperty); set => SetValue(IsCheckedProperty, value); }
        public double BorderWidth { get => (double)GetValue(BorderWidthProperty); set => SetValue(BorderWidthProperty, value); }

        static BindableProperty CreateVisual(string name, Type type, object defaultValue)
        {
            return BindableProperty.Create(name, type, typeof(SfButton), defaultValue, propertyChanged: (b, o, n) => ((SfButton)b).UpdateVisual());
        }

        void UpdateVisual()
        {
            label.Text = Text;
            label.TextColor = TextColor;
            label.FontFamily = FontFamily;
            if (IsSet(FontSizeProperty))
            {
                label.FontSize = FontSize;
            }
            icon.Source = ImageSource;
            icon.WidthRequest = ImageWidth;
            icon.IsVisible = ShowIcon && ImageSource != null;
        }
    }

    public class SfChip : SfButton
    {
    }

    public class SwitchStateChangedEventArgs : EventArgs
    {
        public SwitchStateChangedEventArgs(bool? newValue)
        {
            NewValue = newValue;
        }

        public bool? NewValue { get; }
    }

    /// <summary>An on/off switch. A tap flips IsOn; every change of IsOn raises StateChanged.</summary>
    public class SfSwitch : View
    {
        public static readonly BindableProperty IsOnProperty = BindableProperty.Create(nameof(IsOn), typeof(bool?), typeof(SfSwitch), false, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((SfSwitch)b).StateChanged?.Invoke(b, new SwitchStateChangedEventArgs((bool?)n)));
        /// <summary>
        /// VisualType is only stored, and this view has no drawing of its own, so this stub shows
        /// no track or thumb, unlike the package's switch.
        /// </summary>
        public static readonly BindableProperty VisualTypeProperty = BindableProperty.Create(nameof(VisualType), typeof(VisualType), typeof(SfSwitch), VisualType.Default);

        public SfSwitch()
        {
            var tap = new TapGestureRecognizer();
            tap.Tapped += (s, e) =>
            {
                if (IsEnabled)
                {
                    IsOn = !(IsOn ?? false);
                }
            };
            GestureRecognizers.Add(tap);
        }

        public event EventHandler<SwitchStateChangedEventArgs> StateChanged;

        public bool? IsOn { get => (bool?)GetValue(IsOnProperty); set => SetValue(IsOnProperty, value); }
        public VisualType VisualType { get => (VisualType)GetValue(VisualTypeProperty); set => SetValue(VisualTypeProperty, value); }
    }
}
