using System;
using System.Globalization;
using Xamarin.Forms;

namespace PribeVio.TESSALink.Mobile.Converters
{
    /// <summary>
    /// Feeds a numeric editor from a value kept as text or as a number: text is read as a number
    /// (invariant first, then the current culture), empty or unreadable text gives null. Back, the
    /// number goes into the bound property's own type: text (invariant) for string or object
    /// properties, the number type otherwise.
    /// </summary>
    public class StringToNumberConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || value is double || value is decimal || value is int || value is long || value is float)
            {
                return value;
            }

            var text = value.ToString();
            if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double number)
                || double.TryParse(text, NumberStyles.Float, culture, out number))
            {
                return number;
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || string.IsNullOrWhiteSpace(value.ToString()))
            {
                return null;
            }

            var numberType = Nullable.GetUnderlyingType(targetType) ?? targetType;
            if (numberType == typeof(string) || numberType == typeof(object))
            {
                return value is IFormattable formattable ? formattable.ToString(null, CultureInfo.InvariantCulture) : value.ToString();
            }

            return System.Convert.ChangeType(value, numberType, CultureInfo.InvariantCulture);
        }
    }
}
