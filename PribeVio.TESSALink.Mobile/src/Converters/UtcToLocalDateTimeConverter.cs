using System;
using System.Globalization;
using Xamarin.Forms;

namespace PribeVio.TESSALink.Mobile.Converters
{
    /// <summary>
    /// Dates are stored in UTC and shown in local time. A value (DateTime or date text) is shifted
    /// to local time; for a text target it is written with the user's date-time format. Back, a
    /// picked local date is shifted to UTC. No value, or text that is not a date, gives null.
    /// </summary>
    public class UtcToLocalDateTimeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            DateTime? date = ToDateTime(value);
            if (date == null)
            {
                return null;
            }

            var localDate = date.Value.Kind == DateTimeKind.Local ? date.Value : DateTime.SpecifyKind(date.Value, DateTimeKind.Utc).ToLocalTime();

            if (targetType == typeof(string))
            {
                var format = App.CurrentSessionService.GetDateFormatPreference()?.GeneralDateTimeFormat;
                return string.IsNullOrEmpty(format) ? localDate.ToString(culture) : localDate.ToString(format);
            }

            return localDate;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            DateTime? date = ToDateTime(value);
            if (date == null)
            {
                return null;
            }

            return date.Value.Kind == DateTimeKind.Utc ? date.Value : DateTime.SpecifyKind(date.Value, DateTimeKind.Local).ToUniversalTime();
        }

        private static DateTime? ToDateTime(object value)
        {
            if (value is DateTime dateTime)
            {
                return dateTime;
            }

            if (value is DateTimeOffset dateTimeOffset)
            {
                return dateTimeOffset.UtcDateTime;
            }

            return DateTime.TryParse(value?.ToString(), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out DateTime parsed) ? parsed : (DateTime?)null;
        }
    }
}
