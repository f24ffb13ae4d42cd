using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.Forms;
using System;
using System.Globalization;

using Xamarin.Forms;

namespace PribeVio.TESSALink.Mobile.Converters
{
    /// <summary>
    /// Lets a time picker edit the time part of a stored date-time. Convert takes the time of day
    /// from the bound date-time, and ConvertBack merges the picked TimeSpan with the date read from
    /// the FormField or AssetAttribute passed as the converter parameter.
    /// </summary>
    public class DateTimeToTimeSpanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A boxed nullable holding a value boxes as a plain DateTime, and a null one is null,
            // so null input ends at TimeSpan.Zero.
            if (value is DateTime?)
            {
                if (((DateTime?)value).HasValue)
                {
                    return ((DateTime?)value).Value.TimeOfDay;
                }
            }

            if (value is DateTime)
            {
                return ((DateTime)value).TimeOfDay;
            }

            return TimeSpan.Zero;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (parameter != null)
            {
                object tmp = null;

                if (parameter is FormField asFormField && asFormField.Value != null)
                {
                    tmp = asFormField.Value;
                }
                else if (parameter is AssetAttribute asAssetAttribute && asAssetAttribute.Value != null)
                {
                    tmp = asAssetAttribute.Value;
                }
                else
                {
                    // A parameter of another type, or one whose Value is null, converts back to
                    // null.
                    return null;
                }

                // The current time is kept as the base only when the stored value is neither a
                // string nor a DateTime.
                DateTime modifiedTime = DateTime.Now;

                if (tmp is string)
                {
                    // DateTime.Parse throws FormatException on a string it cannot read.
                    modifiedTime = DateTime.Parse(tmp as string);
                }
                else if (tmp is DateTime)
                {
                    modifiedTime = (DateTime)tmp;
                }
                else if (tmp is DateTime?)
                {
                    modifiedTime = ((DateTime?)tmp).Value;
                }

                if (null != value && value is TimeSpan)
                {
                    var timeSpan = (TimeSpan)value;
                    // The stored date keeps its day and takes the picked time: a stored 08:00 with
                    // a picked 14:30:15 gives the same day at 14:30:15; milliseconds are dropped
                    // and the Kind becomes Unspecified.
                    return new DateTime(modifiedTime.Year,
                        modifiedTime.Month, modifiedTime.Day, timeSpan.Hours, timeSpan.Minutes, timeSpan.Seconds);
                }
                else
                {
                    // A value that is not a TimeSpan returns the stored date-time unchanged.
                    return modifiedTime;
                }

            }

            return null;
        }
    }
}
