/*
 * Formats an asset attribute value according to its data type. values[0] is the value and
 * values[1] is its AttributeDataType. Date attributes use the session's GeneralDateFormat, and
 * DateTime attributes use GeneralDateTimeFormat. Every other case returns the value unchanged.
 * This covers a non-date type, a missing type, and text that does not parse.
 */
using PribeVio.TESSALink.Model.Attributes;
using PribeVio.TESSALink.Model.UserPreferences;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace PribeVio.TESSALink.Mobile.Converters
{
    public class AssetAttributeToStringConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            DateFormatPreference dateFormat = App.CurrentSessionService.GetDateFormatPreference();

            // A null first value yields null before values[1] is read.
            if (values == null || values[0] == null)
                return null;

            if (values[1] != null)
            {
                if (values[1] is AttributeDataType attributeType)
                {
                    switch (attributeType)
                    {
                        case AttributeDataType.DateTime:
                        case AttributeDataType.Date:
                            var format = attributeType == AttributeDataType.Date ? dateFormat.GeneralDateFormat : dateFormat.GeneralDateTimeFormat;

                            // Strings are parsed first. The output is then reformatted, so "2/3"
                            // stored as text comes out in the preferred pattern.
                            if (values[0] is string dateString && DateTime.TryParse(dateString, out DateTime date))
                            {
                                return date.ToString(format);
                            }
                            else if (values[0] is DateTime)
                            {
                                var dateTime = (DateTime)values[0];
                                return dateTime.ToString(format);
                            }
                            // A value that is neither parseable text nor a DateTime passes through
                            // untouched.
                            return values[0];
                        default:
                            return values[0];
                    }
                }
            }

            return values[0];
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // One-way only: editing the bound text cannot write back.
            throw new NotSupportedException();
        }
    }
}
