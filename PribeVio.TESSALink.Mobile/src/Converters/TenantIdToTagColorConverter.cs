using System;
using System.Globalization;
using Xamarin.Forms;

namespace PribeVio.TESSALink.Mobile.Converters
{
    /// <summary>
    /// Colours a tag chip by its owner: the signed-in tenant's own tags in the app colour, tags
    /// shared from another tenant (or global ones) in grey.
    /// </summary>
    public class TenantIdToTagColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string tenantId = value as string;
            return !string.IsNullOrEmpty(tenantId) && tenantId == App.CurrentUser?.TenantId
                ? Color.FromHex("#145396")
                : Color.Gray;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException("A tenant cannot be rebuilt from a colour.");
        }
    }
}
