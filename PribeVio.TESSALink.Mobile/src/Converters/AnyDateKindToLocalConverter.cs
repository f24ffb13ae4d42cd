/*
 * Turns a date, or a string that parses as one, into display text for the UI in Convert, and back
 * into UTC text in ConvertBack. Both directions choose the format the same way: the session's
 * GeneralDateFormat preference first, then the binding's ConverterParameter, and otherwise the
 * default DateTime.ToString(). Both return a string, not a DateTime. A null input gives null, and
 * input that is neither a DateTime nor parseable text gives an empty string.
 */
using PribeVio.TESSALink.Model.UserPreferences;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace PribeVio.TESSALink.Mobile.Converters
{
    class AnyDateKindToLocalConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The preference is read on every call, so a changed session preference takes effect
            // on the next binding update.
            DateFormatPreference dateFormat = App.CurrentSessionService.GetDateFormatPreference();

            if (value == null)
            {
                return null;
            }
            else if (value is DateTime && ((DateTime)value).Kind == DateTimeKind.Utc)
            {
                // Only UTC values are shifted to local time. Local and Unspecified values are
                // formatted exactly as they are.
                value = ((DateTime)value).ToLocalTime();
            }

            if (value is DateTime)
            {
                // The user preference wins over the parameter. With a preference of "yyyy-MM-dd"
                // and a parameter of "HH:mm", the output is the date only.
                if (dateFormat != null && !string.IsNullOrEmpty(dateFormat.GeneralDateFormat))
                {
                    return ((DateTime)value).ToString(dateFormat.GeneralDateFormat);

                }
                else if (parameter != null && !string.IsNullOrEmpty(parameter.ToString()))
                {
                    return ((DateTime)value).ToString(parameter.ToString());
                }
                else
                {
                    return ((DateTime)value).ToString();
                }
            }
            else
            {
                // Text input is parsed but never shifted between time zones in this direction.
                if (DateTime.TryParse(value?.ToString(), out DateTime dateValue))
                {
                    if (dateFormat != null && !string.IsNullOrEmpty(dateFormat.GeneralDateFormat))
                    {
                        return dateValue.ToString(dateFormat.GeneralDateFormat);
                    }
                    else if (parameter != null && !string.IsNullOrEmpty(parameter.ToString()))
                    {
                        return dateValue.ToString(parameter.ToString());
                    }
                    else
                    {
                        return dateValue.ToString();
                    }
                }
                else
                {
                    // Unparseable text gives an empty string rather than null, so the bound
                    // control shows nothing.
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Mirrors Convert, but shifts toward UTC and still returns formatted text, using the same
        /// format priority.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            DateFormatPreference dateFormat = App.CurrentSessionService.GetDateFormatPreference();

            if (value == null)
            {
                return null;
            }
            else if (value is DateTime && ((DateTime)value).Kind != DateTimeKind.Utc)
            { 
                // ToUniversalTime treats an Unspecified value as local time, so both Local and
                // Unspecified values are shifted here.
                value = ((DateTime)value).ToUniversalTime();
            }
            if (value is DateTime)
            {
                if (dateFormat != null && !string.IsNullOrEmpty(dateFormat.GeneralDateFormat))
                {
                    return ((DateTime)value).ToString(dateFormat.GeneralDateFormat);

                }
                else if (parameter != null && !string.IsNullOrEmpty(parameter.ToString()))
                {
                    return ((DateTime)value).ToString(parameter.ToString());
                }
                else
                {
                    return ((DateTime)value).ToString();
                }
            }
            else
            {
                if (DateTime.TryParse(value?.ToString(), out DateTime dateValue))
                {
                    if (dateFormat != null && !string.IsNullOrEmpty(dateFormat.GeneralDateFormat))
                    {
                        // Parsed text is always shifted to UTC before formatting, whatever its
                        // original kind.
                        return dateValue.ToUniversalTime().ToString(dateFormat.GeneralDateFormat);
                    }
                    else if (parameter != null && !string.IsNullOrEmpty(parameter.ToString()))
                    {
                        return dateValue.ToUniversalTime().ToString(parameter.ToString());
                    }
                    else
                    {
                        return dateValue.ToUniversalTime().ToString();
                    }
                }
                else
                {
                    return string.Empty;
                }
            }
        }
    }
}
