using Syncfusion.XForms.Buttons;
using System;
using System.IO;
using System.Threading;
using Xamarin.Forms;

namespace PribeVio.TESSALink.Mobile.Converters
{
    /// <summary>
    /// Converts a byte array to an image source and back. Convert wraps the bytes in a
    /// stream-backed source, or loads a string converter parameter as a fallback file image;
    /// ConvertBack reads a stream image source back into a byte array.
    /// </summary>
    public class ByteArrayToImageSourceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (null != value)
            {
                var content = value as byte[];                
                if (null != content)
                {
                    // The lambda creates a new stream over the bytes on each call, so the image
                    // can be reloaded.
                    return ImageSource.FromStream(() => new MemoryStream(content));
                }
            }

            if (null != parameter)
            {
                var paramStr = parameter as string;
                if (null != paramStr)
                {
                    return ImageSource.FromFile(paramStr);
                }
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }

            var imageSource = value as StreamImageSource;

            if (imageSource != null)
            {
                var memoryStream = new MemoryStream();
                // Result blocks the calling thread until the image source supplies its stream.
                Stream stream = imageSource.Stream(CancellationToken.None).Result;
                stream.CopyTo(memoryStream);
                return memoryStream.ToArray();
            }

            // File, URI and other non-stream image sources, and any non-image value, convert back
            // to null.
            return null;
        }
    }
}
