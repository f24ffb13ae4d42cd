using System;
using System.Globalization;
using Xamarin.Forms;

namespace PribeVio.TESSALink.Mobile.Converters
{
    /// <summary>
    /// True when the bound enum value's name equals the converter parameter (case-insensitive),
    /// e.g. <c>Converter={StaticResource EnumComparisonConverter}, ConverterParameter=DATE</c>.
    /// </summary>
    public class EnumComparisonConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || parameter == null)
                return false;
            return string.Equals(value.ToString(), parameter.ToString(), StringComparison.OrdinalIgnoreCase);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException("An enum value cannot be rebuilt from a comparison.");
        }
    }
}
