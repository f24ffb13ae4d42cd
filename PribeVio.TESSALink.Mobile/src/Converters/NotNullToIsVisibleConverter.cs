using System;
using System.Globalization;
using Xamarin.Forms;

namespace PribeVio.TESSALink.Mobile.Converters
{
    /// <summary>
    /// The opposite of NullToIsVisibleConverter: hidden once the bound value is set, visible while
    /// it is null (e.g. the signature pad, shown until a signature is saved).
    /// </summary>
    public class NotNullToIsVisibleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value == null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException("A value cannot be rebuilt from its visibility.");
        }
    }
}
