using System;
using System.Globalization;
using Xamarin.Forms;

namespace PribeVio.TESSALink.Mobile.Converters
{
    /// <summary>
    /// Gives the tapped item of a list's ItemTapped event (SfListView's ItemData or ListView's
    /// Item), so a command receives the item rather than the event arguments.
    /// </summary>
    public class ItemTappedEventArgsConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            switch (value)
            {
                case Syncfusion.ListView.XForms.ItemTappedEventArgs sfArgs:
                    return sfArgs.ItemData;
                case Xamarin.Forms.ItemTappedEventArgs args:
                    return args.Item;
                default:
                    return value;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException("Event arguments cannot be rebuilt from an item.");
        }
    }
}
