// Stands in for Xamarin.Essentials.Map, MapLaunchOptions and NavigationMode of the Xamarin.Essentials package.
using System;
using System.Globalization;
using System.Threading.Tasks;
using Android.Content;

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
    /// Opens the device's map app, as Android does: a view intent with a geo: URI, or a navigation
    /// URI when a navigation mode is asked for.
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
                // d = drive, b = bicycle, w = walk; transit and default leave the mode to the map app.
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

            var intent = new Intent(Intent.ActionView);
            intent.SetData(Android.Net.Uri.Parse(uri));
            intent.SetFlags(ActivityFlags.ClearTop | ActivityFlags.NewTask);
            Platform.AppContext.StartActivity(intent);
            return Task.CompletedTask;
        }
    }
}
