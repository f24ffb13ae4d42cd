/*
 * Converts between AssetCheckOperationType and text by round-tripping through Json.NET. The text
 * therefore matches however Json.NET serializes the enum. Non-matching input types give null.
 */
using PribeVio.TESSALink.Model.AssetCheckInOuts;
using Newtonsoft.Json;
using System;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PribeVio.TESSALink.Mobile.Converters
{
    class AssetCheckOperationTypeEnumConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return null;

            if (!(value is AssetCheckOperationType enumValue))
                return null;

            // Serializing and then reading the JSON back as a string yields Json.NET's own
            // representation of the enum value. A direct ToString() would skip any converter
            // attribute on the type.
            var jsonValue = JsonConvert.SerializeObject(enumValue);
            return JsonConvert.DeserializeObject<string>(jsonValue);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return null;

            if (!(value is string jsonValue))
                return null;
            
            // The text is wrapped as a JSON string literal so Json.NET parses it as an enum token.
            // Text it cannot map throws from DeserializeObject.
            return JsonConvert.DeserializeObject<AssetCheckOperationType>(JsonConvert.SerializeObject(jsonValue));
        }
    }
}
