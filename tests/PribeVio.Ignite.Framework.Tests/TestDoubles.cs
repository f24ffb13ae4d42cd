/*
 * Test doubles for the framework's base types: a current user with fixed defaults, a unit of work
 * whose repositories a test sets, and a repository that keeps entities in a ConcurrentDictionary.
 * Every MemoryRepository method that takes a tenantId ignores it, so all tenants see the same
 * items. Predicates are compiled and run over all stored values, and the sorting, ordering and
 * paging arguments are not applied. Query likewise ignores its query text and parameters and
 * returns every item.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Options;
using PribeVio.Ignite.Sorting;

namespace PribeVio.Ignite.Framework.Tests
{
    /// <summary>
    /// The signed-in user the repositories and services read.
    /// </summary>
    public class TestCurrentUser : ICurrentUser
    {
        public string AuthenticationProviderId { get; set; } = "auth0|tester";

        public string AccessToken { get; set; } = "token";

        public string Email { get; set; } = "tester@example.com";

        public bool IsGovUser { get; set; }

        public bool IsAdmin { get; set; }

        public string Name { get; set; } = "Tester";

        public string[] Scopes { get; set; } = new string[0];

        public string TenantId { get; set; } = "tenant::1";

        /// <summary>
        /// Matching is exact membership, and Scopes is empty by default, so every scope check is
        /// false until a test sets it.
        /// </summary>
        public bool HasScope(string scope) => Scopes.Contains(scope);
    }

    /// <summary>
    /// A unit of work holding the repositories a test hands it.
    /// </summary>
    public class TestUnitOfWork : UnitOfWork
    {
        public TestUnitOfWork(IOptions<ApplicationOptions> applicationOptions) : base(applicationOptions)
        {
        }

        public override IHttpRepository AuthenticationRepository => null;

        /// <summary>
        /// Complete does nothing, because the doubles store entities as soon as Add or Update is
        /// called.
        /// </summary>
        public override void Complete()
        {
        }

        /// <summary>
        /// Entries are keyed by typeof(T), so a second call for the same T replaces the first.
        /// Repositories that derive from Repository also get this unit of work as their back
        /// reference.
        /// </summary>
        public TestUnitOfWork With<T>(object repository)
        {
            Repositories[typeof(T)] = repository;
            if (repository is Repository registered)
            {
                registered.UnitOfWork = this;
            }
            return this;
        }
    }

    /// <summary>
    /// Keeps entities in a dictionary keyed by id; the local database's role in these tests.
    /// </summary>
    public class MemoryRepository<T> : Repository<T> where T : DomainEntity, IAggregateRoot
    {
        public MemoryRepository(IOptions<ApplicationOptions> applicationOptions)
            : base(applicationOptions, new MemoryCache(new Microsoft.Extensions.Caching.Memory.MemoryCacheOptions()), new TestCurrentUser())
        {
        }

        public ConcurrentDictionary<string, T> Items { get; } = new ConcurrentDictionary<string, T>();

        public override async Task<T> Add(string tenantId, T entity, [CallerMemberName] string callerMethodName = "")
        {
            if (string.IsNullOrEmpty(entity.Id))
            {
                // A missing id becomes the lower-cased type name followed by "::" and a new GUID;
                // for a type named Widget, that gives "widget::" plus a GUID.
                entity.Id = $"{typeof(T).Name.ToLowerInvariant()}::{Guid.NewGuid()}";
            }
            // The indexer overwrites any entry with the same id, so adding an existing id replaces
            // it.
            Items[entity.Id] = entity;
            return entity;
        }

        /// <summary>
        /// The result is true only when some match has a different id. An entity "a" that matches
        /// only itself gives false.
        /// </summary>
        public override async Task<bool> CheckForDuplicates(string tenantId, string entityId, Expression<Func<T, bool>> predicate, [CallerMemberName] string callerMethodName = "")
            => Items.Values.Where(predicate.Compile()).Any(x => x.Id != entityId);

        public override async Task<int> Count(string tenantId, Expression<Func<T, bool>> predicate) => Items.Values.Count(predicate.Compile());

        /// <summary>
        /// Delete and Remove both use TryRemove, so an id that is not stored is ignored.
        /// </summary>
        public override async Task Delete(string tenantId, string entityId) => Items.TryRemove(entityId, out _);

        public override async Task Delete<TKey>(string tenantId, string[] entityId)
        {
            foreach (string id in entityId) Items.TryRemove(id, out _);
        }

        public override async Task<bool> Exists(string tenantId, string entityId) => Items.ContainsKey(entityId);

        public override async Task<bool> Exists(string tenantId, Expression<Func<T, bool>> predicate) => Items.Values.Any(predicate.Compile());

        public override async Task<T[]> Find(string tenantId, Expression<Func<T, bool>> predicate, ISortingCriteria<T> sortingCriteria, int? pageSize = null, int? pageNumber = null, [CallerMemberName] string callerMethodName = "")
            => Items.Values.Where(predicate.Compile()).ToArray();

        /// <summary>
        /// A null id returns null up front, because a ConcurrentDictionary lookup throws on a null
        /// key.
        /// </summary>
        public override async Task<T> FindById(string tenantId, string entityId, [CallerMemberName] string callerMethodName = "")
            => entityId != null && Items.TryGetValue(entityId, out T entity) ? entity : null;

        /// <summary>
        /// Ids that are not stored are skipped, and the result follows the order of entityIds.
        /// </summary>
        public override async Task<T[]> FindByIds<TKey>(string tenantId, string[] entityIds, Expression<Func<T, TKey>> orderBy, int? pageSize = null, int? pageNumber = null, [CallerMemberName] string callerMethodName = "")
            => entityIds.Where(Items.ContainsKey).Select(x => Items[x]).ToArray();

        public override async Task<T[]> FindByIds<TKey>(string tenantId, string[] entityIds, [CallerMemberName] string callerMethodName = "")
            => entityIds.Where(Items.ContainsKey).Select(x => Items[x]).ToArray();

        /// <summary>
        /// No counter is kept: every call returns initalValue, so two calls with the default both
        /// give 1.
        /// </summary>
        public override async Task<ulong> GetNextIncrement(string incrementName, ulong initalValue = 1) => initalValue;

        public override async Task<T[]> Query(string query, params object[] parameters) => Items.Values.ToArray();

        public override async Task Remove(string tenantId, string entityId, [CallerMemberName] string callerMethodName = "") => Items.TryRemove(entityId, out _);

        public override async Task Remove(string tenantId, Expression<Func<T, bool>> predicate, [CallerMemberName] string callerMethodName = "")
        {
            foreach (T entity in Items.Values.Where(predicate.Compile()).ToArray()) Items.TryRemove(entity.Id, out _);
        }

        /// <summary>
        /// An entity matched by several queries appears once, because Distinct removes the repeats.
        /// </summary>
        public override async Task<T[]> Union(string tenantId, ISortingCriteria<T> sortingCriteria, int? pageSize = null, int? pageNumber = null, params DomainEntityQuery<T>[] domainEntityQueries)
            => domainEntityQueries.SelectMany(q => Items.Values.Where(q.Predicate.Compile())).Distinct().ToArray();

        /// <summary>
        /// The count comes from Union, so an entity matched by overlapping queries counts once.
        /// </summary>
        public override async Task<int> UnionCount(string tenantId, params DomainEntityQuery<T>[] domainEntityQueries)
            => (await Union(tenantId, null, null, null, domainEntityQueries)).Length;

        /// <summary>
        /// The entity is stored under entityId, not under entity.Id.
        /// </summary>
        public override async Task Update(string tenantId, string entityId, T entity, [CallerMemberName] string callerMethodName = "") => Items[entityId] = entity;
    }
}
