// Stands in for Xamarin.Forms.Maps.Position, Distance and MapSpan of the Xamarin.Forms.Maps package.
using System;
using System.Globalization;

namespace Xamarin.Forms.Maps
{
    public struct Position
    {
        public Position(double latitude, double longitude)
        {
            // Latitude is kept between the poles and longitude within -180..180.
            Latitude = Math.Min(Math.Max(latitude, -90.0), 90.0);
            Longitude = Math.Min(Math.Max(longitude, -180.0), 180.0);
        }

        public double Latitude { get; }

        public double Longitude { get; }

        public override string ToString()
            => string.Format(CultureInfo.InvariantCulture, "{0:0.######}, {1:0.######}", Latitude, Longitude);
    }

    public struct Distance
    {
        private const double MetersPerKilometer = 1000.0;

        public Distance(double meters)
        {
            Meters = meters;
        }

        public double Meters { get; }

        public double Kilometers => Meters / MetersPerKilometer;

        public static Distance FromKilometers(double kilometers)
        {
            if (kilometers < 0)
                kilometers = 0;
            return new Distance(kilometers * MetersPerKilometer);
        }
    }

    /// <summary>
    /// The part of the map in view: a centre and the degrees of latitude and longitude it spans.
    /// </summary>
    public sealed class MapSpan
    {
        private const double EarthRadiusKilometers = 6371;

        public MapSpan(Position center, double latitudeDegrees, double longitudeDegrees)
        {
            Center = center;
            LatitudeDegrees = Math.Min(Math.Max(latitudeDegrees, 8.993216059187306E-06), 90.0);
            LongitudeDegrees = Math.Min(Math.Max(longitudeDegrees, 8.993216059187306E-06), 180.0);
        }

        public Position Center { get; }

        public double LatitudeDegrees { get; }

        public double LongitudeDegrees { get; }

        /// <summary>
        /// The span whose edges lie <paramref name="radius"/> from the centre in each direction.
        /// </summary>
        public static MapSpan FromCenterAndRadius(Position center, Distance radius)
        {
            var latitudeDegrees = radius.Kilometers / (EarthRadiusKilometers * Math.PI / 180.0);
            var longitudeDegrees = latitudeDegrees / Math.Max(Math.Cos(center.Latitude * Math.PI / 180.0), 1e-9);
            return new MapSpan(center, 2 * latitudeDegrees, 2 * longitudeDegrees);
        }
    }
}
