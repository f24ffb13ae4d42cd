// Stands in for Xamarin.Essentials.FileSystem of the Xamarin.Essentials package.
using System;
using System.IO;

namespace Xamarin.Essentials
{
    /// <summary>
    /// The app's private folders. On the phone these live in the app's sandbox; here they are a
    /// folder named after the app package under the user's local application data, unless
    /// XAMARIN_ESSENTIALS_APPDATA names another.
    /// </summary>
    public static class FileSystem
    {
        public static string AppDataDirectory
        {
            get
            {
                var path = DeviceSettings.Get(DeviceSettings.AppDataVariable)
                    ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), AppInfo.PackageName);
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static string CacheDirectory
        {
            get
            {
                var path = Path.Combine(AppDataDirectory, "cache");
                Directory.CreateDirectory(path);
                return path;
            }
        }
    }
}
