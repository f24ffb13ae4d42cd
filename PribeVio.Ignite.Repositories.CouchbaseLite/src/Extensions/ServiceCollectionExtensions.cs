/*
 * Registers the Couchbase Lite repository stack with Microsoft dependency injection. The generic
 * methods add per-entity repositories, and AddCouchbaseLiteRepositoryServices adds the shared
 * infrastructure and options. Each method returns the same collection so calls can be chained.
 */
using PribeVio.Ignite.Repositories.CouchbaseLite;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

// ReSharper disable once CheckNamespace
namespace PribeVio.Ignite.Repositories.CouchbaseLite.Extensions
{
    public static class ServiceCollectionExtensions
    {
        public static IServiceCollection AddCouchbaseLiteRepository<TEntity>(this IServiceCollection serviceCollection)
            where TEntity : DomainEntity, IAggregateRoot
        {
            serviceCollection.AddScoped<IRepository<TEntity>, CouchbaseLiteRepository<TEntity>>();
            return serviceCollection;
        }
        public static IServiceCollection AddCouchbaseLiteRepository<TEntity, TProjection>(this IServiceCollection serviceCollection)
            where TEntity : DomainEntity, IAggregateRoot
            where TProjection : DomainEntity, IAggregateRoot
        {
            serviceCollection.AddScoped<IRepository<TEntity, TProjection>, CouchbaseLiteRepository<TEntity, TProjection>>();
            return serviceCollection;
        }
        
        public static IServiceCollection AddCouchbaseLiteRepositoryServices(this IServiceCollection serviceCollection, IConfiguration configuration)
        {
            // Binds the "CouchbaseLiteOptions" configuration section to CouchbaseLiteOptions. A
            // missing section leaves the options at their defaults instead of throwing.
            serviceCollection.Configure<CouchbaseLiteOptions>(configuration.GetSection("CouchbaseLiteOptions"));
            serviceCollection.AddScoped<DatabaseService, DatabaseService>();
            // Both interfaces map to CouchbaseLiteContext as transient, so each resolution builds
            // a new instance and the two interfaces never share one object.
            serviceCollection.AddTransient<IRepositoryContext, CouchbaseLiteContext>();
            serviceCollection.AddTransient<ICouchbaseLiteContext, CouchbaseLiteContext>();

            // As a singleton, one synchronization repository serves the whole container, unlike
            // the per-scope DatabaseService.
            serviceCollection.AddSingleton<ICouchbaseLiteSynchronizationRepository, CouchbaseLiteSynchronizationRepository>();
            
            return serviceCollection;
        }        
    }
}
