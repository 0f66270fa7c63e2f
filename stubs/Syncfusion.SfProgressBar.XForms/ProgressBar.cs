// Stand-in for the Syncfusion.SfProgressBar.XForms package (Syncfusion.XForms.ProgressBar),
// written from the app's callers.
using Xamarin.Forms;

namespace Syncfusion.XForms.ProgressBar
{
    public enum IndeterminateEasingEffects
    {
        Linear,
        SinIn,
        SinOut,
        SinInOut,
        CubicIn,
        CubicOut,
        CubicInOut,
        Cubic,
        BounceIn,
        BounceOut
    }

    /// <summary>Holds a progress value between Minimum and Maximum, or an indeterminate state.</summary>
    public abstract class ProgressBarBase : View
    {
        public static readonly BindableProperty ProgressProperty = BindableProperty.Create(nameof(Progress), typeof(double), typeof(ProgressBarBase), 0d);
        public static readonly BindableProperty MinimumProperty = BindableProperty.Create(nameof(Minimum), typeof(double), typeof(ProgressBarBase), 0d);
        public static readonly BindableProperty MaximumProperty = BindableProperty.Create(nameof(Maximum), typeof(double), typeof(ProgressBarBase), 100d);
        public static readonly BindableProperty IsIndeterminateProperty = BindableProperty.Create(nameof(IsIndeterminate), typeof(bool), typeof(ProgressBarBase), false);
        /// <summary>
        /// Nothing here draws or animates a bar, so the durations and easing are stored only; the
        /// real progress bars animate progress changes and the indeterminate state.
        /// </summary>
        public static readonly BindableProperty AnimationDurationProperty = BindableProperty.Create(nameof(AnimationDuration), typeof(double), typeof(ProgressBarBase), 1500d);
        public static readonly BindableProperty IndeterminateAnimationDurationProperty = BindableProperty.Create(nameof(IndeterminateAnimationDuration), typeof(double), typeof(ProgressBarBase), 1500d);
        public static readonly BindableProperty IndeterminateEasingEffectProperty = BindableProperty.Create(nameof(IndeterminateEasingEffect), typeof(IndeterminateEasingEffects), typeof(ProgressBarBase), IndeterminateEasingEffects.Linear);

        public double Progress { get => (double)GetValue(ProgressProperty); set => SetValue(ProgressProperty, value); }
        public double Minimum { get => (double)GetValue(MinimumProperty); set => SetValue(MinimumProperty, value); }
        public double Maximum { get => (double)GetValue(MaximumProperty); set => SetValue(MaximumProperty, value); }
        public bool IsIndeterminate { get => (bool)GetValue(IsIndeterminateProperty); set => SetValue(IsIndeterminateProperty, value); }
        public double AnimationDuration { get => (double)GetValue(AnimationDurationProperty); set => SetValue(AnimationDurationProperty, value); }
        public double IndeterminateAnimationDuration { get => (double)GetValue(IndeterminateAnimationDurationProperty); set => SetValue(IndeterminateAnimationDurationProperty, value); }
        public IndeterminateEasingEffects IndeterminateEasingEffect { get => (IndeterminateEasingEffects)GetValue(IndeterminateEasingEffectProperty); set => SetValue(IndeterminateEasingEffectProperty, value); }
    }

    public class SfLinearProgressBar : ProgressBarBase
    {
    }

    public class SfCircularProgressBar : ProgressBarBase
    {
    }
}
