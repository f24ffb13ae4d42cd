using System;
using System.Globalization;
using Xamarin.Forms;

namespace PribeVio.TESSALink.Mobile.Converters
{
    /// <summary>
    /// Turns a hex colour text into the colour, or into a brush of it for shape fills; no text
    /// gives transparent.
    /// </summary>
    public class StringToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var hex = value as string;
            var color = string.IsNullOrEmpty(hex) ? Color.Transparent : Color.FromHex(hex);

            return typeof(Brush).IsAssignableFrom(targetType) ? (object)new SolidColorBrush(color) : color;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is SolidColorBrush brush)
            {
                return brush.Color.ToHex();
            }

            return value is Color color ? color.ToHex() : null;
        }
    }
}
