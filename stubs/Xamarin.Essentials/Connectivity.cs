// Stands in for Xamarin.Essentials.Connectivity and NetworkAccess of the Xamarin.Essentials package.
using System;
using System.Linq;
using System.Net.NetworkInformation;

namespace Xamarin.Essentials
{
    public enum NetworkAccess
    {
        Unknown = 0,
        None = 1,
        Local = 2,
        ConstrainedInternet = 3,
        Internet = 4
    }

    /// <summary>
    /// The device's network state: XAMARIN_ESSENTIALS_NETWORK when set (a NetworkAccess name),
    /// otherwise read from this machine's network interfaces.
    /// </summary>
    public static class Connectivity
    {
        public static NetworkAccess NetworkAccess
        {
            get
            {
                // Xamarin.Essentials asks Android's ConnectivityManager; this stub takes the
                // variable (an unparsable name gives Unknown), else an up non-loopback interface
                // with a gateway means Internet and one without a gateway means Local.
                var setting = DeviceSettings.Get(DeviceSettings.NetworkVariable);
                if (setting != null)
                {
                    if (Enum.TryParse<NetworkAccess>(setting, true, out var access))
                        return access;
                    return NetworkAccess.Unknown;
                }

                try
                {
                    var up = NetworkInterface.GetAllNetworkInterfaces()
                        .Where(x => x.OperationalStatus == OperationalStatus.Up)
                        .ToList();
                    if (up.Any(x => x.NetworkInterfaceType != NetworkInterfaceType.Loopback
                                    && x.GetIPProperties().GatewayAddresses.Any()))
                        return NetworkAccess.Internet;
                    if (up.Any(x => x.NetworkInterfaceType != NetworkInterfaceType.Loopback))
                        return NetworkAccess.Local;
                    return NetworkAccess.None;
                }
                catch (NetworkInformationException)
                {
                    return NetworkAccess.Unknown;
                }
            }
        }
    }
}
