// Stands in for FFImageLoading.Forms.Platform.CachedImageRenderer of the Xamarin.FFImageLoading.Forms package.
namespace FFImageLoading.Forms.Platform
{
    /// <summary>
    /// The Android side of cached images. <see cref="Init"/> is called once at start; it chooses
    /// between the fast renderer (the image view itself) and the classic one. A cached image is an
    /// Xamarin.Forms image, so the platform shows it as it shows any image.
    /// </summary>
    public static class CachedImageRenderer
    {
        public static bool IsInitialized { get; private set; }

        public static bool IsFastRendererEnabled { get; private set; }

        public static void Init(bool? enableFastRenderer)
        {
            IsFastRendererEnabled = enableFastRenderer ?? false;
            IsInitialized = true;
        }
    }
}
