using System;
using System.Globalization;
using Xamarin.Forms;

namespace PribeVio.TESSALink.Mobile.Converters
{
    /// <summary>
    /// Icon of a form field's notes button: a check once the field has notes, the notes icon while
    /// it has none.
    /// </summary>
    public class FormFieldNotesToImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (FileImageSource)(string.IsNullOrWhiteSpace(value as string) ? "contract_32.png" : "check_32.png");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException("Notes cannot be rebuilt from an icon.");
        }
    }
}
