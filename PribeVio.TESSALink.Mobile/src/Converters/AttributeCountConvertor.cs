/*
 * Turns a numeric binding value into the text of a count badge.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace PribeVio.TESSALink.Mobile.Converters
{
    /// <summary>
    /// Shows a count as a short badge text: nothing for none, "99+" above 99.
    /// </summary>
    public class AttributeCountConvertor : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null counts as zero. Strings and other numbers go through Convert.ToInt32, so "5"
            // gives 5 and a non-numeric string throws.
            int count = value == null ? 0 : System.Convert.ToInt32(value, CultureInfo.InvariantCulture);
            if (count <= 0)
                return string.Empty;
            // For example, 0 or a negative count gives empty text, 7 gives "7" and 150 gives
            // "99+".
            return count > 99 ? "99+" : count.ToString(culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException("A badge text cannot be turned back into a count.");
        }
    }
}
