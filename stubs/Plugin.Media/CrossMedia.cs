// Stands in for Plugin.Media.CrossMedia and MediaImplementation of the Xam.Plugin.Media package.
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media
{
    public static class CrossMedia
    {
        private static readonly Lazy<MediaImplementation> _implementation = new Lazy<MediaImplementation>(() => new MediaImplementation());

        public static IMedia Current => _implementation.Value;

        /// <summary>
        /// The device side of the plugin, where the gallery app is plugged in.
        /// </summary>
        public static MediaImplementation Device => _implementation.Value;
    }

    /// <summary>
    /// Photos come from the device's camera and gallery apps. The camera is the console device's
    /// (<see cref="ConsoleDevice.DeviceInput.TakePhotoAsync"/>): it answers the path of the photo
    /// taken, or null when the user closes it. The gallery app is whatever the device plugs into
    /// <see cref="GalleryApp"/>: it answers the path of the chosen picture, or null; with none the
    /// device cannot pick photos.
    /// A photo taken is stored under the app's pictures folder as the options ask, as the plugin
    /// stores it; it is kept at the size the camera took it.
    /// </summary>
    public class MediaImplementation : IMedia
    {
        public Func<Task<string>> GalleryApp { get; set; }

        public Task<bool> Initialize() => Task.FromResult(true);

        public bool IsCameraAvailable => true;

        public bool IsTakePhotoSupported => true;

        public bool IsPickPhotoSupported => GalleryApp != null;

        public async Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
        {
            if (options == null)
                throw new ArgumentNullException(nameof(options));

            var taken = await ConsoleDevice.DeviceInput.TakePhotoAsync();
            if (string.IsNullOrEmpty(taken))
                return null;
            if (!File.Exists(taken))
                throw new FileNotFoundException("The camera returned no photo.", taken);

            var folder = Path.Combine(Xamarin.Essentials.FileSystem.AppDataDirectory, "Pictures", options.Directory ?? string.Empty);
            Directory.CreateDirectory(folder);
            var name = string.IsNullOrWhiteSpace(options.Name)
                ? $"IMG_{DateTime.Now:yyyyMMdd_HHmmss}{Path.GetExtension(taken)}"
                : Path.GetFileName(options.Name);
            var target = UniquePath(Path.Combine(folder, name));
            File.Copy(taken, target);
            return new MediaFile(target, () => File.OpenRead(target));
        }

        public async Task<MediaFile> PickPhotoAsync()
        {
            if (!IsPickPhotoSupported)
                throw new NotSupportedException("No photo gallery exists on this device.");

            var picked = await GalleryApp();
            if (string.IsNullOrEmpty(picked))
                return null;
            if (!File.Exists(picked))
                throw new FileNotFoundException("The gallery returned no photo.", picked);

            // The plugin hands back a private copy of the picked photo.
            var folder = Path.Combine(Xamarin.Essentials.FileSystem.CacheDirectory, "Pictures");
            Directory.CreateDirectory(folder);
            var target = UniquePath(Path.Combine(folder, Path.GetFileName(picked)));
            File.Copy(picked, target);
            return new MediaFile(target, () => File.OpenRead(target));
        }

        /// <summary>
        /// An existing file is kept: the new one gets a number, as "photo_1.jpg".
        /// </summary>
        private static string UniquePath(string path)
        {
            if (!File.Exists(path))
                return path;
            var folder = Path.GetDirectoryName(path);
            var stem = Path.GetFileNameWithoutExtension(path);
            var extension = Path.GetExtension(path);
            for (var i = 1; ; i++)
            {
                var candidate = Path.Combine(folder, $"{stem}_{i}{extension}");
                if (!File.Exists(candidate))
                    return candidate;
            }
        }
    }
}
