using PribeVio.Ignite.Extensions;
using PribeVio.Ignite.Sorting;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace PribeVio.Ignite
{
    /// <summary>
    /// This class and its implementing classes represent the repository design pattern and 
    /// serves as the abstraction of an entity's data access operations.
    /// </summary>
    /// <typeparam name="TEntity">The type of entity being repositorized.</typeparam>
    /// <typeparam name="TProjection">The type of entity being used as a projection of <typeparamref name="TEntity"/>.</typeparam>
    public abstract class Repository<TEntity, TProjection> : Repository<TEntity>, IRepository<TEntity, TProjection>
    where TEntity : DomainEntity, IAggregateRoot
    where TProjection : DomainEntity, IAggregateRoot
    {
        /// <inheritdoc/>
        public Repository(IOptions<ApplicationOptions> applicationOptions, IMemoryCache memoryCache, ICurrentUser currentUser) : base(applicationOptions, memoryCache, currentUser) { }

        /// <inheritdoc/>
        public async Task<TProjection[]> Project(Expression<Func<TProjection, Boolean>> predicate, int? pageSize = null, int? pageNumber = null, [CallerMemberName] string callerMethodName = "")
        {
            // Passes an empty string as the tenant identifier, whereas the other tenant-less
            // overloads pass null; implementations receive whichever value is given.
            return await Project(string.Empty, predicate, pageSize, pageNumber, callerMethodName);
        }

        /// <inheritdoc/>
        public async Task<TProjection[]> Project<TKey>(string tenantId, Expression<Func<TProjection, bool>> predicate, Expression<Func<TProjection, TKey>> orderBy, int? pageSize = null, int? pageNumber = null, [CallerMemberName] string callerMethodName = "")
        {
            // Wraps the single orderBy key in a one-item sorting criteria so every ordered
            // projection goes through the abstract Project.
            var sortingCriteria = SortingCriteria<TProjection>.CreateNew();
            sortingCriteria.AddSortingCriteriaItem(orderBy);

            return await Project(tenantId, predicate, sortingCriteria, pageSize, pageNumber, callerMethodName);
        }

        /// <inheritdoc/>
        public async Task<TProjection[]> Project(string tenantId, Expression<Func<TProjection, Boolean>> predicate, int? pageSize = null, int? pageNumber = null, [CallerMemberName] string callerMethodName = "")
        {
            // A null sorting criteria is forwarded, leaving any ordering to the implementation.
            return await Project(tenantId, predicate, null, pageSize, pageNumber, callerMethodName);
        }

        /// <inheritdoc/>
        public async Task<TProjection[]> Project<TKey>(Expression<Func<TProjection, bool>> predicate, Expression<Func<TProjection, TKey>> orderBy, int? pageSize = null, int? pageNumber = null, [CallerMemberName] string callerMethodName = "")
        {
            // Forwards null as the tenant identifier, unlike the predicate-only overload, which
            // forwards an empty string.
            return await Project(null, predicate, orderBy, pageSize, pageNumber, callerMethodName);
        }

        /// <inheritdoc/>
        public async Task<TProjection[]> Project(Expression<Func<TProjection, bool>> predicate, ISortingCriteria<TProjection> sortingCriteria, int? pageSize = null, int? pageNumber = null, [CallerMemberName] string callerMethodName = "")
        {
            return await Project(null, predicate, sortingCriteria, pageSize, pageNumber, callerMethodName);
        }

        #region Abstract

        /// <inheritdoc/>
        /// <memberof>Abstract</memberof>
        public abstract Expression<Func<TProjection, T1, TProjection>> BuildJoinExpression<T1>();

        /// <inheritdoc/>
        /// <memberof>Abstract</memberof>
        public abstract Expression<Func<TProjection, T1, TResult>> BuildJoinExpression<T1, TResult>();

        /// <inheritdoc/>
        /// <memberof>Abstract</memberof>
        public abstract IQueryable<TProjection> GetEmptyQueryableObject(string tenantId);

        /// <inheritdoc/>
        /// <memberof>Abstract</memberof>
        public abstract Expression<Func<T1, TKey>> GetQueryableId<T1, TKey>();

        /// <inheritdoc/>
        /// <memberof>Abstract</memberof>
        public abstract IQueryable<TProjection> GetQueryableObject(string tenantId);

        /// <inheritdoc/>
        /// <memberof>Abstract</memberof>
        public abstract Task<TProjection[]> Project(string tenantId, Expression<Func<TProjection, Boolean>> predicate, ISortingCriteria<TProjection> sortingCriteria, int? pageSize = null, int? pageNumber = null, [CallerMemberName] string callerMethodName = "");

        /// <inheritdoc/>
        /// <memberof>Abstract</memberof>
        public abstract Task<TProjection[]> Union(string tenantId, ISortingCriteria<TProjection> sortingCriteria, int? pageSize = null, int? pageNumber = null, params DomainEntityQuery<TProjection>[] domainEntityQueries);

        /// <inheritdoc/>
        /// <memberof>Abstract</memberof>
        public abstract Task<int> UnionCount(string tenantId, params DomainEntityQuery<TProjection>[] domainEntityQueries);

        #endregion Abstract
    }

    /// <summary>
    /// This class and its implementing classes represent the repository design pattern and 
    /// serves as the abstraction of an entity's data access operations.
    /// </summary>
    /// <typeparam name="TEntity">The type of entity being repositorized.</typeparam>
    public abstract class Repository<TEntity> : Repository, IRepository<TEntity>
    where TEntity : DomainEntity, IAggregateRoot
    {
        /// <inheritdoc/>
        public Repository(IOptions<ApplicationOptions> applicationOptions, IMemoryCache memoryCache, ICurrentUser currentUser)
        {
            DomainEntityType = typeof(TEntity);

            // A missing options wrapper and a wrapper whose Value is null both throw, so
            // ApplicationOptions is never null afterwards. With several nulls, the exception names
            // the first of options, currentUser and memoryCache.
            ApplicationOptions = applicationOptions?.Value ?? throw new IgniteException(nameof(applicationOptions));
            CurrentUser = currentUser ?? throw new IgniteException(nameof(currentUser));
            MemoryCache = memoryCache ?? throw new IgniteException(nameof(memoryCache));
        }

        /// <summary>
        /// Gets the application's configuration options.
        /// </summary>
        public ApplicationOptions ApplicationOptions { get; private set; }

        /// <summary>
        /// Gets the current user.
        /// </summary>
        public ICurrentUser CurrentUser { get; private set; }

        /// <summary>
        /// Gets the type of entity being repositorized.
        /// </summary>
        public Type DomainEntityType { get; private set; }

        /// <summary>
        /// Gets the object that stores all processed data.
        /// </summary>
        public IMemoryCache MemoryCache { get; private set; }

        /// <inheritdoc/>
        public async Task<TEntity> Add(TEntity entity, [CallerMemberName] string callerMethodName = "")
        {
            // The abstract Add always receives the fixed name "Add" rather than callerMethodName.
            // The entity passed in is returned, not the result of that call.
            await Add(null, entity, nameof(Add));

            return entity;
        }

        /// <inheritdoc/>
        public async Task<bool> Exists(string entityId)
        {
            return await Exists(null, entityId);
        }

        /// <inheritdoc/>
        public async Task<bool> Exists(Expression<Func<TEntity, Boolean>> predicate)
        {
            return await Exists(null, predicate);
        }

        /// <inheritdoc/>
        public async Task<TEntity[]> Find(Expression<Func<TEntity, Boolean>> predicate, int? pageSize = null, int? pageNumber = null, [CallerMemberName] string callerMethodName = "")
        {
            // Empty string, not null, as the tenant identifier, matching the predicate-only
            // Project.
            return await Find(string.Empty, predicate, pageSize, pageNumber, callerMethodName);
        }

        /// <inheritdoc/>
        public async Task<TEntity[]> Find<TKey>(string tenantId, Expression<Func<TEntity, bool>> predicate, Expression<Func<TEntity, TKey>> orderBy, int? pageSize = null, int? pageNumber = null, [CallerMemberName] string callerMethodName = "")
        {
            // Wraps the single orderBy key in a one-item sorting criteria for the abstract Find.
            var sortingCriteria = SortingCriteria<TEntity>.CreateNew();
            sortingCriteria.AddSortingCriteriaItem(orderBy);

            return await Find(tenantId, predicate, sortingCriteria, pageSize, pageNumber, callerMethodName);
        }

        /// <inheritdoc/>
        public async Task<TEntity[]> Find(string tenantId, Expression<Func<TEntity, Boolean>> predicate, int? pageSize = null, int? pageNumber = null, [CallerMemberName] string callerMethodName = "")
        {
            return await Find(tenantId, predicate, null, pageSize, pageNumber, callerMethodName);
        }

        /// <inheritdoc/>
        public async Task<TEntity[]> Find<TKey>(Expression<Func<TEntity, bool>> predicate, Expression<Func<TEntity, TKey>> orderBy, int? pageSize = null, int? pageNumber = null, [CallerMemberName] string callerMethodName = "")
        {
            return await Find(null, predicate, orderBy, pageSize, pageNumber, callerMethodName);
        }

        /// <inheritdoc/>
        public async Task<TEntity[]> Find(Expression<Func<TEntity, Boolean>> predicate, ISortingCriteria<TEntity> sortingCriteria, int? pageSize = null, int? pageNumber = null, [CallerMemberName] string callerMethodName = "")
        {
            return await Find(null, predicate, sortingCriteria, pageSize, pageNumber, callerMethodName);
        }

        /// <inheritdoc/>
        public async Task<TEntity[]> GetAll([CallerMemberName] string callerMethodName = "")
        {
            // Empty string, not null, as the tenant identifier, like the predicate-only Find.
            return await GetAll(string.Empty, callerMethodName);
        }

        /// <inheritdoc/>
        public async Task<TEntity[]> GetAll(string tenantId, [CallerMemberName] string callerMethodName = "")
        {
            // A null predicate with no sorting and no paging; this resolves to the Find overload
            // taking page size and page number.
            return await Find(tenantId, null, null, null, callerMethodName);
        }

        /// <inheritdoc/>
        public async Task<TEntity[]> GetAll<TKey>(string tenantId, Expression<Func<TEntity, TKey>> orderBy, [CallerMemberName] string callerMethodName = "")
        {
            // Resolves to Find<TKey>, so orderBy becomes a one-item sorting criteria.
            return await Find(tenantId, null, orderBy, null, null, callerMethodName);
        }

        /// <inheritdoc/>
        public virtual async Task<TEntity[]> GetAll(string tenantId, ISortingCriteria<TEntity> sortingCriteria, [CallerMemberName] string callerMethodName = "")
        {
            return await Find(tenantId, null, sortingCriteria, null, null, callerMethodName);
        }

        /// <inheritdoc/>
        public async Task<TEntity[]> GetAll<TKey>(Expression<Func<TEntity, TKey>> orderBy, [CallerMemberName] string callerMethodName = "")
        {
            return await GetAll(null, orderBy, callerMethodName);
        }

        /// <inheritdoc/>
        public async Task<TEntity[]> GetAll(ISortingCriteria<TEntity> sortingCriteria, [CallerMemberName] string callerMethodName = "")
        {
            return await GetAll(null, sortingCriteria, callerMethodName);
        }

        /// <inheritdoc/>
        public async Task Remove(string entityId, [CallerMemberName] string callerMethodName = "")
        {
            // Like Add, the abstract Remove always receives the name "Remove" instead of
            // callerMethodName.
            await Remove(null, entityId, nameof(Remove));
        }

        /// <inheritdoc/>
        public async Task Update(string entityId, TEntity entity, [CallerMemberName] string callerMethodName = "")
        {
            // The abstract Update always receives the name "Update" instead of callerMethodName.
            await Update(null, entityId, entity, nameof(Update));
        }

        #region Methods

        /// <summary>
        /// Returns the name of <see cref="DomainEntityType"/>.
        /// </summary>
        /// <returns>Returns the name of <see cref="DomainEntityType"/>.</returns>
        protected internal string GetDomainEntityName()
        {
            return GetDomainEntityName(DomainEntityType);
        }

        /// <summary>
        /// Returns the name of <paramref name="domainEntityType"/>.
        /// </summary>
        /// <param name="domainEntityType">The domain entity type.</param>
        /// <returns>Returns the name of <paramref name="domainEntityType"/>.</returns>
        protected internal string GetDomainEntityName(Type domainEntityType)
        {
            // domainEntityType must not be null. A type deriving directly from DomainEntity is
            // named after itself. A deeper type is named after its immediate base only, so a
            // projection subclassing an entity gets that entity's name.
            if (domainEntityType.BaseType == typeof(DomainEntity))
            {
                // Every occurrence of "Projection" is removed, not only a trailing one.
                return domainEntityType.Name.ToCamelCaseInvariant().Replace("Projection", string.Empty);
            }
            else
            {
                return domainEntityType.BaseType.Name.ToCamelCaseInvariant().Replace("Projection", string.Empty);
            }
        }

        /// <summary>
        /// Tracks major changes, if any, to cross-reference and synchronize with participating parties.
        /// </summary>
        /// <param name="tenantId">The tenant indentifier.</param>
        /// <param name="entityId">The entity identifier.</param>
        /// <param name="entity">The entity.</param>
        /// <returns>Returns a <see cref="Task"/> decoration.</returns>
        protected async Task AddMajorChange(string tenantId, string entityId, TEntity entity)
        {
            // Returns before AddChange, so nothing is versioned while synchronization is off.
            if (ApplicationOptions.IsSynchronizationEnabled == false) return;

            // Bumps only the major version.
            await AddChange(tenantId, entityId, entity, true, false);
        }

        /// <summary>
        /// Tracks minor changes, if any, to cross-reference and synchronize with participating parties.
        /// </summary>
        /// <param name="tenantId">The tenant indentifier.</param>
        /// <param name="entityId">The entity identifier.</param>
        /// <param name="entity">The entity.</param>
        /// <returns>Returns a <see cref="Task"/> decoration.</returns>
        protected async Task AddMinorChange(string tenantId, string entityId, TEntity entity)
        {
            if (ApplicationOptions.IsSynchronizationEnabled == false) return;

            // Bumps only the minor version.
            await AddChange(tenantId, entityId, entity, false, true);
        }

        /// <summary>
        /// Tracks changes to cross-reference and synchonize with participating parties.
        /// </summary>
        /// <param name="tenantId">The tenant indentifier.</param>
        /// <param name="entityId">The entity identifier.</param>
        /// <param name="entity">The entity.</param>
        /// <param name="incrementMajorVersion">Increments to the next major version.</param>
        /// <param name="incrementMinorVersion">Increments to the next minor version.</param>
        /// <returns>Returns a <see cref="Task"/> decoration.</returns>
        private async Task AddChange(string tenantId, string entityId, TEntity entity, bool incrementMajorVersion, bool incrementMinorVersion)
        {
            if (ApplicationOptions.IsSynchronizationEnabled == false) return;

            var entityType = typeof(TEntity);
            // Types marked NotSynchronizableAttribute are neither versioned nor tracked.
            var isSynchronizable = entityType.GetCustomAttribute<NotSynchronizableAttribute>() == null;

            // The match is on the exact type, so a subclass of a listed type is still versioned.
            // Audit keeps its own copy of this list.
            if (new[] { typeof(Domain.Metrics.Metric), typeof(Domain.Synchronization.Change), typeof(Domain.Synchronization.Branch), typeof(Domain.Synchronization.ServerBranch), typeof(Domain.Synchronization.ClientBranch), typeof(Jobs.Job), typeof(Domain.Synchronization.DatabaseSnapshot) }.Contains(entityType) == false && isSynchronizable == true)
            {
                // The version is bumped before the document version is created, so the snapshot is
                // taken from the entity after the bump.
                if (incrementMajorVersion == true) entity.CreateNewMajorVersion();
                if (incrementMinorVersion == true) entity.CreateNewMinorVersion();

                var documentVersion = Domain.Synchronization.DocumentVersion.CreateNew(entity);
                documentVersion.AddMetadata(entity);

                var change = Domain.Synchronization.Change.CreateNew(tenantId, new List<Domain.Synchronization.DocumentVersion>() { documentVersion });

                // Stamped only after the change exists, so the entity refers to the change that
                // records it.
                entity.SetChangeId(change.Id);

                // Place change onto trackable changes of the unit of work
                if (UnitOfWork is ISynchronizationUnitOfWork synchronizationUnitOfWork)
                {
                    // If the unit of work does not implement ISynchronizationUnitOfWork, the
                    // entity keeps its bumped version and change id, but the change itself is
                    // dropped.
                    await synchronizationUnitOfWork.TrackChanges(change, tenantId, entityId, entity);
                }
            }
        }

        /// <summary>
        /// Records a metric of the operation, unless metrics are disabled or the entity type is not audited.
        /// </summary>
        /// <param name="previousValue">The previous value of the updated entity.</param>
        /// <param name="request">The request object.</param>
        /// <param name="response">The response object.</param>
        /// <param name="callerMethodName">The caller method name.</param>
        /// <param name="startDate">The start date.</param>
        /// <param name="endDate">The end date.</param>
        protected async Task Audit(object previousValue, object request, object response, string callerMethodName, DateTime startDate, DateTime endDate)
        {
            // While metrics are off, no metric is built and the metric service is never called.
            if (ApplicationOptions.IsMetricEnabled == false) return;

            var entityType = typeof(TEntity);
            // Same exclusion list as AddChange, matched on the exact type.
            // NotSynchronizableAttribute does not exempt a type from auditing.
            var notAuditedTypes = new[] { typeof(Domain.Metrics.Metric), typeof(Domain.Synchronization.Change), typeof(Domain.Synchronization.Branch), typeof(Domain.Synchronization.ServerBranch), typeof(Domain.Synchronization.ClientBranch), typeof(Jobs.Job), typeof(Domain.Synchronization.DatabaseSnapshot) };

            if (notAuditedTypes.Contains(entityType) == false)
            {
                // The metric is recorded under the current user's tenant, not the tenant the
                // operation targeted. The entity name is the CLR type name, not
                // GetDomainEntityName.
                var metric = Domain.Metrics.Metric.CreateNew(CurrentUser.TenantId, CurrentUser?.AuthenticationProviderId, entityType.Name, callerMethodName, previousValue, request, response, startDate, endDate);
                await ApplicationContext.MetricDomainService.CreateNew(CurrentUser.TenantId, metric);
            }
        }

        #endregion Methods

        #region Abstract

        /// <inheritdoc/>
        /// <memberof>Abstract</memberof>
        public abstract Task<TEntity> Add(string tenantId, TEntity entity, [CallerMemberName] string callerMethodName = "");

        /// <inheritdoc/>
        /// <memberof>Abstract</memberof>
        /// <remarks>
        /// Returns true if the query returns more than one record with matched entityId.
        /// </remarks>
        public abstract Task<bool> CheckForDuplicates(string tenantId, string entityId, Expression<Func<TEntity, bool>> predicate, [CallerMemberName] string callerMethodName = "");

        /// <inheritdoc/>
        /// <memberof>Abstract</memberof>
        public abstract Task<int> Count(string tenantId, Expression<Func<TEntity, Boolean>> predicate);

        /// <inheritdoc/>
        /// <memberof>Abstract</memberof>
        public abstract Task Delete(string tenantId, string entityId);

        /// <inheritdoc/>
        /// <memberof>Abstract</memberof>
        public abstract Task Delete<TKey>(string tenantId, string[] entityId);

        /// <inheritdoc/>
        /// <memberof>Abstract</memberof>
        public abstract Task<bool> Exists(string tenantId, string entityId);

        /// <inheritdoc/>
        /// <memberof>Abstract</memberof>
        public abstract Task<bool> Exists(string tenantId, Expression<Func<TEntity, Boolean>> predicate);

        /// <inheritdoc/>
        /// <memberof>Abstract</memberof>
        public abstract Task<TEntity[]> Find(string tenantId, Expression<Func<TEntity, Boolean>> predicate, ISortingCriteria<TEntity> sortingCriteria, int? pageSize = null, int? pageNumber = null, [CallerMemberName] string callerMethodName = "");

        /// <inheritdoc/>
        /// <memberof>Abstract</memberof>
        public abstract Task<TEntity> FindById(string tenantId, string entityId, [CallerMemberName] string callerMethodName = "");

        /// <inheritdoc/>
        /// <memberof>Abstract</memberof>
        public abstract Task<TEntity[]> FindByIds<TKey>(string tenantId, string[] entityIds, Expression<Func<TEntity, TKey>> orderBy, int? pageSize = null, int? pageNumber = null, [CallerMemberName] string callerMethodName = "");

        /// <inheritdoc/>
        /// <memberof>Abstract</memberof>
        public abstract Task<TEntity[]> FindByIds<TKey>(string tenantId, string[] entityIds, [CallerMemberName] string callerMethodName = "");

        /// <inheritdoc/>
        /// <memberof>Abstract</memberof>
        public abstract Task<ulong> GetNextIncrement(string incrementName, ulong initalValue = 1);

        /// <inheritdoc/>
        /// <memberof>Abstract</memberof>
        public abstract Task<TEntity[]> Query(string query, params object[] parameters);

        /// <inheritdoc/>
        /// <memberof>Abstract</memberof>
        public abstract Task Remove(string tenantId, string entityId, [CallerMemberName] string callerMethodName = "");

        /// <inheritdoc/>
        /// <memberof>Abstract</memberof>
        public abstract Task Remove(string tenantId, Expression<Func<TEntity, Boolean>> predicate, [CallerMemberName] string callerMethodName = "");

        /// <inheritdoc/>
        /// <memberof>Abstract</memberof>
        public abstract Task<TEntity[]> Union(string tenantId, ISortingCriteria<TEntity> sortingCriteria, int? pageSize = null, int? pageNumber = null, params DomainEntityQuery<TEntity>[] domainEntityQueries);

        /// <inheritdoc/>
        /// <memberof>Abstract</memberof>
        public abstract Task<int> UnionCount(string tenantId, params DomainEntityQuery<TEntity>[] domainEntityQueries);

        /// <inheritdoc/>
        /// <memberof>Abstract</memberof>
        public abstract Task Update(string tenantId, string entityId, TEntity entity, [CallerMemberName] string callerMethodName = "");

        #endregion Abstract
    }
}
