/*
 * Reports whether an asset is currently checked out. It looks up the asset's record in a bound
 * AssetCheckInOut array, using the asset id carried by the converter parameter.
 */
using PribeVio.TESSALink.Model.AssetCheckInOuts;
using System;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace PribeVio.TESSALink.Mobile.Converters
{
    public class AssetCheckedOutToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || parameter == null)
                return false;

            // The parameter is a Label whose Text holds the asset id; a parameter of another type
            // leaves assetIdLabel null.
            var assetIdLabel = parameter as Label;

            if (value is AssetCheckInOut[] assetCheckInOuts)
            {
                // Only the first record with a matching AssetId is considered. Later records for
                // the same asset are ignored.
                var checkInOut = assetCheckInOuts.FirstOrDefault(x => x.AssetId == assetIdLabel.Text);
                // No record, or a first record whose operation is not CheckOut, gives false.
                return checkInOut != null && checkInOut.OperationType == AssetCheckOperationType.CheckOut;
            }

            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
