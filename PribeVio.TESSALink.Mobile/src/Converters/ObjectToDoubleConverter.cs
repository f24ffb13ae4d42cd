using System;
using System.Globalization;
using Xamarin.Forms;

namespace PribeVio.TESSALink.Mobile.Converters
{
    /// <summary>
    /// Shows a numeric attribute value as text and stores the typed text as a number: text that is
    /// not a number (or is empty) stores null.
    /// </summary>
    public class ObjectToDoubleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }

            return value is IFormattable formattable ? formattable.ToString(null, culture) : value.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is double)
            {
                return value;
            }

            return double.TryParse(value?.ToString(), NumberStyles.Float | NumberStyles.AllowThousands, culture, out double result) ? (object)result : null;
        }
    }
}
