using PribeVio.Ignite;
using PribeVio.TESSALink.ViewModels.Assets;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace PribeVio.TESSALink.Mobile.Converters
{
    /// <summary>
    /// Offers templates as the id and name a schedule keeps (AssetSchedule.Template), so the picked
    /// one is the schedule's own value and a schedule's template is found among them by its id.
    /// </summary>
    public class TemplateToIdNameValueObjectConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value as IEnumerable<Template>)?.Select(x => IdNameValueObject.CreateNew(x.Id, x.Name)).ToList();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException("Templates are only offered, not written back.");
        }
    }
}
