// Stands in for Plugin.Media.Abstractions (IMedia, MediaFile, StoreCameraMediaOptions, PhotoSize, ...) of the Xam.Plugin.Media package.
using System;
using System.IO;
using System.Threading.Tasks;

namespace Plugin.Media.Abstractions
{
    public enum PhotoSize
    {
        Small,
        Medium,
        Large,
        Full
    }

    public enum MediaPickerModalPresentationStyle
    {
        FullScreen,
        OverFullScreen
    }

    public class StoreCameraMediaOptions
    {
        /// <summary>
        /// Sub-folder of the app's pictures folder the photo is stored in.
        /// </summary>
        public string Directory { get; set; }

        /// <summary>
        /// File name of the stored photo.
        /// </summary>
        public string Name { get; set; }

        public bool RotateImage { get; set; } = true;

        public bool? AllowCropping { get; set; }

        public PhotoSize PhotoSize { get; set; } = PhotoSize.Full;

        public MediaPickerModalPresentationStyle ModalPresentationStyle { get; set; } = MediaPickerModalPresentationStyle.FullScreen;
    }

    /// <summary>
    /// A photo on the device; each call to <see cref="GetStream"/> opens it anew.
    /// </summary>
    public sealed class MediaFile : IDisposable
    {
        private readonly Func<Stream> _streamGetter;

        public MediaFile(string path, Func<Stream> streamGetter)
        {
            Path = path;
            _streamGetter = streamGetter ?? throw new ArgumentNullException(nameof(streamGetter));
        }

        public string Path { get; }

        public Stream GetStream() => _streamGetter();

        public void Dispose()
        {
        }
    }

    public interface IMedia
    {
        Task<bool> Initialize();

        bool IsCameraAvailable { get; }

        bool IsTakePhotoSupported { get; }

        bool IsPickPhotoSupported { get; }

        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);

        Task<MediaFile> PickPhotoAsync();
    }
}
