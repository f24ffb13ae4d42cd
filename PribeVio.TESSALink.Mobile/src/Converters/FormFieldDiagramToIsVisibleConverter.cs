using PribeVio.Ignite;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace PribeVio.TESSALink.Mobile.Converters
{
    /// <summary>
    /// The diagram button of a form field shows only when the field has a diagram with content.
    /// </summary>
    public class FormFieldDiagramToIsVisibleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is Attachment diagram && (!string.IsNullOrEmpty(diagram.Name) || diagram.FileBytes != null);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException("A diagram cannot be rebuilt from its visibility.");
        }
    }
}
