using PribeVio.Ignite;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace PribeVio.TESSALink.Mobile.Converters
{
    /// <summary>
    /// Text of a form field's picture button: the file name once the field holds a picture, the
    /// "Camera" caption while it has none.
    /// </summary>
    public class FormFieldAttachmentToTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var attachment = value as Attachment;

            return HasContent(attachment) ? (attachment.Name ?? App.TranslationService.Translate("Attachment")) : App.TranslationService.Translate("Camera");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException("An attachment cannot be rebuilt from its caption.");
        }

        internal static bool HasContent(Attachment attachment)
        {
            return attachment != null && (attachment.FileBytes != null || !string.IsNullOrEmpty(attachment.Name));
        }
    }
}
