// Stands in for Syncfusion.XForms.ProgressBar.SfLinearProgressBar of the Syncfusion.Xamarin.SfProgressBar package.
using Xamarin.Forms;

namespace Syncfusion.XForms.ProgressBar
{
    /// <summary>
    /// A horizontal progress bar. An indeterminate bar shows a running activity indicator;
    /// otherwise a bar filled to <see cref="Progress"/> percent.
    /// </summary>
    public class SfLinearProgressBar : ContentView
    {
        public static readonly BindableProperty IsIndeterminateProperty =
            BindableProperty.Create(nameof(IsIndeterminate), typeof(bool), typeof(SfLinearProgressBar), false, propertyChanged: Update);

        public static readonly BindableProperty ProgressProperty =
            BindableProperty.Create(nameof(Progress), typeof(double), typeof(SfLinearProgressBar), 0d, propertyChanged: Update);

        public static readonly BindableProperty ProgressColorProperty =
            BindableProperty.Create(nameof(ProgressColor), typeof(Color), typeof(SfLinearProgressBar), Color.Default, propertyChanged: Update);

        private readonly ActivityIndicator _indicator = new ActivityIndicator();
        private readonly Xamarin.Forms.ProgressBar _bar = new Xamarin.Forms.ProgressBar();

        public SfLinearProgressBar()
        {
            Content = new StackLayout { Spacing = 0, Children = { _indicator, _bar } };
            Update(this, null, null);
        }

        public bool IsIndeterminate { get => (bool)GetValue(IsIndeterminateProperty); set => SetValue(IsIndeterminateProperty, value); }

        /// <summary>
        /// Progress in percent, 0 to 100.
        /// </summary>
        public double Progress { get => (double)GetValue(ProgressProperty); set => SetValue(ProgressProperty, value); }

        public Color ProgressColor { get => (Color)GetValue(ProgressColorProperty); set => SetValue(ProgressColorProperty, value); }

        private static void Update(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (SfLinearProgressBar)bindable;
            control._indicator.IsVisible = control.IsIndeterminate;
            // An indeterminate bar is a spinning activity indicator in this stub, where
            // Syncfusion's control animates a segment along the bar.
            control._indicator.IsRunning = control.IsIndeterminate;
            control._indicator.Color = control.ProgressColor;
            control._bar.IsVisible = !control.IsIndeterminate;
            control._bar.ProgressColor = control.ProgressColor;
            control._bar.Progress = System.Math.Min(System.Math.Max(control.Progress, 0), 100) / 100;
        }
    }
}
