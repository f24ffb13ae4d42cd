/*
 * Converts between enum values and their translated names, using the member name as the
 * translation key.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace PribeVio.TESSALink.Mobile.Converters
{
    /// <summary>
    /// Shows an enum value as translated text (InProgress -> the "InProgress" translation); other
    /// values are shown as their text.
    /// </summary>
    public class EnumToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is Enum)
            {
                // The enum's ToString name is the key passed to the translation service.
                return App.TranslationService.Translate(value.ToString());
            }

            return value?.ToString() ?? string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A nullable enum target is unwrapped, so a DayOfWeek? target is treated as DayOfWeek.
            var enumType = Nullable.GetUnderlyingType(targetType) ?? targetType;
            if (enumType.IsEnum)
            {
                foreach (var enumValue in Enum.GetValues(enumType))
                {
                    // Members are tried in ascending value order, and the first one whose
                    // translation or raw name equals the text wins. A value that is not a string
                    // never matches.
                    if (App.TranslationService.Translate(enumValue.ToString()) == value as string || enumValue.ToString() == value as string)
                    {
                        return enumValue;
                    }
                }
            }

            // Text that matches no member, or a target that is not an enum, gives null.
            return null;
        }
    }
}
