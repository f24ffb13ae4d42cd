using PribeVio.Ignite;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace PribeVio.TESSALink.Mobile.Converters
{
    /// <summary>
    /// Icon of a form field's picture button: a check once the field holds a picture, the camera
    /// while it has none.
    /// </summary>
    public class FormFieldAttachmentToImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (FileImageSource)(FormFieldAttachmentToTextConverter.HasContent(value as Attachment) ? "check_32.png" : "camera_32.png");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException("An attachment cannot be rebuilt from an icon.");
        }
    }
}
