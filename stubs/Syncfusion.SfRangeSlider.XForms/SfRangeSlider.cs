// Stand-in for the Syncfusion.SfRangeSlider.XForms package (Syncfusion.SfRangeSlider.XForms),
// written from the app's callers.
using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace Syncfusion.SfRangeSlider.XForms
{
    public class ValueEventArgs : EventArgs
    {
        public ValueEventArgs(double value)
        {
            Value = value;
        }

        public double Value { get; }
    }

    /// <summary>A custom label of the slider at one value.</summary>
    public class Items
    {
        public Items()
        {
        }

        public Items(double value, string label)
        {
            Value = value;
            Label = label;
        }

        public double Value { get; set; }
        public string Label { get; set; }
    }

    /// <summary>
    /// A slider holding Value between Minimum and Maximum (snapped to StepFrequency when it is
    /// set). Every change of Value raises ValueChanging, then ValueChanged.
    /// </summary>
    public class SfRangeSlider : View
    {
        public static readonly BindableProperty MinimumProperty = BindableProperty.Create(nameof(Minimum), typeof(double), typeof(SfRangeSlider), 0d);
        public static readonly BindableProperty MaximumProperty = BindableProperty.Create(nameof(Maximum), typeof(double), typeof(SfRangeSlider), 100d);
        public static readonly BindableProperty ValueProperty = BindableProperty.Create(nameof(Value), typeof(double), typeof(SfRangeSlider), 0d, BindingMode.TwoWay,
            coerceValue: (b, v) => ((SfRangeSlider)b).Coerce((double)v),
            propertyChanged: (b, o, n) => ((SfRangeSlider)b).OnValueChanged((double)n));
        public static readonly BindableProperty StepFrequencyProperty = BindableProperty.Create(nameof(StepFrequency), typeof(double), typeof(SfRangeSlider), 0d);
        /// <summary>
        /// TickFrequency and the label properties below are only stored. No track, thumb, tick or
        /// label is drawn here, unlike Syncfusion's slider.
        /// </summary>
        public static readonly BindableProperty TickFrequencyProperty = BindableProperty.Create(nameof(TickFrequency), typeof(double), typeof(SfRangeSlider), 1d);
        public static readonly BindableProperty ShowValueLabelProperty = BindableProperty.Create(nameof(ShowValueLabel), typeof(bool), typeof(SfRangeSlider), false);
        public static readonly BindableProperty ShowCustomLabelProperty = BindableProperty.Create(nameof(ShowCustomLabel), typeof(bool), typeof(SfRangeSlider), false);
        public static readonly BindableProperty CustomLabelsProperty = BindableProperty.Create(nameof(CustomLabels), typeof(ObservableCollection<Items>), typeof(SfRangeSlider), null);

        public event EventHandler<ValueEventArgs> ValueChanging;
        public event EventHandler<ValueEventArgs> ValueChanged;

        public double Minimum { get => (double)GetValue(MinimumProperty); set => SetValue(MinimumProperty, value); }
        public double Maximum { get => (double)GetValue(MaximumProperty); set => SetValue(MaximumProperty, value); }
        public double Value { get => (double)GetValue(ValueProperty); set => SetValue(ValueProperty, value); }
        public double StepFrequency { get => (double)GetValue(StepFrequencyProperty); set => SetValue(StepFrequencyProperty, value); }
        public double TickFrequency { get => (double)GetValue(TickFrequencyProperty); set => SetValue(TickFrequencyProperty, value); }
        public bool ShowValueLabel { get => (bool)GetValue(ShowValueLabelProperty); set => SetValue(ShowValueLabelProperty, value); }
        public bool ShowCustomLabel { get => (bool)GetValue(ShowCustomLabelProperty); set => SetValue(ShowCustomLabelProperty, value); }
        public ObservableCollection<Items> CustomLabels { get => (ObservableCollection<Items>)GetValue(CustomLabelsProperty); set => SetValue(CustomLabelsProperty, value); }

        double Coerce(double value)
        {
            value = Math.Min(Math.Max(value, Minimum), Math.Max(Minimum, Maximum));
            if (StepFrequency > 0)
            {
                value = Minimum + Math.Round((value - Minimum) / StepFrequency) * StepFrequency;
            }
            return value;
        }

        void OnValueChanged(double value)
        {
            ValueChanging?.Invoke(this, new ValueEventArgs(value));
            ValueChanged?.Invoke(this, new ValueEventArgs(value));
        }
    }
}
