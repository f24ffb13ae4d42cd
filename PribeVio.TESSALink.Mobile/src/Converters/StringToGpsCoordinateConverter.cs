using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PribeVio.Ignite;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace PribeVio.TESSALink.Mobile.Converters
{
    /// <summary>
    /// A GPS value is kept as the JSON of a GpsCoordinate (form fields) or as the coordinate
    /// itself. This reads either into a GpsCoordinate, shown as "lat, long" text for a text
    /// target. No value, or text that is not a coordinate, gives null.
    /// </summary>
    public class StringToGpsCoordinateConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var coordinate = ToGpsCoordinate(value);

            return targetType == typeof(string) ? coordinate?.ToString() : coordinate;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var coordinate = ToGpsCoordinate(value);

            return coordinate == null ? null : JsonConvert.SerializeObject(coordinate);
        }

        internal static GpsCoordinate ToGpsCoordinate(object value)
        {
            switch (value)
            {
                case null:
                    return null;
                case GpsCoordinate coordinate:
                    return coordinate;
                case JObject jObject:
                    return jObject.ToObject<GpsCoordinate>();
            }

            var text = value.ToString();
            if (string.IsNullOrWhiteSpace(text))
            {
                return null;
            }

            try
            {
                return JsonConvert.DeserializeObject<GpsCoordinate>(text);
            }
            catch (JsonException)
            {
                return null;
            }
        }
    }
}
