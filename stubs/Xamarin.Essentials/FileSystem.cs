// Stands in for Xamarin.Essentials.FileSystem of the Xamarin.Essentials package.
using System.IO;

namespace Xamarin.Essentials
{
    /// <summary>
    /// The app's private folders on the device: its files folder and the cache folder beside it.
    /// </summary>
    public static class FileSystem
    {
        public static string AppDataDirectory => Platform.AppContext.FilesDir.AbsolutePath;

        public static string CacheDirectory
        {
            get
            {
                var path = Path.Combine(Path.GetDirectoryName(AppDataDirectory), "cache");
                Directory.CreateDirectory(path);
                return path;
            }
        }
    }
}
