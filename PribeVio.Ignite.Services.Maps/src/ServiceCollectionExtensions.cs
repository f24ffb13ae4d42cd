/*
 * Registers the maps service with dependency injection and binds MapsServiceOptions from the
 * configuration section of the same name.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace PribeVio.Ignite.Services.Maps
{
    public static class ServiceCollectionExtensions
    {
        public static IServiceCollection AddMapsServices(this IServiceCollection serviceCollection, IConfiguration configuration)
        {

            // A transient registration gives each resolution a new MapService. Resolving it also
            // needs an IHttpRepository registered in the container.
            return serviceCollection.Configure<MapsServiceOptions>(configuration.GetSection(nameof(MapsServiceOptions)))
                                    .AddTransient<IMapService, MapService>();
        }
    }
}
