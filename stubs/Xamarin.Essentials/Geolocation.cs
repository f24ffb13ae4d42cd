// Stands in for Xamarin.Essentials.Geolocation, Location and GeolocationRequest of the Xamarin.Essentials package.
using System;
using System.Globalization;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum GeolocationAccuracy
    {
        Default = 0,
        Lowest = 1,
        Low = 2,
        Medium = 3,
        High = 4,
        Best = 5
    }

    public class GeolocationRequest
    {
        public GeolocationRequest()
        {
            Timeout = TimeSpan.Zero;
            DesiredAccuracy = GeolocationAccuracy.Default;
        }

        public TimeSpan Timeout { get; set; }

        public GeolocationAccuracy DesiredAccuracy { get; set; }
    }

    public class Location
    {
        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
            Timestamp = DateTimeOffset.UtcNow;
        }

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public double? Accuracy { get; set; }

        public DateTimeOffset Timestamp { get; set; }

        public override string ToString()
            => string.Format(CultureInfo.InvariantCulture, "Latitude: {0}, Longitude: {1}", Latitude, Longitude);
    }

    /// <summary>
    /// The device's GPS. Its fix is XAMARIN_ESSENTIALS_LOCATION ("latitude,longitude[,accuracy]");
    /// with none set, location services are off. Both calls need a location permission, as Android
    /// enforces.
    /// </summary>
    public static class Geolocation
    {
        private static Location _lastKnown;

        public static async Task<Location> GetLastKnownLocationAsync()
        {
            await EnsurePermission();
            var fix = ReadFix();
            // The phone answers from its cache: the last fix it took, or the current one if the
            // GPS has one, and null when it never had a fix.
            if (fix != null)
                _lastKnown = fix;
            return _lastKnown;
        }

        /// <summary>
        /// The request is never read, so its Timeout and DesiredAccuracy have no effect here,
        /// whereas Xamarin.Essentials uses them to choose the provider and to stop waiting for a
        /// fix.
        /// </summary>
        public static async Task<Location> GetLocationAsync(GeolocationRequest request)
        {
            await EnsurePermission();
            var fix = ReadFix();
            if (fix == null)
                throw new FeatureNotEnabledException("Location services are not enabled on device.");
            _lastKnown = fix;
            return fix;
        }

        private static async Task EnsurePermission()
        {
            // This only checks the status and never shows the system request, while
            // Xamarin.Essentials requests LocationWhenInUse and throws only when the user refuses
            // it.
            var whenInUse = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();
            var always = await Permissions.CheckStatusAsync<Permissions.LocationAlways>();
            if (whenInUse != PermissionStatus.Granted && always != PermissionStatus.Granted)
                throw new PermissionException("LocationWhenInUse permission was not granted: " + whenInUse);
        }

        private static Location ReadFix()
        {
            var setting = DeviceSettings.Get(DeviceSettings.LocationVariable);
            if (setting == null)
                return null;

            var parts = setting.Split(',');
            if (parts.Length < 2
                || !double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var latitude)
                || !double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var longitude))
            {
                throw new FormatException($"{DeviceSettings.LocationVariable} must read \"latitude,longitude[,accuracy]\", not \"{setting}\".");
            }

            var location = new Location(latitude, longitude);
            if (parts.Length > 2 && double.TryParse(parts[2], NumberStyles.Float, CultureInfo.InvariantCulture, out var accuracy))
                location.Accuracy = accuracy;
            return location;
        }
    }
}
