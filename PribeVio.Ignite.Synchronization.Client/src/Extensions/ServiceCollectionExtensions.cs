/*
 * Registers the synchronization client in a dependency-injection container. The two shorter
 * overloads forward to AddSynchronization<T, U>, using ClientSynchronizationDomainService as the
 * domain service and, when no repository type is given, EmptySynchronizationRepository. The full
 * overload binds SynchronizationOptions from the configuration section of that name. It then
 * registers the domain service and the hub client as singletons and the local repository as
 * scoped.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

namespace PribeVio.Ignite.Synchronization.Client.Extensions
{
    public static class ServiceCollectionExtensions
    {
        public static IServiceCollection AddSynchronization<U>(this IServiceCollection serviceCollection, IConfiguration configuration) where U : class, ILocalDatabaseSynchronizationRepository
        {
            return serviceCollection.AddSynchronization<ClientSynchronizationDomainService, U>(configuration);
        }

        public static IServiceCollection AddSynchronization(this IServiceCollection serviceCollection, IConfiguration configuration)
        {
            return serviceCollection.AddSynchronization<ClientSynchronizationDomainService, EmptySynchronizationRepository>(configuration);
        }

        public static IServiceCollection AddSynchronization<T, U>(this IServiceCollection serviceCollection, IConfiguration configuration) where T : ClientSynchronizationDomainService where U : class, ILocalDatabaseSynchronizationRepository
        {
            serviceCollection.Configure<SynchronizationOptions>(configuration.GetSection("SynchronizationOptions"));
            // T is registered under two interfaces, and both resolve the same singleton
            // instance.
            serviceCollection.AddSingleton<IClientSynchronizationDomainService, T>();
            // The factory resolves IClientSynchronizationDomainService and casts the result, so
            // resolving this interface only succeeds if T also implements the non-generic
            // ISynchronizationDomainService.
            serviceCollection.AddSingleton<Domain.Synchronization.ISynchronizationDomainService>(sp => (Domain.Synchronization.ISynchronizationDomainService)sp.GetRequiredService<IClientSynchronizationDomainService>());
            serviceCollection.AddSingleton<ISynchronizationHubClient, SynchronizationHubClient>();
            serviceCollection.AddScoped<ILocalDatabaseSynchronizationRepository, U>();

            return serviceCollection;
        }
    }
}
