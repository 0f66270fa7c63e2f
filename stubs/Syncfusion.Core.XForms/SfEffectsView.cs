// Stand-in for the Syncfusion.Core.XForms package (Syncfusion.XForms.EffectsView), written from
// the app's callers.
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace Syncfusion.XForms.EffectsView
{
    [Flags]
    public enum SfEffects
    {
        None = 0,
        Ripple = 1,
        Highlight = 2,
        Scale = 4,
        Selection = 8
    }

    public enum AutoResetEffects
    {
        None,
        Ripple,
        Highlight,
        Scale
    }

    /// <summary>
    /// A content view that reports touches. A tap (its own TapGestureRecognizer) raises
    /// TouchDown; SendLongPressed() is the long press (the device stand-in calls it).
    /// </summary>
    public class SfEffectsView : ContentView
    {
        /// <summary>
        /// The effect properties are only stored: this stub draws no ripple, highlight or scale,
        /// unlike the Syncfusion control, which renders them.
        /// </summary>
        public static readonly BindableProperty AutoResetEffectProperty = BindableProperty.Create(nameof(AutoResetEffect), typeof(AutoResetEffects), typeof(SfEffectsView), AutoResetEffects.None);
        public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create(nameof(CornerRadius), typeof(Thickness), typeof(SfEffectsView), default(Thickness));
        public static readonly BindableProperty FadeOutRippleProperty = BindableProperty.Create(nameof(FadeOutRipple), typeof(bool), typeof(SfEffectsView), false);
        public static readonly BindableProperty LongPressEffectsProperty = BindableProperty.Create(nameof(LongPressEffects), typeof(SfEffects), typeof(SfEffectsView), SfEffects.Ripple);
        public static readonly BindableProperty LongPressedCommandProperty = BindableProperty.Create(nameof(LongPressedCommand), typeof(ICommand), typeof(SfEffectsView), null);
        public static readonly BindableProperty LongPressedCommandParameterProperty = BindableProperty.Create(nameof(LongPressedCommandParameter), typeof(object), typeof(SfEffectsView), null);
        public static readonly BindableProperty RippleColorProperty = BindableProperty.Create(nameof(RippleColor), typeof(Color), typeof(SfEffectsView), Color.Default);

        public SfEffectsView()
        {
            var tap = new TapGestureRecognizer();
            // TouchDown is raised here from a completed tap, so it comes after the finger lifts,
            // unlike the Syncfusion control, which raises it when the touch starts.
            tap.Tapped += (s, e) =>
            {
                TouchDown?.Invoke(this, EventArgs.Empty);
            };
            GestureRecognizers.Add(tap);
        }

        public event EventHandler TouchDown;
        public event EventHandler LongPressed;

        public AutoResetEffects AutoResetEffect { get => (AutoResetEffects)GetValue(AutoResetEffectProperty); set => SetValue(AutoResetEffectProperty, value); }
        public Thickness CornerRadius { get => (Thickness)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }
        public bool FadeOutRipple { get => (bool)GetValue(FadeOutRippleProperty); set => SetValue(FadeOutRippleProperty, value); }
        public SfEffects LongPressEffects { get => (SfEffects)GetValue(LongPressEffectsProperty); set => SetValue(LongPressEffectsProperty, value); }
        public ICommand LongPressedCommand { get => (ICommand)GetValue(LongPressedCommandProperty); set => SetValue(LongPressedCommandProperty, value); }
        public object LongPressedCommandParameter { get => GetValue(LongPressedCommandParameterProperty); set => SetValue(LongPressedCommandParameterProperty, value); }
        public Color RippleColor { get => (Color)GetValue(RippleColorProperty); set => SetValue(RippleColorProperty, value); }

        /// <summary>Device stand-in hook: a long press on this view.</summary>
        public void SendLongPressed()
        {
            LongPressed?.Invoke(this, EventArgs.Empty);
            var command = LongPressedCommand;
            if (command != null && command.CanExecute(LongPressedCommandParameter))
            {
                command.Execute(LongPressedCommandParameter);
            }
        }
    }
}
