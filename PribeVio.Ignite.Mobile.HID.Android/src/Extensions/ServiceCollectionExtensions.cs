using Microsoft.Extensions.DependencyInjection;
using PribeVio.Ignite.Mobile.Android.Extensions;

namespace PribeVio.Ignite.Mobile.HID.Android.Extensions
{
    public static class ServiceCollectionExtensions
    {
        /// <summary>
        /// The HID reader on Android: the shared reader, its popup view model and options, and the Android
        /// keyboard service the popup uses to take the reader's key strokes.
        /// </summary>
        public static IServiceCollection AddHIDReader(this IServiceCollection serviceCollection, HIDReaderOptions hidReaderOptions = null)
        {
            PribeVio.Ignite.Mobile.HID.Extensions.ServiceCollectionExtensions.AddHIDReader(serviceCollection, hidReaderOptions);
            return serviceCollection.AddKeyboardServices();
        }
    }
}
