// Stands in for Syncfusion.SfRangeSlider.XForms.SfRangeSlider and DragThumbEventArgs of the Syncfusion.Xamarin.SfRangeSlider package.
using System;
using Xamarin.Forms;

namespace Syncfusion.SfRangeSlider.XForms
{
    public class DragThumbEventArgs : EventArgs
    {
        public DragThumbEventArgs(double value)
        {
            Value = value;
        }

        /// <summary>
        /// The value where the thumb was let go.
        /// </summary>
        public double Value { get; }
    }

    /// <summary>
    /// A slider between <see cref="Minimum"/> and <see cref="Maximum"/>, built on a Xamarin.Forms
    /// <see cref="Slider"/>; letting go of the thumb raises <see cref="DragCompleted"/>.
    /// </summary>
    public class SfRangeSlider : ContentView
    {
        public static readonly BindableProperty MinimumProperty =
            BindableProperty.Create(nameof(Minimum), typeof(double), typeof(SfRangeSlider), 0d);

        public static readonly BindableProperty MaximumProperty =
            BindableProperty.Create(nameof(Maximum), typeof(double), typeof(SfRangeSlider), 100d);

        public static readonly BindableProperty ValueProperty =
            BindableProperty.Create(nameof(Value), typeof(double), typeof(SfRangeSlider), 0d, BindingMode.TwoWay);

        private readonly Slider _slider = new Slider { Minimum = 0, Maximum = 100 };

        public SfRangeSlider()
        {
            // Maximum before minimum, so the slider never sees a minimum above its maximum.
            _slider.SetBinding(Slider.MaximumProperty, new Binding(nameof(Maximum), source: this));
            _slider.SetBinding(Slider.MinimumProperty, new Binding(nameof(Minimum), source: this));
            _slider.SetBinding(Slider.ValueProperty, new Binding(nameof(Value), BindingMode.TwoWay, source: this));
            _slider.DragCompleted += (s, e) => DragCompleted?.Invoke(this, new DragThumbEventArgs(Value));
            Content = _slider;
        }

        public event EventHandler<DragThumbEventArgs> DragCompleted;

        public double Minimum { get => (double)GetValue(MinimumProperty); set => SetValue(MinimumProperty, value); }

        public double Maximum { get => (double)GetValue(MaximumProperty); set => SetValue(MaximumProperty, value); }

        public double Value { get => (double)GetValue(ValueProperty); set => SetValue(ValueProperty, value); }
    }
}
