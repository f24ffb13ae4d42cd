// Stands in for Xamarin.Essentials.Map, MapLaunchOptions and NavigationMode of the Xamarin.Essentials package.
using System;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum NavigationMode
    {
        None = 0,
        Default = 1,
        Bicycling = 2,
        Driving = 3,
        Transit = 4,
        Walking = 5
    }

    public class MapLaunchOptions
    {
        public string Name { get; set; }

        public NavigationMode NavigationMode { get; set; } = NavigationMode.None;
    }

    /// <summary>
    /// Opens the device's map app. On Android that is an intent with a geo: or navigation URI;
    /// here the URI is handed to the device's launcher log ("Launcher/launched.txt" in the app
    /// data folder), one line per launch.
    /// </summary>
    public static class Map
    {
        public static Task OpenAsync(Location location, MapLaunchOptions options)
        {
            if (location == null)
                throw new ArgumentNullException(nameof(location));
            if (options == null)
                throw new ArgumentNullException(nameof(options));

            var lat = location.Latitude.ToString(CultureInfo.InvariantCulture);
            var lng = location.Longitude.ToString(CultureInfo.InvariantCulture);
            string uri;
            if (options.NavigationMode != NavigationMode.None)
            {
                // Android's navigation intent: d = drive, b = bicycle, w = walk, transit uses the default mode.
                var mode = options.NavigationMode == NavigationMode.Bicycling ? "b"
                         : options.NavigationMode == NavigationMode.Walking ? "w"
                         : options.NavigationMode == NavigationMode.Driving ? "d" : null;
                uri = $"google.navigation:q={lat},{lng}" + (mode != null ? "&mode=" + mode : string.Empty);
            }
            else
            {
                var name = string.IsNullOrWhiteSpace(options.Name) ? string.Empty : $"({Uri.EscapeDataString(options.Name)})";
                uri = $"geo:{lat},{lng}?q={lat},{lng}{name}";
            }

            var folder = DeviceSettings.AppFolder("Launcher");
            File.AppendAllText(Path.Combine(folder, "launched.txt"), uri + Environment.NewLine);
            return Task.CompletedTask;
        }
    }
}
