// Stand-in for the Syncfusion.SfBadgeView.XForms package (Syncfusion.XForms.BadgeView), written
// from the app's callers.
using Xamarin.Forms;

namespace Syncfusion.XForms.BadgeView
{
    public enum BadgeType
    {
        Dark,
        Error,
        Info,
        Light,
        None,
        Primary,
        Secondary,
        Success,
        Warning
    }

    public enum BadgeAnimation
    {
        None,
        Scale
    }

    /// <summary>The look of a badge; it takes its binding context from its badge view.</summary>
    public class BadgeSetting : BindableObject
    {
        public static readonly BindableProperty BackgroundColorProperty = BindableProperty.Create(nameof(BackgroundColor), typeof(Color), typeof(BadgeSetting), Color.Default);
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(BadgeSetting), Color.Default);
        public static readonly BindableProperty StrokeProperty = BindableProperty.Create(nameof(Stroke), typeof(Color), typeof(BadgeSetting), Color.Default);
        public static readonly BindableProperty StrokeWidthProperty = BindableProperty.Create(nameof(StrokeWidth), typeof(double), typeof(BadgeSetting), 0d);
        public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create(nameof(CornerRadius), typeof(Thickness), typeof(BadgeSetting), default(Thickness));
        public static readonly BindableProperty FontSizeProperty = BindableProperty.Create(nameof(FontSize), typeof(double), typeof(BadgeSetting), 12d);
        public static readonly BindableProperty FontAttributesProperty = BindableProperty.Create(nameof(FontAttributes), typeof(FontAttributes), typeof(BadgeSetting), FontAttributes.None);
        public static readonly BindableProperty BadgeTypeProperty = BindableProperty.Create(nameof(BadgeType), typeof(BadgeType), typeof(BadgeSetting), BadgeType.Primary);
        public static readonly BindableProperty BadgeAnimationProperty = BindableProperty.Create(nameof(BadgeAnimation), typeof(BadgeAnimation), typeof(BadgeSetting), BadgeAnimation.Scale);

        public Color BackgroundColor { get => (Color)GetValue(BackgroundColorProperty); set => SetValue(BackgroundColorProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public Color Stroke { get => (Color)GetValue(StrokeProperty); set => SetValue(StrokeProperty, value); }
        public double StrokeWidth { get => (double)GetValue(StrokeWidthProperty); set => SetValue(StrokeWidthProperty, value); }
        public Thickness CornerRadius { get => (Thickness)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public FontAttributes FontAttributes { get => (FontAttributes)GetValue(FontAttributesProperty); set => SetValue(FontAttributesProperty, value); }
        public BadgeType BadgeType { get => (BadgeType)GetValue(BadgeTypeProperty); set => SetValue(BadgeTypeProperty, value); }
        public BadgeAnimation BadgeAnimation { get => (BadgeAnimation)GetValue(BadgeAnimationProperty); set => SetValue(BadgeAnimationProperty, value); }
    }

    /// <summary>Shows its Content (if any) with a badge label holding BadgeText.</summary>
    [ContentProperty(nameof(Content))]
    public class SfBadgeView : Grid
    {
        public static readonly BindableProperty BadgeTextProperty = BindableProperty.Create(nameof(BadgeText), typeof(string), typeof(SfBadgeView), null,
            propertyChanged: (b, o, n) => ((SfBadgeView)b).badge.Text = (string)n);
        public static readonly BindableProperty BadgeSettingsProperty = BindableProperty.Create(nameof(BadgeSettings), typeof(BadgeSetting), typeof(SfBadgeView), null,
            propertyChanged: (b, o, n) => ((SfBadgeView)b).ApplySettings());
        public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(SfBadgeView), null,
            propertyChanged: (b, o, n) => ((SfBadgeView)b).Arrange());

        readonly Label badge = new Label();

        public SfBadgeView()
        {
            Arrange();
        }

        public string BadgeText { get => (string)GetValue(BadgeTextProperty); set => SetValue(BadgeTextProperty, value); }
        public BadgeSetting BadgeSettings { get => (BadgeSetting)GetValue(BadgeSettingsProperty); set => SetValue(BadgeSettingsProperty, value); }
        public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            if (BadgeSettings != null)
            {
                SetInheritedBindingContext(BadgeSettings, BindingContext);
            }
        }

        /// <summary>
        /// Only TextColor, BackgroundColor and FontAttributes reach the badge label; Stroke,
        /// StrokeWidth, CornerRadius, FontSize, BadgeType and BadgeAnimation are stored but not
        /// drawn, unlike the Syncfusion control, which renders them.
        /// </summary>
        void ApplySettings()
        {
            var settings = BadgeSettings;
            if (settings == null)
            {
                return;
            }
            SetInheritedBindingContext(settings, BindingContext);
            badge.SetBinding(Label.TextColorProperty, new Binding(nameof(BadgeSetting.TextColor), source: settings));
            badge.SetBinding(BackgroundColorProperty, new Binding(nameof(BadgeSetting.BackgroundColor), source: settings));
            badge.SetBinding(Label.FontAttributesProperty, new Binding(nameof(BadgeSetting.FontAttributes), source: settings));
        }

        void Arrange()
        {
            Children.Clear();
            if (Content != null)
            {
                Children.Add(Content);
            }
            // The badge label shares the grid's single cell with Content and so overlaps it,
            // unlike the Syncfusion control, which places the badge at a corner chosen through its
            // badge settings.
            Children.Add(badge);
        }
    }
}
