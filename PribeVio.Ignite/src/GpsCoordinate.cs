/*
 * Holds an optional latitude and longitude and formats them as text only when both are set.
 */
namespace PribeVio.Ignite
{
    public class GpsCoordinate
    {
        public GpsCoordinate(double? latitude, double? longitude)
        {
            this.Latitude = latitude;
            this.Longitude = longitude;
        }

        public double? Latitude { get; set; }

        public double? Longitude { get; set; }

        public override string ToString()
        {
            if (Latitude.HasValue && Longitude.HasValue)
            {
                // N4 rounds each value to four decimals using the current culture, so 51.5 and
                // -0.12 give "51.5000, -0.1200".
                return string.Format("{0:N4}, {1:N4}", Latitude, Longitude);
            }
            else return string.Empty;
        }
    }
}
