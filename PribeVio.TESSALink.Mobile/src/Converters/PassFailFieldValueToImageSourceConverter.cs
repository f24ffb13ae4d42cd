using System;
using System.Globalization;
using Xamarin.Forms;

namespace PribeVio.TESSALink.Mobile.Converters
{
    /// <summary>
    /// Icon of a pass/fail field: values are [field value, default values], the default values
    /// being pass, fail and N/A in that order. A value matching none of them shows no icon.
    /// </summary>
    public class PassFailFieldValueToImageSourceConverter : IMultiValueConverter
    {
        private static readonly string[] Icons = { "FormFieldPass.png", "FormFieldFail.png", "FormFieldNA.png" };

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var value = values?.Length > 0 ? values[0]?.ToString() : null;
            var defaultValues = values?.Length > 1 ? values[1] as string[] : null;

            if (string.IsNullOrEmpty(value) || defaultValues == null)
            {
                return null;
            }

            var index = Array.IndexOf(defaultValues, value);

            return index >= 0 && index < Icons.Length ? ImageSource.FromFile(Icons[index]) : null;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException("A field value cannot be rebuilt from an icon.");
        }
    }
}
