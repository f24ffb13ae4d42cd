/*
 * Maps an asset status enum value to a fixed display color for bindings. Status values without a
 * case, and inputs that are not statuses (including null), fall back to white. ConvertBack is not
 * supported.
 */
using System;
using System.Globalization;

using Xamarin.Forms;

using PribeVio.TESSALink.Model.Assets;

namespace PribeVio.TESSALink.Mobile.Converters
{
    class AssetStatusToColorEnumConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {


            // The type test is false for null or any boxed value of another type, so those skip
            // straight to the white fallback.
            if (value is AssetStatusType)
            {
                switch ((AssetStatusType)value)
                {
                    case AssetStatusType.Active:
                        return Color.FromHex("#749D74");
                    case AssetStatusType.UTI:
                        return Color.FromHex("#C69030");
                    case AssetStatusType.Deactivated:
                        return Color.FromHex("#92a2a8");
                    case AssetStatusType.Scrapped:
                        return Color.FromHex("#A70A2D");
                    case AssetStatusType.OutOfService:
                        // "#000" is the three-digit hex shorthand, giving black.
                        return Color.FromHex("#000");
                }
            }

            return Color.White;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
