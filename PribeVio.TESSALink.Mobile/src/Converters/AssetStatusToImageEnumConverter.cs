/*
 * Maps a bound AssetStatusType to the file name of a circle image, returning a plain string rather
 * than an ImageSource.
 */
using System;
using System.Globalization;

using PribeVio.TESSALink.Model.Assets;

using Xamarin.Forms;

namespace PribeVio.TESSALink.Mobile.Converters
{
    /// <summary>
    /// Maps an asset status to a coloured circle icon file matching the colour converter's scheme.
    /// </summary>
    class AssetStatusToImageEnumConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {


            // A null value fails this type test, so it also ends with the null result below.
            if (value is AssetStatusType)
            {
                // Unboxing here cannot throw because the pattern test above has just matched.
                switch ((AssetStatusType)value)
                {
                    case AssetStatusType.Active:

                        return "GreenCircle.png";
                    // These cases are listed in a different order from the colour converter, which
                    // does not matter since each one returns.
                    case AssetStatusType.Deactivated:
                        return "GrayCircle.png";
                    case AssetStatusType.UTI:
                        return "YellowCircle.png";
                    case AssetStatusType.Scrapped:
                        return "RedCircle.png";
                    case AssetStatusType.OutOfService:
                        return "BlackCircle.png";

                }
            }

            // Any other status or value gives no image.
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
