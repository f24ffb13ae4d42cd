/*
 * Turns a FormStatus into translated text for display, and turns text back into a status by
 * translating every enum value and comparing.
 */
using PribeVio.TESSALink.Model.Forms;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace PribeVio.TESSALink.Mobile.Converters
{
    /// <summary>
    /// Shows a form status as translated text (InProgress -> the "InProgress" translation).
    /// </summary>
    public class FormStatusEnumConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is FormStatus status)
                return App.TranslationService.Translate(status.ToString());
            // A value that is not a status shows as its own text, and null shows as an empty
            // string.
            return value?.ToString() ?? string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            foreach (FormStatus status in Enum.GetValues(typeof(FormStatus)))
                if (App.TranslationService.Translate(status.ToString()) == value as string)
                    return status;
            // Text that matches no status's translation falls back to InProgress.
            return FormStatus.InProgress;
        }
    }
}
