/*
 * Registers HttpRepository as a transient IHttpRepository and binds HttpRepositoryOptions from the
 * configuration section of the same name, which the repository then receives through IOptions.
 */
using PribeVio.Ignite.Repositories.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace PribeVio.Ignite.Repositories.Http.Extensions
{
    public static class ServiceCollectionExtensions
    {
        public static IServiceCollection AddHttpRepositoryServices(this IServiceCollection serviceCollection, IConfiguration configuration)
        {
            serviceCollection.Configure<HttpRepositoryOptions>(configuration.GetSection(nameof(HttpRepositoryOptions)));
            serviceCollection.AddTransient<IHttpRepository, HttpRepository>();

            return serviceCollection;
        }
    }
}
