using System;
using System.Globalization;
using Xamarin.Forms;

namespace PribeVio.TESSALink.Mobile.Converters
{
    /// <summary>
    /// Colours a pass/fail/N/A button: highlighted when the field's value is the button's own value
    /// (the parameter), white otherwise.
    /// </summary>
    public class PassFailFieldValueToBackgroundColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value != null && value.ToString() == parameter?.ToString() ? Color.FromHex("#AEC6CF") : Color.White;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException("A field value cannot be rebuilt from a colour.");
        }
    }
}
