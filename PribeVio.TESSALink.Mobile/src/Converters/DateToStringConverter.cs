/*
 * Formats a date value as text in the user's preferred general date format, chosen by the
 * converter parameter. Formatting happens only for a Date form-field type, a Date attribute type,
 * or the string "default"; strings are parsed first and no value is shifted to local time.
 * Unparsable strings and unmatched parameters return the value unchanged, and ConvertBack hands
 * back whatever it receives.
 */
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.Attributes;
using PribeVio.TESSALink.Model.FormTemplates;
using PribeVio.TESSALink.Model.UserPreferences;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace PribeVio.TESSALink.Mobile.Converters
{

    public class DateToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The preference is fetched from the current session on each call, before the null
            // check.
            DateFormatPreference preferredDateFormat = App.CurrentSessionService.GetDateFormatPreference();

            if (value == null)
            {
                return null;
            }

            // The form-field and attribute branches do the same work; they differ only in which
            // enum member enables them.
            if (parameter is FormFieldType)
            {
                var fieldType = (FormFieldType)parameter;

                if (fieldType == FormFieldType.Date)
                {
                    if (value is string strDate)
                    {
                        // Parsing uses the current culture; on failure the method falls through to
                        // later checks and finally returns the original string.
                        if (DateTime.TryParse(strDate, out var resultDate))
                        {
                            return resultDate.ToString(preferredDateFormat.GeneralDateFormat);
                        }

                    }

                    if (value is DateTime dateTime)
                    {
                        return dateTime.ToString(preferredDateFormat.GeneralDateFormat);
                    }

                }

            }

            // An AttributeDataType other than Date skips formatting entirely.
            if (parameter is AttributeDataType)
            {
                var attributeType = (AttributeDataType)parameter;

                if (attributeType == AttributeDataType.Date)
                {
                    if (value is string strDate)
                    {
                        if (DateTime.TryParse(strDate, out var resultDate))
                        {
                            return resultDate.ToString(preferredDateFormat.GeneralDateFormat);
                        }

                    }

                    if (value is DateTime dateTime)
                    {
                        return dateTime.ToString(preferredDateFormat.GeneralDateFormat);
                    }
                }
            }

            // The string "default" formats any date regardless of field or attribute type.
            if (parameter is string str && str == "default")
            {
                if (value is string strDate)
                {
                    if (DateTime.TryParse(strDate, out var resultDate))
                    {
                        return resultDate.ToString(preferredDateFormat.GeneralDateFormat);
                    }

                }

                if (value is DateTime dateTime)
                {
                    return dateTime.ToString(preferredDateFormat.GeneralDateFormat);
                }
            }

            // Reached for null-free values that no branch formatted, including non-date types.
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
