// Stands in for Plugin.FilePicker.Abstractions (IFilePicker, FileData) of the Xamarin.Plugin.FilePicker package.
using System;
using System.IO;
using System.Threading.Tasks;

namespace Plugin.FilePicker.Abstractions
{
    /// <summary>
    /// A file the user picked; each call to <see cref="GetStream"/> opens it anew.
    /// </summary>
    public class FileData
    {
        private readonly Func<Stream> _streamGetter;

        public FileData(string filePath, string fileName, Func<Stream> streamGetter)
        {
            FilePath = filePath;
            FileName = fileName;
            _streamGetter = streamGetter ?? throw new ArgumentNullException(nameof(streamGetter));
        }

        public string FilePath { get; }

        public string FileName { get; }

        public Stream GetStream() => _streamGetter();
    }

    public interface IFilePicker
    {
        /// <summary>
        /// Lets the user choose a file of the allowed types (MIME types on Android); null or
        /// empty allows any file. Completes with null when the user cancels.
        /// </summary>
        Task<FileData> PickFile(string[] allowedTypes = null);
    }
}
