/*
 * Shows the first validation error recorded for one property of a bound validatable entity, with
 * the property named by the converter parameter. Null, other types and properties without errors
 * give null.
 */
using PribeVio.Ignite;
using System;
using System.Collections.Generic;
using System.Linq;

using Xamarin.Forms;

namespace PribeVio.TESSALink.Mobile.Converters
{
    public class DomainEntityValidationConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }

            var entity = value as ValidatableBindableObject;
            if (entity != null)
            {
                // The parameter's text is the property name; the result is used only when
                // GetErrors returns a List<string>.
                var errors = entity.GetErrors(parameter.ToString()) as List<string>;
                if (errors != null && null != errors)
                {
                    if (errors.Any())
                    {
                        return errors.First();
                    }
                }
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Conversion is one-way; ConvertBack returns null.
            return null;
        }
    }
}
