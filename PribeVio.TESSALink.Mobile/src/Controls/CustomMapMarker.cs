/*
 * A map pin that also carries an image source string, a color and a name as bindable values, so
 * code or a one-way data binding can set them alongside the base pin data.
 */
using Xamarin.Forms.Maps;
using Color = Xamarin.Forms.Color;

namespace PribeVio.TESSALink.Mobile.Controls
{
    public class CustomMapMarker : Pin
    {
        /// <summary>
        /// Reads and writes go through the bindable property store, so a binding on
        /// ImageSourceProperty updates this value.
        /// </summary>
        public string ImageSource
        {
            get => (string)GetValue(ImageSourceProperty);
            set => SetValue(ImageSourceProperty, value);
        }

        public Color Color
        {
            get => (Color)GetValue(ColorProperty);
            set => SetValue(ColorProperty, value);
        }

        public string Name
        {
            get => (string)GetValue(NameProperty);
            set => SetValue(NameProperty, value);
        }

        /// <summary>
        /// All three properties default to null, bind one way and register no validation or change
        /// callbacks, so any value is stored as given.
        /// </summary>
        public static readonly Xamarin.Forms.BindableProperty ImageSourceProperty =
            Xamarin.Forms.BindableProperty.Create(nameof(ImageSource), typeof(string), typeof(CustomMapMarker), null,
                Xamarin.Forms.BindingMode.OneWay, null, null, null, null, null);

        public static readonly Xamarin.Forms.BindableProperty ColorProperty =
            Xamarin.Forms.BindableProperty.Create(nameof(Color), typeof(Color), typeof(CustomMapMarker), null,
                Xamarin.Forms.BindingMode.OneWay, null, null, null, null, null);

        public static readonly Xamarin.Forms.BindableProperty NameProperty =
            Xamarin.Forms.BindableProperty.Create(nameof(Name), typeof(string), typeof(CustomMapMarker), null,
                Xamarin.Forms.BindingMode.OneWay, null, null, null, null, null);
    }
}
