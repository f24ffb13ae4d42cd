// Stands in for the device state that Xamarin.Essentials reads from the phone (Xamarin.Essentials package).
using System;
using System.IO;

namespace Xamarin.Essentials
{
    /// <summary>
    /// What the phone would know about itself, taken from environment variables of the process
    /// that plays the device:
    /// XAMARIN_ESSENTIALS_APPDATA (the app's private data folder),
    /// XAMARIN_ESSENTIALS_LOCATION ("latitude,longitude[,accuracy in metres]", the GPS fix),
    /// XAMARIN_ESSENTIALS_NETWORK (a NetworkAccess name such as Internet or None),
    /// XAMARIN_ESSENTIALS_DENIED_PERMISSIONS (comma-separated permission names the user refuses, "*" for all).
    /// Each is read when used, so the device state can change while the app runs.
    /// </summary>
    internal static class DeviceSettings
    {
        internal const string AppDataVariable = "XAMARIN_ESSENTIALS_APPDATA";
        internal const string LocationVariable = "XAMARIN_ESSENTIALS_LOCATION";
        internal const string NetworkVariable = "XAMARIN_ESSENTIALS_NETWORK";
        internal const string DeniedPermissionsVariable = "XAMARIN_ESSENTIALS_DENIED_PERMISSIONS";

        internal static string Get(string name)
        {
            var value = Environment.GetEnvironmentVariable(name);
            return string.IsNullOrWhiteSpace(value) ? null : value.Trim();
        }

        /// <summary>
        /// A folder under the app data directory, created on first use.
        /// </summary>
        internal static string AppFolder(string name)
        {
            var path = Path.Combine(FileSystem.AppDataDirectory, name);
            Directory.CreateDirectory(path);
            return path;
        }
    }
}
