using System;
using System.Globalization;
using Xamarin.Forms;

namespace PribeVio.TESSALink.Mobile.Converters
{
    /// <summary>
    /// Shows one part of a GPS value (a GpsCoordinate or its JSON): the parameter names the part,
    /// "Latitude" or "Longitude". No value, or a missing part, gives an empty text.
    /// </summary>
    public class ObjectToGpsCoordinateConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var coordinate = StringToGpsCoordinateConverter.ToGpsCoordinate(value);
            if (coordinate == null)
            {
                return string.Empty;
            }

            double? part = parameter as string == "Longitude" ? coordinate.Longitude : coordinate.Latitude;

            return part?.ToString(culture) ?? string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException("The parts of a coordinate are shown read-only.");
        }
    }
}
