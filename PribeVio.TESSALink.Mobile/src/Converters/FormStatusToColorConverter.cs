/*
 * Maps a FormStatus to the colour of its badge in the UI. The mapping goes one way only, so a
 * binding that tries to convert back throws.
 */
using PribeVio.TESSALink.Model.Forms;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace PribeVio.TESSALink.Mobile.Converters
{
    /// <summary>
    /// Colours a form status badge: pass green, fail red, completed blue, blackout black,
    /// in progress orange.
    /// </summary>
    public class FormStatusToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Anything that is not a FormStatus, null included, is shown gray.
            if (!(value is FormStatus status))
                return Color.Gray;
            switch (status)
            {
                case FormStatus.Pass: return Color.FromHex("#4CAF50");
                case FormStatus.Fail: return Color.FromHex("#FF6961");
                case FormStatus.Completed: return Color.FromHex("#145396");
                case FormStatus.Blackout: return Color.Black;
                // Every status not listed above, InProgress among them, is orange.
                default: return Color.Orange;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only one-way bindings can use this converter.
            throw new NotSupportedException("A status cannot be rebuilt from a colour.");
        }
    }
}
