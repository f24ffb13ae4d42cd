// Stands in for the device state that Xamarin.Essentials reads from the phone's sensors (Xamarin.Essentials package).
using System;

namespace Xamarin.Essentials
{
    /// <summary>
    /// What the phone's sensors would report, taken from environment variables of the process that
    /// plays the device:
    /// XAMARIN_ESSENTIALS_LOCATION ("latitude,longitude[,accuracy in metres]", the GPS fix; unset means
    /// location services are off) and
    /// XAMARIN_ESSENTIALS_NETWORK (a NetworkAccess name such as Internet or None; unset means the state is
    /// read from this machine's network interfaces).
    /// Each is read when used, so the device state can change while the app runs.
    /// </summary>
    internal static class DeviceSettings
    {
        internal const string LocationVariable = "XAMARIN_ESSENTIALS_LOCATION";
        internal const string NetworkVariable = "XAMARIN_ESSENTIALS_NETWORK";

        internal static string Get(string name)
        {
            var value = Environment.GetEnvironmentVariable(name);
            return string.IsNullOrWhiteSpace(value) ? null : value.Trim();
        }
    }
}
