using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace PribeVio.TESSALink.Mobile.Converters
{
    /// <summary>
    /// Shows a hex colour ("#FFFF0000") by its name ("Red"). Colors holds every named colour of
    /// Xamarin.Forms with its name (the first name wins where two names share a colour, e.g. Aqua
    /// and Cyan). A colour without a name is shown as its hex text.
    /// </summary>
    public class HexToColorNameConverter : IValueConverter
    {
        public static readonly Dictionary<Color, string> Colors = typeof(Color).GetFields()
            .Where(x => x.IsStatic && x.FieldType == typeof(Color))
            .OrderBy(x => x.Name)
            .GroupBy(x => (Color)x.GetValue(null))
            .ToDictionary(x => x.Key, x => x.First().Name);

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var hex = value as string;
            if (string.IsNullOrEmpty(hex))
            {
                return value;
            }

            return Colors.TryGetValue(Color.FromHex(hex), out string name) ? name : hex;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var name = value as string;
            var color = Colors.FirstOrDefault(x => string.Equals(x.Value, name, StringComparison.OrdinalIgnoreCase));

            return color.Value == null ? value : color.Key.ToHex();
        }
    }
}
