// Stands in for Plugin.FilePicker.CrossFilePicker and FilePickerImplementation of the Xamarin.Plugin.FilePicker package.
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Plugin.FilePicker.Abstractions;

namespace Plugin.FilePicker
{
    public static class CrossFilePicker
    {
        private static readonly Lazy<FilePickerImplementation> _implementation = new Lazy<FilePickerImplementation>(() => new FilePickerImplementation());

        public static IFilePicker Current => _implementation.Value;

        /// <summary>
        /// The device side of the plugin, where the file chooser is plugged in.
        /// </summary>
        public static FilePickerImplementation Device => _implementation.Value;
    }

    /// <summary>
    /// The file chooser is the device's: whoever plays the device sets <see cref="ChooserApp"/>,
    /// which is given the allowed types and answers the path of the chosen file, or null when the
    /// user cancels. A file whose type is not allowed is refused, as the chooser would not offer it.
    /// </summary>
    public class FilePickerImplementation : IFilePicker
    {
        public Func<string[], Task<string>> ChooserApp { get; set; }

        public async Task<FileData> PickFile(string[] allowedTypes = null)
        {
            if (ChooserApp == null)
                throw new NotSupportedException("No file chooser exists on this device.");

            var path = await ChooserApp(allowedTypes);
            if (string.IsNullOrEmpty(path))
                return null;
            if (!File.Exists(path))
                throw new FileNotFoundException("The chosen file does not exist.", path);
            if (allowedTypes != null && allowedTypes.Length > 0 && !allowedTypes.Any(type => Matches(type, path)))
                throw new InvalidOperationException($"The file \"{Path.GetFileName(path)}\" is not of an allowed type ({string.Join(", ", allowedTypes)}).");

            return new FileData(path, Path.GetFileName(path), () => File.OpenRead(path));
        }

        private static bool Matches(string allowedType, string path)
        {
            var mime = MimeType(Path.GetExtension(path));
            if (allowedType == "*/*")
                return true;
            if (allowedType.EndsWith("/*", StringComparison.Ordinal))
                return mime.StartsWith(allowedType.Substring(0, allowedType.Length - 1), StringComparison.OrdinalIgnoreCase);
            // Uniform type identifiers of other platforms: public.image and the like.
            if (allowedType == "public.image")
                return mime.StartsWith("image/", StringComparison.OrdinalIgnoreCase);
            return string.Equals(allowedType, mime, StringComparison.OrdinalIgnoreCase)
                || string.Equals(allowedType.TrimStart('.'), Path.GetExtension(path).TrimStart('.'), StringComparison.OrdinalIgnoreCase);
        }

        private static string MimeType(string extension)
        {
            switch ((extension ?? string.Empty).ToLowerInvariant())
            {
                case ".jpg":
                case ".jpeg":
                    return "image/jpeg";
                case ".png":
                    return "image/png";
                case ".gif":
                    return "image/gif";
                case ".bmp":
                    return "image/bmp";
                case ".webp":
                    return "image/webp";
                case ".pdf":
                    return "application/pdf";
                case ".txt":
                    return "text/plain";
                case ".csv":
                    return "text/csv";
                default:
                    return "application/octet-stream";
            }
        }
    }
}
