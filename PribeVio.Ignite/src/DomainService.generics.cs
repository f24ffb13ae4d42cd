using System;
using PribeVio.Ignite;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;

namespace PribeVio.Ignite
{
    /// <summary>
    /// A business logic service that can optionally be serialized into a state lifetime manager
    /// such as a backing form view in a multi-page forwards/backwards client application
    /// </summary>
    public abstract class DomainService<TEntity,TProjection> : DomainService<TEntity>
        where TEntity : DomainEntity, IAggregateRoot
        where TProjection : DomainEntity, IAggregateRoot
    {
        /// <summary>
        /// Constructor that accepts a unit of work object for DI.
        /// </summary>
        /// <param name="applicationOptions"></param>
        /// <param name="memoryCache"></param>
        /// <param name="unitOfWork"></param>
        public DomainService(IOptions<ApplicationOptions> applicationOptions, IMemoryCache memoryCache, IUnitOfWork unitOfWork, IInstrumentation instrumentation)
            :base(applicationOptions, memoryCache, unitOfWork, instrumentation)
        {
            // This hides the base Repository with the projection-aware repository; the base
            // constructor has already set its own single-type repository from the same unit of
            // work.
            this.Repository = unitOfWork.GetRepository<TEntity, TProjection>();
        }

        /// <summary>
        /// Constructor that accepts an IoC Managed Repository
        /// </summary>
        /// <param name="applicationOptions"></param>
        /// <param name="memoryCache"></param>
        /// <param name="repository"></param>
        /// <param name="instrumentation"></param>
        public DomainService(IOptions<ApplicationOptions> applicationOptions, IMemoryCache memoryCache, IRepository<TEntity, TProjection> repository, IInstrumentation instrumentation)
            :base(applicationOptions, memoryCache, repository, instrumentation)
        {
            // The base constructor is given this same repository as its IRepository<TEntity>, so
            // both Repository properties point at one instance.
            this.Repository = repository ?? throw new IgniteException("repository");
        }

        /// <summary>
        /// Takes the repository from the context's unit of work; the base constructors also require
        /// CurrentUser on the context.
        /// </summary>
        public DomainService(IApplicationContext applicationContext)
            : base (applicationContext)
        {
            // A null UnitOfWork on the context has already thrown in the base constructor, so it
            // is non-null here.
            this.Repository = applicationContext.UnitOfWork.GetRepository<TEntity, TProjection>();
        }

        /// <summary>
        /// Returns the type for the domain entity projection (used for send/receive data)
        /// </summary>
        [JsonIgnore]
        public Type DomainEntityProjectionType { get { return typeof(TProjection); } }

        /// <summary>
        /// Excluded from JSON so that serializing the service as form state does not try to
        /// serialize the repository.
        /// </summary>
        [JsonIgnore]
        public IRepository<TEntity, TProjection> Repository { get; private set; }
    }

    /// <summary>
    /// A service that operates on a domain entity model
    /// </summary>
    public abstract class DomainService<TEntity> : DomainService
        where TEntity : DomainEntity, IAggregateRoot
    {        
        /// <summary>
        /// Constructor for use with DI.
        /// </summary>
        /// <param name="applicationOptions"></param>
        /// <param name="memoryCache"></param>
        /// <param name="unitOfWork"></param>
        public DomainService(IOptions<ApplicationOptions> applicationOptions, IMemoryCache memoryCache, IUnitOfWork unitOfWork, IInstrumentation instrumentation)
            :base(applicationOptions, memoryCache, unitOfWork, instrumentation)
        {
            // With this constructor both UnitOfWork and Repository are set.
            this.Repository = unitOfWork.GetRepository<TEntity>();
        }

        /// <summary>
        /// Constrctor that accepts an IoC session managed repository
        /// </summary>
        /// <param name="repository"></param>
        /// <param name="applicationOptions"></param>
        /// <param name="memoryCache"></param>
        /// <param name="instrumentation"></param>
        public DomainService(IOptions<ApplicationOptions> applicationOptions, IMemoryCache memoryCache, IRepository<TEntity> repository, IInstrumentation instrumentation)
            :base(applicationOptions, memoryCache, instrumentation)
        {
            // This path does not set UnitOfWork on the base, so the UnitOfWork property stays null
            // for services built this way.
            this.Repository = repository ?? throw new IgniteException("repository");
        }

        public DomainService(IApplicationContext applicationContext)
            : base(applicationContext)
        {
            this.Repository = applicationContext.UnitOfWork.GetRepository<TEntity>();
        }

        /// <summary>
        /// Returns the type for the domain entity (used for send/receive data)
        /// </summary>
        [JsonIgnore]
        public Type DomainEntityType { get { return typeof(TEntity); } }

        /// <summary>
        /// Excluded from JSON so that serializing the service as form state does not try to
        /// serialize the repository.
        /// </summary>
        [JsonIgnore]
        public IRepository<TEntity> Repository { get; private set; }

        #region IDomainService Members

        /// <summary>
        /// Clears a single object from the cache
        /// </summary>
        protected void ClearItemFromCache()
        {
            // An empty id clears the key made only from the entity type name, for example
            // "Customer".
            ClearItemFromCache(string.Empty);
        }

        /// <summary>
        /// Clears a single object from the cache
        /// </summary>
        /// <param name="entityId"></param>
        protected void ClearItemFromCache(string entityId)
        {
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
            // Cache keys are built from TEntity, not TResult, so different result types cached for
            // the same entity and id share one key.
            return await base.GetResultFromCache<TEntity, TResult>(entityId, cacheDurationInMinutes, functionToCacheResult);
        }

        #endregion
    }
}
