using System;
using System.Globalization;
using Xamarin.Forms;

namespace PribeVio.TESSALink.Mobile.Converters
{
    /// <summary>
    /// Shows a tag's remove button only for tags of the signed-in tenant; tags from another
    /// tenant cannot be removed here.
    /// </summary>
    public class TenandIdToTagVisibleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string tenantId = value as string;
            return !string.IsNullOrEmpty(tenantId) && tenantId == App.CurrentUser?.TenantId;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException("A tenant cannot be rebuilt from visibility.");
        }
    }
}
