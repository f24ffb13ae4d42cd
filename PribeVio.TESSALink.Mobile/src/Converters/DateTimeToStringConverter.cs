/*
 * Formats a date-time value as text in the user's preferred general date-time format, chosen by
 * the converter parameter. Only three parameters trigger formatting: a DateTime form-field type, a
 * DateTime attribute type, or the string "default". Strings are parsed first, and only the
 * form-field path shifts the value to local time. Unparsable strings and other parameters return
 * the value unchanged, as ConvertBack always does.
 */
using PribeVio.TESSALink.Model.Attributes;
using PribeVio.TESSALink.Model.FormTemplates;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace PribeVio.TESSALink.Mobile.Converters
{

    public class DateTimeToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The format preference is read from the current session on every call, even when the
            // value is null.
            var dateFormat = App.CurrentSessionService.GetDateFormatPreference().GeneralDateTimeFormat;
            if (value == null)
            {
                return null;
            }

            if (parameter is FormFieldType)
            {
                var fieldType = (FormFieldType)parameter;

                if (fieldType == FormFieldType.DateTime)
                {
                    if (value is string strDate)
                    {
                        // TryParse follows the current culture's rules; a string it rejects falls
                        // through and is returned unchanged.
                        if (DateTime.TryParse(strDate, out var resultDate))
                        {
                            // ToLocalTime treats an Unspecified kind as UTC, so a parsed string
                            // without zone information is shifted by the device's UTC offset.
                            var localDateTime = resultDate.ToLocalTime();
                            return localDateTime.ToString(dateFormat);
                        }

                    }

                    if (value is DateTime dateTime)
                    {
                        var localDateTime = dateTime.ToLocalTime();
                        return localDateTime.ToString(dateFormat);
                    }

                }

            }

            if (parameter is AttributeDataType)
            {
                var attributeType = (AttributeDataType)parameter;

                if (attributeType == AttributeDataType.DateTime)
                {
                    if (value is string strDate)
                    {
                        if (DateTime.TryParse(strDate, out var resultDate))
                        {
                            // Attribute values are formatted as stored, with no conversion to
                            // local time.
                            return resultDate.ToString(dateFormat);
                        }

                    }

                    if (value is DateTime dateTime)
                    {
                        return dateTime.ToString(dateFormat);
                    }
                }
            }

            if (parameter is string str && str == "default")
            {
                if (value is string strDate)
                {
                    if (DateTime.TryParse(strDate, out var resultDate))
                    {
                        return resultDate.ToString(dateFormat);
                    }

                }

                if (value is DateTime dateTime)
                {
                    return dateTime.ToString(dateFormat);
                }
            }

            // Reached for unmatched parameters, non-date values and unparsable strings.
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
