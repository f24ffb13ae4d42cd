using PribeVio.Ignite;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using System;

namespace PribeVio.Ignite
{
    /// <summary>
    /// An http wrapping service that uses a RESTful API to attempt to return Domain Type entities.
    /// </summary>
    public abstract class HttpDomainService<TEntity, TProjection> : HttpDomainService<TEntity>
        where TEntity : DomainEntity, IAggregateRoot
        where TProjection : DomainEntity, IAggregateRoot
    {
        /// <summary>
        /// No repository or unit of work is taken, because data comes from a web API; UnitOfWork is
        /// null unless the context constructor is used.
        /// </summary>
        public HttpDomainService(IOptions<ApplicationOptions> applicationOptions, IMemoryCache memoryCache, IInstrumentation instrumentation)
            : base(applicationOptions, memoryCache, instrumentation)
        {
        }

        /// <summary>
        /// This goes through the base context constructor, which requires UnitOfWork and
        /// CurrentUser on the context even for an HTTP service.
        /// </summary>
        public HttpDomainService(IApplicationContext applicationContext)
            : base(applicationContext)
        {
        }

        /// <summary>
        /// Returns the type for the domain entity projection (used for send/receive data)
        /// </summary>
        [JsonIgnore]
        public Type DomainEntityProjectionType { get { return typeof(TProjection); } }
    }

    /// <summary>
    /// An http wrapping service that uses a RESTful API to attempt to return Domain Type entities.
    /// </summary>
    public abstract class HttpDomainService<TEntity> : DomainService
        where TEntity : DomainEntity, IAggregateRoot
    {
        /// <summary>
        /// Uses the base constructor that sets no unit of work; this constructor also leaves
        /// CurrentUser null.
        /// </summary>
        public HttpDomainService(IOptions<ApplicationOptions> applicationOptions, IMemoryCache memoryCache, IInstrumentation instrumentation)
            : base(applicationOptions, memoryCache, instrumentation)
        {
        }

        /// <summary>
        /// The context must still supply a non-null UnitOfWork and CurrentUser, or the base
        /// constructor throws.
        /// </summary>
        public HttpDomainService(IApplicationContext applicationContext)
            : base(applicationContext)
        {
        }

        /// <summary>
        /// Returns the type for the domain entity (used for send/receive data)
        /// </summary>
        [JsonIgnore]
        public Type DomainEntityType { get { return typeof(TEntity); } }

        #region IDomainService Members

        /// <summary>
        /// Clears a single object from the cache
        /// </summary>
        protected void ClearItemFromCache()
        {
            ClearItemFromCache(string.Empty);
        }

        /// <summary>
        /// Clears a single object from the cache
        /// </summary>
        /// <param name="entityId"></param>
        protected void ClearItemFromCache(string entityId)
        {
            // Same key scheme as the repository services, so an HTTP service and a repository
            // service for the same TEntity share cache entries in a shared IMemoryCache.
            ClearItemFromCache<TEntity>(entityId);
        }

        /// <summary>
        /// Obtains domain data from the cache, if the cache is enabled.
        /// </summary>
        protected async System.Threading.Tasks.Task<TResult> GetResultFromCache<TResult>(uint? cacheDurationInMinutes, Func<System.Threading.Tasks.Task<TResult>> functionToCacheResult)
		{
            return await GetResultFromCache<TResult>(string.Empty, cacheDurationInMinutes, functionToCacheResult);
        }

        /// <summary>
        /// Obtains domain data from the cache, if the cache is enabled.
        /// </summary>
        /// <param name="cacheDurationInMinutes"></param>
        /// <param name="functionToCacheResult"></param>
        /// <returns></returns>
        protected async System.Threading.Tasks.Task<TResult> GetResultFromCache<TResult>(string entityId, uint? cacheDurationInMinutes, Func<System.Threading.Tasks.Task<TResult>> functionToCacheResult)
        {
            // Keyed on TEntity, so the key does not depend on TResult; for example, two list calls
            // for the same entity and an empty id share one entry.
            return await base.GetResultFromCache<TEntity, TResult>(entityId, cacheDurationInMinutes, functionToCacheResult);
        }

        #endregion
    }
}
