using System;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Options;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;

namespace PribeVio.Ignite
{
    /// <summary>
    /// A business logic service that can optionally be serialized into a state lifetime manager
    /// such as a backing form view in a multi-page forwards/backwards client application
    /// </summary>
    public abstract class DomainService : IDomainService
    {
        /// <summary>
        /// Constructor for use with DI.
        /// </summary>
        /// <param name="applicationOptions"></param>
        /// <param name="memoryCache"></param>
        /// <param name="unitOfWork"></param>
        /// <param name="instrumentation"></param>
        public DomainService(IOptions<ApplicationOptions> applicationOptions, IMemoryCache memoryCache, IUnitOfWork unitOfWork, IInstrumentation instrumentation)
        {
            // A null options wrapper and a null Value are both rejected with the same exception.
            ApplicationOptions options = applicationOptions?.Value;

            if (options == null)
            {
                throw new IgniteException("applicationOptions");
            }

            this.ApplicationOptions = options;
            this.MemoryCache = memoryCache ?? throw new IgniteException("memoryCache");
            this.UnitOfWork = unitOfWork ?? throw new IgniteException("unitOfWork");
            this.Instrumentation = instrumentation ?? throw new IgniteException("instrumentation");
        }


        /// <summary>
        /// Used by services that reach data through something other than a unit of work; UnitOfWork
        /// stays null.
        /// </summary>
        public DomainService(IOptions<ApplicationOptions> applicationOptions, IMemoryCache memoryCache, IInstrumentation instrumentation)
        {
            ApplicationOptions options = applicationOptions?.Value;

            if (options == null)
            {
                throw new IgniteException("applicationOptions");
            }

            this.ApplicationOptions = options;
            this.MemoryCache = memoryCache ?? throw new IgniteException("memoryCache");
            this.Instrumentation = instrumentation ?? throw new IgniteException("instrumentation");
        }

        /// <summary>
        /// CurrentUser is required only on this path; the other constructors leave it null.
        /// </summary>
        public DomainService(IApplicationContext applicationContext)            
            :this (applicationContext.ApplicationOptions, applicationContext.MemoryCache, applicationContext.UnitOfWork, applicationContext.Instrumentation)
        {
            this.CurrentUser = applicationContext.CurrentUser ?? throw new IgniteException("CurrentUser");
        }

        #region IDomainService Members
        
        /// <summary>
        /// A set of cross platform properties of the application configuration in order to render at runtime.
        /// </summary>
        protected ApplicationOptions ApplicationOptions { get; private set; }

        protected ICurrentUser CurrentUser { get; private set; }

        protected IInstrumentation Instrumentation { get; private set; }

        protected IMemoryCache MemoryCache { get; private set; }

        protected IUnitOfWork UnitOfWork { get; private set; }

        /// <summary>
        /// Clears a single object from the cache
        /// </summary>
        /// <typeparam name="T"></typeparam>
        protected void ClearItemFromCache<T>()
        {
            ClearItemFromCache<T>(string.Empty);
        }

        /// <summary>
        /// Clears a single object from the cache
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="entityId"></param>
        protected void ClearItemFromCache<T>(string entityId)
        {
            // Key format is the short type name, plus "_" and the id when one is given, for
            // example "Customer_42". Types with the same name in different namespaces share keys.
            string cacheKey = typeof(T).Name ?? "";

            if (!string.IsNullOrEmpty(entityId))
            {
                cacheKey = $"{cacheKey}_{entityId}";
            }

            // Removing a key that is not present does nothing.
            MemoryCache.Remove(cacheKey);
        }

        /// <summary>
        /// Obtains domain data from the cache, if the cache is enabled.
        /// </summary>
        /// <typeparam name="TInput"></typeparam>
        /// <typeparam name="TOutput"></typeparam>
        /// <param name="cacheDurationInMinutes"></param>
        /// <param name="functionToCacheResult"></param>
        /// <returns></returns>
        protected async Task<TOutput> GetResultFromCache<TInput,TOutput>(uint? cacheDurationInMinutes, Func<Task<TOutput>> functionToCacheResult)
		{
            return await GetResultFromCache<TInput,TOutput>(string.Empty, cacheDurationInMinutes, functionToCacheResult);
        }

        /// <summary>
        /// Obtains domain data from the cache, if the cache is enabled.
        /// </summary>
        /// <typeparam name="TInput"></typeparam>
        /// <typeparam name="TOutput"></typeparam>
        /// <param name="entityId"></param>
        /// <param name="cacheDurationInMinutes"></param>
        /// <param name="functionToCacheResult"></param>
        /// <returns></returns>
        protected async Task<TOutput> GetResultFromCache<TInput,TOutput>(string entityId, uint? cacheDurationInMinutes, Func<Task<TOutput>> functionToCacheResult)
        {
            // When caching is off, the function runs on every call and cacheDurationInMinutes is
            // never read, so it may be null.
            if (!this.ApplicationOptions.MemoryCacheOptions.IsEnabled)
            {
                return await functionToCacheResult();
            }

            // The key comes from TInput, so the cached TOutput is read back under that key; a
            // value stored under the same key with a different type is not returned by
            // TryGetValue.
            string cacheKey = typeof(TInput).Name ?? "";

            if (!string.IsNullOrEmpty(entityId))
            {
                cacheKey = $"{cacheKey}_{entityId}";
            }

            TOutput cachedValue;

            // Check and fill are not atomic, so concurrent misses can each run the function, and
            // the last Set wins.
            if (!MemoryCache.TryGetValue(cacheKey, out cachedValue))
            {
                cachedValue = await functionToCacheResult();
                // Sliding expiration, so each read pushes the expiry back. With caching on, a null
                // duration throws InvalidOperationException from .Value, and the function has
                // already run.
                MemoryCacheEntryOptions cacheEntryOptions = new MemoryCacheEntryOptions().SetSlidingExpiration(TimeSpan.FromMinutes(cacheDurationInMinutes.Value));
                MemoryCache.Set(cacheKey, cachedValue, cacheEntryOptions);
            }

            // A null result is stored too, so it is served until the entry expires.
            return cachedValue;
        }

        /// <summary>
        /// if caching is enabled, this method will attempt to store the passed value in the cache.
        /// If the value already exists, it will return back the cached value rather than overwrite.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="entityId"></param>
        /// <param name="cacheDurationInMinutes"></param>
        /// <returns></returns>
        protected T SetCacheValue<T>(string entityId, uint? cacheDurationInMinutes, T value)
        {
            // With caching off, the value passes straight through and nothing is stored.
            if (!this.ApplicationOptions.MemoryCacheOptions.IsEnabled)
            {
                return value;
            }

            // The key uses the value's static type T, so it matches GetResultFromCache only when
            // TInput is the same type.
            string cacheKey = typeof(T).Name ?? "";

            if (!string.IsNullOrEmpty(entityId))
            {
                cacheKey = $"{cacheKey}_{entityId}";
            }

            T cachedValue;

            // An existing entry wins: the passed value is dropped and the cached one is returned,
            // with its expiry left as it was.
            if (!MemoryCache.TryGetValue(cacheKey, out cachedValue))
            {
                cachedValue = value;
                // With caching on, a null duration throws InvalidOperationException here.
                MemoryCacheEntryOptions cacheEntryOptions = new MemoryCacheEntryOptions().SetSlidingExpiration(TimeSpan.FromMinutes(cacheDurationInMinutes.Value));
                MemoryCache.Set(cacheKey, cachedValue, cacheEntryOptions);
            }

            return cachedValue;
        }
        #endregion
    }

}
