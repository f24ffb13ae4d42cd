using System;
using System.Globalization;
using Xamarin.Forms;

namespace PribeVio.TESSALink.Mobile.Converters
{
    /// <summary>
    /// Shortens a long name for a one-line header: names longer than the limit (the converter
    /// parameter, 25 by default) are cut and end in "...".
    /// </summary>
    public class ShortNamingConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string text = value?.ToString();
            if (string.IsNullOrEmpty(text))
                return string.Empty;
            int limit = parameter != null && int.TryParse(parameter.ToString(), out int l) ? l : 25;
            return text.Length > limit ? text.Substring(0, limit) + "..." : text;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException("A shortened name cannot be restored.");
        }
    }
}
