/*
 * Registers the framework's services on an IServiceCollection and returns that same collection, so
 * the calls can be chained. AddFrameworkServices binds ApplicationOptions from the
 * ApplicationOptions section of the static ApplicationConfiguration root. It then adds JSON
 * localization, logging, and the file and metric domain services.
 */
using PribeVio.Ignite.Domain.Files;
using PribeVio.Ignite.Domain.Metrics;
using PribeVio.Ignite.Localization.Json;
using PribeVio.Ignite.Resources;
using Microsoft.Extensions.DependencyInjection;

namespace PribeVio.Ignite.Extensions
{
    public static class ServiceCollectionExtensions
    {
        private const string _resourcesPath = "Resources";

        public static IServiceCollection AddDomainService<TService, TImplementation>(this IServiceCollection serviceCollection) where TService : class where TImplementation : class, TService
        {
            // Transient: every resolution of TService builds a new TImplementation.
            return serviceCollection.AddTransient<TService, TImplementation>();
        }

        public static IServiceCollection AddFrameworkServices(this IServiceCollection serviceCollection)
        {
            serviceCollection.AddOptions().Configure<ApplicationOptions>(ApplicationConfiguration.ConfigurationRoot.GetSection("ApplicationOptions"));
            serviceCollection.AddLocalizationServices();
            serviceCollection.AddLogging();

            serviceCollection.AddTransient<IFileDomainService, FileDomainService>();
            // The metric service is a singleton shared for the container's lifetime, while the
            // file service is transient and created on every resolution.
            serviceCollection.AddSingleton<IMetricDomainService, MetricDomainService>();


            return serviceCollection;
        }

        public static IServiceCollection AddLocalizationServices(this IServiceCollection serviceCollection)
        {
            // JSON localization resources are looked up under the Resources path.
            serviceCollection.AddJsonLocalization(options => options.ResourcesPath = _resourcesPath);
            serviceCollection.AddTransient<IIgniteLocalizer, IgniteLocalizer>();
            return serviceCollection;
        }

        public static IServiceCollection AddStrategy<T>(this IServiceCollection serviceCollection) where T : IStrategy 
        {
            // Each strategy type T gets its own transient StrategyHandler<T> registered behind
            // IStrategyHandler<T>.
            serviceCollection.AddTransient<IStrategyHandler<T>, StrategyHandler<T>>();
            return serviceCollection;
        }
    }
}
