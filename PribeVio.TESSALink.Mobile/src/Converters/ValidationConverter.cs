using PribeVio.Ignite;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace PribeVio.TESSALink.Mobile.Converters
{
    /// <summary>
    /// Shows the validation message of one field: the value is the list of errors (Id = field id,
    /// Name = message) and the parameter the field id. No error for the field gives an empty text.
    /// </summary>
    public class ValidationConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var errors = value as IEnumerable<IdNameValueObject>;

            return errors?.FirstOrDefault(x => x.Id == parameter?.ToString())?.Name ?? string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException("Validation messages are shown read-only.");
        }
    }
}
