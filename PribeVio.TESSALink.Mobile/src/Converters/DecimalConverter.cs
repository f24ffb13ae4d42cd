using System;
using System.Globalization;
using Xamarin.Forms;

namespace PribeVio.TESSALink.Mobile.Converters
{
    /// <summary>
    /// Shows a decimal value with the current culture's separators (two decimals unless the
    /// converter parameter gives another format); text that is not a number is shown as it is.
    /// </summary>
    public class DecimalConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return string.Empty;
            string format = parameter as string ?? "N2";
            if (decimal.TryParse(value.ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out decimal number))
                return number.ToString(format, culture);
            return value.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (decimal.TryParse(value?.ToString(), NumberStyles.Any, culture, out decimal number))
                return number.ToString(CultureInfo.InvariantCulture);
            return value;
        }
    }
}
