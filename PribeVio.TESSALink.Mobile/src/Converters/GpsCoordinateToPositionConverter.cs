/*
 * Converts between a GpsCoordinate and a Xamarin.Forms.Maps Position so that a map pin can bind to
 * a coordinate.
 */
using PribeVio.Ignite;
using System;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace PribeVio.TESSALink.Mobile.Converters
{
    /// <summary>
    /// Places a map pin at a GpsCoordinate; a missing part counts as 0.
    /// </summary>
    public class GpsCoordinateToPositionConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var coordinate = value as GpsCoordinate;

            // A null or non-coordinate value gives default(Position). A missing latitude or
            // longitude becomes 0, so (null, 12.5) maps to (0, 12.5).
            return coordinate == null ? default(Position) : new Position(coordinate.Latitude ?? 0, coordinate.Longitude ?? 0);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any value that is not a Position converts back to null.
            return value is Position position ? new GpsCoordinate(position.Latitude, position.Longitude) : null;
        }
    }
}
