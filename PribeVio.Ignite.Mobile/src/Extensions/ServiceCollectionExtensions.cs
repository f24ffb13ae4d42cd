/*
 * Extends IServiceCollection so callers can register the geolocation service in one chained call.
 */
using PribeVio.Ignite.Mobile.Services;
using PribeVio.Ignite.Services;
using Microsoft.Extensions.DependencyInjection;

namespace PribeVio.Ignite.Mobile.Extensions
{
    public static class ServiceCollectionExtensions
    {
        /// <summary>
        /// Add Geolocation Service to Service Collection.
        /// </summary>
        /// <param name="serviceCollection">IServiceCollection</param>
        /// <returns>Modified serviceCollection.</returns>
        public static IServiceCollection AddGeolocationService(this IServiceCollection serviceCollection)
        {
            // With a singleton lifetime the container builds one GeolocationService and gives that
            // same instance to every IGeolocationService request.
            serviceCollection.AddSingleton<IGeolocationService, GeolocationService>();
            return serviceCollection;
        }
    }
}
