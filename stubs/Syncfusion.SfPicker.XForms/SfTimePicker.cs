// Stands in for Syncfusion.XForms.Pickers.SfTimePicker, TimeFormat and PickerMode of the Syncfusion.Xamarin.SfPicker package.
using System;
using Xamarin.Forms;

namespace Syncfusion.XForms.Pickers
{
    public enum PickerMode
    {
        Default,
        Dialog,
        RelativeDialog
    }

    public enum TimeFormat
    {
        HH_mm_ss,
        h_mm_ss_a
    }

    /// <summary>
    /// A time picker: a Xamarin.Forms <see cref="TimePicker"/> showing <see cref="Time"/> in the
    /// chosen <see cref="Format"/>, under an optional header.
    /// </summary>
    public class SfTimePicker : ContentView
    {
        public static readonly BindableProperty TimeProperty =
            BindableProperty.Create(nameof(Time), typeof(TimeSpan), typeof(SfTimePicker), TimeSpan.Zero, BindingMode.TwoWay);

        public static readonly BindableProperty FormatProperty =
            BindableProperty.Create(nameof(Format), typeof(TimeFormat), typeof(SfTimePicker), TimeFormat.HH_mm_ss,
                propertyChanged: (b, o, n) => ((SfTimePicker)b)._picker.Format = (TimeFormat)n == TimeFormat.h_mm_ss_a ? "h:mm:ss tt" : "HH:mm:ss");

        /// <summary>
        /// In this stub, looping, the meridiem header text and the picker mode are only stored, and
        /// the TimePicker never reads them. In Syncfusion's picker, they make the wheels loop,
        /// title the AM/PM column and open the picker as a dialog.
        /// </summary>
        public static readonly BindableProperty EnableLoopingProperty =
            BindableProperty.Create(nameof(EnableLooping), typeof(bool), typeof(SfTimePicker), false);

        public static readonly BindableProperty MeridiemHeaderTextProperty =
            BindableProperty.Create(nameof(MeridiemHeaderText), typeof(string), typeof(SfTimePicker), "AM/PM");

        public static readonly BindableProperty PickerModeProperty =
            BindableProperty.Create(nameof(PickerMode), typeof(PickerMode), typeof(SfTimePicker), PickerMode.Default);

        public static readonly BindableProperty ShowHeaderProperty =
            BindableProperty.Create(nameof(ShowHeader), typeof(bool), typeof(SfTimePicker), true,
                propertyChanged: (b, o, n) => ((SfTimePicker)b)._header.IsVisible = (bool)n);

        private readonly Label _header = new Label { Text = "Select a time" };
        private readonly TimePicker _picker = new TimePicker { Format = "HH:mm:ss" };

        public SfTimePicker()
        {
            _picker.SetBinding(TimePicker.TimeProperty, new Binding(nameof(Time), BindingMode.TwoWay, source: this));
            Content = new StackLayout { Children = { _header, _picker } };
        }

        public TimeSpan Time { get => (TimeSpan)GetValue(TimeProperty); set => SetValue(TimeProperty, value); }

        public TimeFormat Format { get => (TimeFormat)GetValue(FormatProperty); set => SetValue(FormatProperty, value); }

        /// <summary>
        /// Lets the wheels run on past their last value back to the first.
        /// </summary>
        public bool EnableLooping { get => (bool)GetValue(EnableLoopingProperty); set => SetValue(EnableLoopingProperty, value); }

        public string MeridiemHeaderText { get => (string)GetValue(MeridiemHeaderTextProperty); set => SetValue(MeridiemHeaderTextProperty, value); }

        public PickerMode PickerMode { get => (PickerMode)GetValue(PickerModeProperty); set => SetValue(PickerModeProperty, value); }

        public bool ShowHeader { get => (bool)GetValue(ShowHeaderProperty); set => SetValue(ShowHeaderProperty, value); }
    }
}
