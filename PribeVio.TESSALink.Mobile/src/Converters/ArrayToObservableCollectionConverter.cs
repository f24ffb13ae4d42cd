/*
 * Wraps an IdNameValueObject array in an ObservableCollection<object> so a view can bind to it,
 * and converts such a collection back into an array. Any other input gives null.
 */
using PribeVio.Ignite;
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace PribeVio.TESSALink.Mobile.Converters
{
    public class ArrayToObservableCollectionConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null)
            {
                if (value is IdNameValueObject[] collection)
                {
                    // The collection is filled from the array's elements at construction, so
                    // adding or removing items later does not change the source array.
                    return new ObservableCollection<object>(collection);
                }
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null)
            {
                if (value is ObservableCollection<object> collection)
                {
                    // Cast throws InvalidCastException if any element is not an IdNameValueObject.
                    return collection.Cast<IdNameValueObject>().ToArray();
                }
            }

            return null;
        }
    }
}
