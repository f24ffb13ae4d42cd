/*
 * A button with bindable padding that switches to a separate style while disabled. Its own
 * PropertyChanged events drive this: Style changes update the remembered normal style, and
 * IsEnabled changes choose between that style and the disabled one.
 */
namespace PribeVio.TESSALink.Mobile.Controls
{
    public class EnhancedButton : Xamarin.Forms.Button
    {
        public static Xamarin.Forms.BindableProperty PaddingProperty =
            Xamarin.Forms.BindableProperty.Create(nameof(Padding), typeof(Xamarin.Forms.Thickness), typeof(EnhancedButton), new Xamarin.Forms.Thickness());
        public static readonly Xamarin.Forms.BindableProperty DisabledStyleProperty =
            Xamarin.Forms.BindableProperty.Create(nameof(DisabledStyle), typeof(Xamarin.Forms.Style), typeof(EnhancedButton), null, Xamarin.Forms.BindingMode.TwoWay, null, (Xamarin.Forms.BindableObject obj, object oldValue, object newValue) => 
            {
            });
        private Xamarin.Forms.Style normalStyle;

        public Xamarin.Forms.Thickness Padding
        {
            get => (Xamarin.Forms.Thickness)GetValue(PaddingProperty);
            set => SetValue(PaddingProperty, value);
        }

        public Xamarin.Forms.Style DisabledStyle
        {
            get => (Xamarin.Forms.Style)GetValue(DisabledStyleProperty);
            set => SetValue(DisabledStyleProperty, value);
        }

        public EnhancedButton()
        {
            // Starts with the style set at construction, so enabling can restore it even if Style
            // never changes.
            normalStyle = Style;

            PropertyChanged += EnhancedButton_PropertyChanged;
        }

        private void EnhancedButton_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Skipping the disabled style keeps it from overwriting the remembered one. With Style
            // A and DisabledStyle D, disabling sets D and normalStyle stays A, so enabling
            // restores A.
            if (e.PropertyName == nameof(Style) && Style != DisabledStyle)
            {
                this.normalStyle = Style;
            }
            if (e.PropertyName == nameof(IsEnabled))
            {
                // Without a disabled style nothing is swapped. A disabled style set while the
                // button is already disabled is applied only at the next IsEnabled change.
                if (DisabledStyle != null)
                {
                    if (IsEnabled)
                    {
                        Style = normalStyle;
                    }
                    else
                    {
                        Style = DisabledStyle;
                    }
                }
            }
        }
    }
}
