/*
 * Registers the HID reader service and options as single shared instances and the view model anew
 * on each resolve, returning the collection so calls can chain.
 */
using PribeVio.Ignite.Mobile.HID;
using Microsoft.Extensions.DependencyInjection;

namespace PribeVio.Ignite.Mobile.HID.Extensions
{
    public static class ServiceCollectionExtensions
    {
        public static IServiceCollection AddHIDReader(this IServiceCollection serviceCollection, HIDReaderOptions hidReaderOptions = null)
        {
            // Null options become a default instance whose Message is null.
            serviceCollection
                .AddSingleton<IHIDReaderService, HIDReaderService>()
                .AddTransient<IHIDReaderViewModel, HIDReaderViewModel>()
                .AddSingleton(hidReaderOptions ?? new HIDReaderOptions());

            return serviceCollection;
        }
    }
}
