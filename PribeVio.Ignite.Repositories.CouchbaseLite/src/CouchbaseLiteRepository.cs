using System.Collections.Concurrent;
using System.Linq.Expressions;
using System.Security.Cryptography;
using Couchbase.Lite;
using Couchbase.Lite.Query;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Document = Couchbase.Lite.Document;

namespace PribeVio.Ignite.Repositories.CouchbaseLite
{
    /// <summary>
    /// A repository class for communication with Couchbase Lite databases.
    /// </summary>
    /// <typeparam name="TEntity">A <see cref="DomainEntity"/> that is also an <see cref="IAggregateRoot"/>.</typeparam>
    public class CouchbaseLiteRepository<TEntity> : CouchbaseLiteRepository<TEntity, TEntity>, IDeletableDatabase
        where TEntity : DomainEntity, IAggregateRoot
    {
        /// <summary>
        /// Creates a new instance of this class.
        /// </summary>
        /// <param name="applicationOptions">The application's configuration options.</param>
        /// <param name="databaseService">The database service.</param>
        /// <param name="memoryCache">The memory cache instance.</param>
        /// <param name="currentUser">The current user.</param>
        /// <param name="options">The CouchbaseLite options.</param>
        /// <param name="logger">The logger.</param>
        public CouchbaseLiteRepository(IOptions<ApplicationOptions> applicationOptions, DatabaseService databaseService, 
            IMemoryCache memoryCache, ICurrentUser currentUser, IOptions<CouchbaseLiteOptions> options,
            ILogger<CouchbaseLiteRepository<TEntity, TEntity>> logger) : 
            base(applicationOptions, databaseService, memoryCache, currentUser, options, logger)
        {
        }
    }
}
