// Stands in for Xamarin.Essentials.Share, ShareTextRequest, ShareFileRequest and ShareFile of the Xamarin.Essentials package.
using System;
using System.IO;
using System.Threading.Tasks;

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
    /// Hands text or a file to another app. The phone opens its share sheet; here whatever is
    /// shared is delivered to the device's share folder ("Share" in the app data folder), where
    /// the user picks it up.
    /// </summary>
    public static class Share
    {
        public static Task RequestAsync(ShareTextRequest request)
        {
            if (request == null)
                throw new ArgumentNullException(nameof(request));
            if (string.IsNullOrEmpty(request.Text))
                throw new ArgumentException("No text to share.", nameof(request));

            var folder = DeviceSettings.AppFolder("Share");
            var name = $"{DateTime.UtcNow:yyyyMMddHHmmssfff}-{Sanitize(request.Title ?? "text")}.txt";
            File.WriteAllText(Path.Combine(folder, name), request.Text);
            return Task.CompletedTask;
        }

        public static Task RequestAsync(ShareFileRequest request)
        {
            if (request?.File == null)
                throw new ArgumentNullException(nameof(request), "No file to share.");
            if (!File.Exists(request.File.FullPath))
                throw new FileNotFoundException("The file to share does not exist.", request.File.FullPath);

            var folder = DeviceSettings.AppFolder("Share");
            var name = $"{DateTime.UtcNow:yyyyMMddHHmmssfff}-{Path.GetFileName(request.File.FullPath)}";
            File.Copy(request.File.FullPath, Path.Combine(folder, name), true);
            return Task.CompletedTask;
        }

        private static string Sanitize(string name)
        {
            foreach (var c in Path.GetInvalidFileNameChars())
                name = name.Replace(c, '_');
            return name;
        }
    }
}
