// Stands in for Xamarin.Essentials.DeviceInfo of the Xamarin.Essentials package.
using System;
using System.IO;

namespace Xamarin.Essentials
{
    /// <summary>
    /// The device's identity, read from the machine that plays the device.
    /// </summary>
    public static class DeviceInfo
    {
        public static string Model
        {
            get
            {
                // Linux exposes the hardware model through DMI; containers often hide it.
                const string dmiProductName = "/sys/devices/virtual/dmi/id/product_name";
                try
                {
                    if (File.Exists(dmiProductName))
                    {
                        var model = File.ReadAllText(dmiProductName).Trim();
                        if (model.Length > 0)
                            return model;
                    }
                }
                catch (IOException)
                {
                }
                catch (UnauthorizedAccessException)
                {
                }
                return Environment.MachineName;
            }
        }
    }
}
