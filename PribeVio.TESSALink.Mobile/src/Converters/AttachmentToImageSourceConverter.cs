/*
 * Picks a thumbnail image for an attachment from a multi-binding of its file name and its content
 * bytes. Image files show their own bytes, PDF, Word and Excel files show bundled icon files, and
 * other files show an unknown-file icon. When the name or bytes are missing, a string converter
 * parameter is loaded as a fallback image file, otherwise null is returned.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Xamarin.Forms;

namespace PribeVio.TESSALink.Mobile.Converters
{
    public class AttachmentToImageSourceConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Exactly two bound values are expected: the file name first and the content second.
            if (null != values && values.Length == 2)
            {
                var fileName = values?[0] as string;
                if (fileName != null && !string.IsNullOrEmpty(fileName))
                {
                    var content = values[1];
                    var fileBytes = content as byte[];

                    // Content that is not a byte array, such as null, falls through to the
                    // parameter fallback even when the name is known.
                    if (null != fileBytes)
                    {
                        if (!fileName.Contains("."))
                        {
                            return ImageSource.FromFile("FileUnknown.png");
                        }

                        // The extension test ignores case, so "photo.JPG" matches; an extension
                        // outside the four listed, such as ".jpeg", reaches the switch and gets
                        // the unknown icon.
                        if (IsImageExtension(fileName) && null != fileBytes)
                        {
                            // The factory opens a new MemoryStream over the same bytes each time
                            // the image source asks for a stream.
                            return ImageSource.FromStream(() => new MemoryStream(fileBytes));
                        }

                        // Only the text after the last dot counts, upper-cased:
                        // "report.final.Docx" gives "DOCX" and the Word icon.
                        switch (fileName.Split('.').Last().ToUpperInvariant())
                        {
                            case "PDF":
                                return ImageSource.FromFile("FilePdf.png");
                            case "DOC":
                            case "DOCX":
                                return ImageSource.FromFile("FileWord.png");
                            case "XLS":
                            case "XLSX":
                                return ImageSource.FromFile("FileExcel.png");
                            default:
                                return ImageSource.FromFile("FileUnknown.png");
                        }
                    }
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

        public object[] ConvertBack(object value, Type[] targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        private bool IsImageExtension(string fileName)
        {
            string[] imageExtensions = { ".jpg", ".bmp", ".gif", ".png" };
            return imageExtensions.Any(n => fileName.ToLowerInvariant().EndsWith(n));
        }
    }
}
