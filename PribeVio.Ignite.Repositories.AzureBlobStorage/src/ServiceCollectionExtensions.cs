/*
 * Registers the blob data movement service and binds the blob storage options from configuration.
 * The non-generic overload passes the default implementation to the generic one, which does all
 * the registration.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace PribeVio.Ignite.Repositories.AzureBlobStorage
{
    public static class ServiceCollectionExtensions
    {
        public static IServiceCollection AddAzureBlobStorageRepositoryServices(
            this IServiceCollection serviceCollection,
            IConfiguration configuration)
        {
            return AddAzureBlobStorageRepositoryServices<AzureBlobStorageDataMovementService>(serviceCollection, configuration);
        }

        public static IServiceCollection AddAzureBlobStorageRepositoryServices<T>(
            this IServiceCollection serviceCollection,
            IConfiguration configuration)
            where T : class, IAzureBlobStorageDataMovementService
        {
            // A scoped lifetime gives one instance per dependency-injection scope, such as each
            // web request.
            serviceCollection.AddScoped<IAzureBlobStorageDataMovementService, T>();
            // Options bind from the configuration section named AzureBlobStorageOptions. If that
            // section is absent, the options keep their default values.
            serviceCollection.Configure<AzureBlobStorageOptions>(configuration.GetSection("AzureBlobStorageOptions"));

            return serviceCollection;
        }
    }
}
