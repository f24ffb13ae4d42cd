/*
 * Registers JobDomainService as the transient IJobDomainService implementation, so each resolution
 * gets a new instance, and returns the collection for chaining.
 */
using Microsoft.Extensions.DependencyInjection;

namespace PribeVio.Ignite.Jobs.Extensions
{
    public static class ServiceCollectionExtensions
    {
        public static IServiceCollection AddJobService(this IServiceCollection serviceCollection)
        {
            serviceCollection.AddTransient<IJobDomainService, JobDomainService>();

            return serviceCollection;
        }
    }
}
