// Stands in for Xamarin.Essentials.Share, ShareTextRequest, ShareFileRequest and ShareFile of the Xamarin.Essentials package.
using System;
using System.IO;
using System.Threading.Tasks;
using ConsoleDevice;

namespace Xamarin.Essentials
{
    public class ShareTextRequest
    {
        public string Title { get; set; }

        public string Text { get; set; }
    }

    public class ShareFile
    {
        public ShareFile(string fullPath)
        {
            FullPath = fullPath ?? throw new ArgumentNullException(nameof(fullPath));
        }

        public string FullPath { get; }
    }

    public class ShareFileRequest
    {
        public string Title { get; set; }

        public ShareFile File { get; set; }
    }

    /// <summary>
    /// Hands text or a file to another app through the system's share sheet. The console device has
    /// no other apps: what is shared lands in the "Share" folder of the device's shared storage, and
    /// the system says where.
    /// </summary>
    public static class Share
    {
        public static Task RequestAsync(ShareTextRequest request)
        {
            if (request == null)
                throw new ArgumentNullException(nameof(request));
            if (string.IsNullOrEmpty(request.Text))
                throw new ArgumentException("No text to share.", nameof(request));

            var target = Path.Combine(ShareFolder(), $"{DateTime.Now:yyyyMMdd_HHmmssfff}-{Sanitize(request.Title ?? "text")}.txt");
            File.WriteAllText(target, request.Text);
            DeviceScreen.Notify($"Shared text \"{request.Title}\": {target}");
            return Task.CompletedTask;
        }

        public static Task RequestAsync(ShareFileRequest request)
        {
            if (request?.File == null)
                throw new ArgumentNullException(nameof(request), "No file to share.");
            if (!File.Exists(request.File.FullPath))
                throw new FileNotFoundException("The file to share does not exist.", request.File.FullPath);

            var target = Path.Combine(ShareFolder(), $"{DateTime.Now:yyyyMMdd_HHmmssfff}-{Path.GetFileName(request.File.FullPath)}");
            File.Copy(request.File.FullPath, target, true);
            DeviceScreen.Notify($"Shared file \"{request.Title}\": {target}");
            return Task.CompletedTask;
        }

        private static string ShareFolder()
        {
            var folder = Path.Combine(Android.OS.Environment.ExternalStorageDirectory.AbsolutePath, "Share");
            Directory.CreateDirectory(folder);
            return folder;
        }

        private static string Sanitize(string name)
        {
            foreach (var c in Path.GetInvalidFileNameChars())
                name = name.Replace(c, '_');
            return name;
        }
    }
}
