// Stands in for FFImageLoading.Forms.CachedImage of the Xamarin.FFImageLoading.Forms package.
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    /// <summary>
    /// An image that is loaded once, cached, and decoded at a reduced size. Downsampling and
    /// caching are the platform loader's work; the view itself is an <see cref="Image"/> whose
    /// placeholders stand in while the source loads or when it fails.
    /// </summary>
    public class CachedImage : Image
    {
        public static readonly BindableProperty DownsampleToViewSizeProperty =
            BindableProperty.Create(nameof(DownsampleToViewSize), typeof(bool), typeof(CachedImage), false);

        public static readonly BindableProperty DownsampleHeightProperty =
            BindableProperty.Create(nameof(DownsampleHeight), typeof(double), typeof(CachedImage), 0d);

        public static readonly BindableProperty DownsampleWidthProperty =
            BindableProperty.Create(nameof(DownsampleWidth), typeof(double), typeof(CachedImage), 0d);

        public static readonly BindableProperty LoadingPlaceholderProperty =
            BindableProperty.Create(nameof(LoadingPlaceholder), typeof(ImageSource), typeof(CachedImage), null);

        public static readonly BindableProperty ErrorPlaceholderProperty =
            BindableProperty.Create(nameof(ErrorPlaceholder), typeof(ImageSource), typeof(CachedImage), null);

        /// <summary>
        /// Decodes the image at the size the view is laid out at, rather than its full size.
        /// </summary>
        public bool DownsampleToViewSize
        {
            get { return (bool)GetValue(DownsampleToViewSizeProperty); }
            set { SetValue(DownsampleToViewSizeProperty, value); }
        }

        public double DownsampleHeight
        {
            get { return (double)GetValue(DownsampleHeightProperty); }
            set { SetValue(DownsampleHeightProperty, value); }
        }

        public double DownsampleWidth
        {
            get { return (double)GetValue(DownsampleWidthProperty); }
            set { SetValue(DownsampleWidthProperty, value); }
        }

        [TypeConverter(typeof(ImageSourceConverter))]
        public ImageSource LoadingPlaceholder
        {
            get { return (ImageSource)GetValue(LoadingPlaceholderProperty); }
            set { SetValue(LoadingPlaceholderProperty, value); }
        }

        [TypeConverter(typeof(ImageSourceConverter))]
        public ImageSource ErrorPlaceholder
        {
            get { return (ImageSource)GetValue(ErrorPlaceholderProperty); }
            set { SetValue(ErrorPlaceholderProperty, value); }
        }
    }
}
