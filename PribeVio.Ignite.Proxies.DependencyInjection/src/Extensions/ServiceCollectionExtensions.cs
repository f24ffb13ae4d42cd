/*
 * Registers DependencyInjectionDomainServiceProxy as the single shared IDomainServiceProxy, so
 * domain service proxies are resolved from the same service container.
 */
using Microsoft.Extensions.DependencyInjection;

namespace PribeVio.Ignite.Proxies.DependencyInjection.Extensions
{
    public static class ServiceCollectionExtensions
    {
        public static IServiceCollection AddDependencyInjectionProxy(this IServiceCollection serviceCollection)
        {
            serviceCollection.AddSingleton<IDomainServiceProxy, DependencyInjectionDomainServiceProxy>();
            return serviceCollection;
        }
    }
}
