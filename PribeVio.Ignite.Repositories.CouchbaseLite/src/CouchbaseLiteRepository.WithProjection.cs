using Couchbase.Lite;
using Couchbase.Lite.Query;
using PribeVio.Ignite.Extensions;
using PribeVio.Ignite.Repositories.CouchbaseLite.ContractResolvers;
using PribeVio.Ignite.Repositories.CouchbaseLite.Extensions;
using PribeVio.Ignite.Security;
using PribeVio.Ignite.Sorting;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Expression = Couchbase.Lite.Query.Expression;

namespace PribeVio.Ignite.Repositories.CouchbaseLite
{
    public partial class CouchbaseLiteRepository<T, TProjection> : DocumentRepository<T, TProjection>, IDeletableDatabase where T : DomainEntity, IAggregateRoot where TProjection : DomainEntity, IAggregateRoot
    {
        private readonly CouchbaseLiteOptions _couchbaseLiteOptions;
        private readonly ILogger<CouchbaseLiteRepository<T, TProjection>> _logger;
        private DatabaseService _databaseService;

        public CouchbaseLiteRepository(IOptions<ApplicationOptions> applicationOptions, DatabaseService databaseService, IMemoryCache memoryCache, ICurrentUser currentUser, IOptions<CouchbaseLiteOptions> options, ILogger<CouchbaseLiteRepository<T, TProjection>> logger) : base(applicationOptions, memoryCache, currentUser)
        {
            if (options == null)
            {
                throw new ArgumentNullException(nameof(options));
            }

            _couchbaseLiteOptions = options.Value ?? throw new ArgumentNullException(nameof(options.Value));
            _databaseService = databaseService;

            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }
        public override async Task<T> Add(string tenantId, T entity, [CallerMemberName] string callerMethodName = "")
        {
            DateTime startAt = DateTime.UtcNow;

            if (_databaseService.Database == null)
            {
                CreateDatabase(CurrentUser.TenantId, CurrentUser.AuthenticationProviderId);
            }

            entity.Type = GetDomainEntityName();
            if (string.IsNullOrEmpty(entity.Id))
            {
                entity.Id = $"{entity.Type}::{Guid.NewGuid()}";
            }
            if (!string.IsNullOrEmpty(tenantId))
            {
                entity.TenantId = GetTenantId(tenantId);
                entity.CreatedByTenantId = GetTenantId(tenantId);
            }
            entity.CreatedBy = CurrentUser.Name;
            entity.CreatedDate = DateTime.UtcNow;
            entity.IsDeleted = false;

            IDictionary<string, object> dictionary = entity.ToCouchbaseLiteDictionary();
            if (dictionary == null || dictionary.Count == 0)
            {
                throw new IgniteException($"Empty dictionary on Couchbase Lite. {JsonConvert.SerializeObject(entity)}");
            }

            var mutableDocument = new MutableDocument(entity.Id, dictionary);
            _databaseService.Database.Save(mutableDocument);

            DateTime endAt = DateTime.UtcNow;

            await AddMinorChange(tenantId, entity.Id, entity);
            await Audit(null, entity, null, callerMethodName, startAt, endAt);

            return entity;
        }

        public override Expression<Func<TProjection, T1, TProjection>> BuildJoinExpression<T1>()
        {
            return BuildJoinExpression<T1, TProjection>();
        }

        public override System.Linq.Expressions.Expression<Func<TProjection, T1, TResult>> BuildJoinExpression<T1, TResult>()
        {
            var selectIdExpression = System.Linq.Expressions.Expression.Constant("SelectResult.Expression(Meta.ID");

            Type tProjectionType = typeof(TProjection);
            Type t1Type = typeof(T1);
            Type tResultType = typeof(TResult);

            ParameterExpression bindingsParameterOne = System.Linq.Expressions.Expression.Parameter(tProjectionType, "e");
            ParameterExpression bindingsParameterTwo = System.Linq.Expressions.Expression.Parameter(t1Type, "f");
            ParameterExpression memberParameter = tProjectionType == tResultType ? bindingsParameterOne : bindingsParameterTwo;
            var bindings = tResultType.GetProperties().Where(x => x.CanWrite && x.GetCustomAttribute<JsonPropertyAttribute>() != null).Select(x =>
            {
                return x.Name == "Id" ? System.Linq.Expressions.Expression.Bind(x, selectIdExpression) : System.Linq.Expressions.Expression.Bind(x, System.Linq.Expressions.Expression.PropertyOrField(memberParameter, x.GetCustomAttribute<JsonPropertyAttribute>().PropertyName));
            });

            var body = MemberInitExpression.MemberInit(System.Linq.Expressions.Expression.New(tResultType), bindings);
            return System.Linq.Expressions.Expression.Lambda<Func<TProjection, T1, TResult>>(body, new[] { bindingsParameterOne, bindingsParameterTwo });
        }

        public override async Task<bool> CheckForDuplicates(string tenantId, string entityId, Expression<Func<T, bool>> predicate, [CallerMemberName] string callerMethodName = "")
        {
            if (_databaseService.Database == null)
            {
                CreateDatabase(CurrentUser.TenantId, CurrentUser.AuthenticationProviderId);
            }

            var expression = Expression.Property("type").EqualTo(Expression.String(GetDomainEntityName()))
                                         .And(Expression.Property("isDeleted").EqualTo(Expression.Boolean(false)))
                                         .And(Meta.ID.NotEqualTo(Expression.String(GetDocumentId(entityId))));

            if (!string.IsNullOrEmpty(tenantId))
            {
                expression = expression.And(Expression.Property("tenantId").EqualTo(Expression.String(GetTenantId(tenantId))));
            }

            if (predicate != null)
            {
                var predicateExpression = predicate.Body.ToCouchbaseLiteExpression();
                expression = expression.And(predicateExpression);
            }

            var query = QueryBuilder.Select(GetDomainEntityProperties())
                                    .From(DataSource.Database(_databaseService.Database))
                                    .Where(expression);

#if DEBUG
            _logger.LogDebug(query.Explain());
#endif

            JsonSerializerSettings jsonSerializerSettings = new JsonSerializerSettings() { ContractResolver = new IdContractResolver() };

            string queryResults = JsonConvert.SerializeObject(query.Execute());
            var domainEntities = JsonConvert.DeserializeObject<T[]>(queryResults, jsonSerializerSettings).AsEnumerable();
            return domainEntities.ToArray().Length > 0;
        }

        public void DeleteDatabase(string tenantId, string authenticationProviderId)
        {
            if (_databaseService.Database == null)
            {
                CreateDatabase(tenantId, authenticationProviderId);
            }

            string databaseLocation = _databaseService.Database.Path;

            _databaseService.Database.Delete();

            if (Directory.Exists(databaseLocation))
            {
                Directory.Delete(databaseLocation,true);
            }

            _databaseService.Database = null;    
        }

        public override async Task<bool> Exists(string tenantId, string entityId)
        {
            if (_databaseService.Database == null)
            {
                CreateDatabase(CurrentUser.TenantId, CurrentUser.AuthenticationProviderId);
            }
            var document = await GetDocument(tenantId, entityId);
            return document != null;
        }

        public override async Task<bool> Exists(string tenantId, Expression<Func<T, bool>> predicate)
        {
            var result = await Find(tenantId, predicate, callerMethodName: nameof(Exists));
            return result.Length > 0;
        }

        public override async Task<T[]> Find(string tenantId, Expression<Func<T, bool>> predicate, ISortingCriteria<T> sortingCriteria, int? pageSize = null, int? pageNumber = null, [CallerMemberName] string callerMethodName = "")
        {
            DateTime startAt = DateTime.UtcNow;

            if (_databaseService.Database == null)
            {
                CreateDatabase(CurrentUser.TenantId, CurrentUser.AuthenticationProviderId);
            }

            var expression = Expression.Property("type").EqualTo(Expression.String(GetDomainEntityName()))
                                         .And(Expression.Property("isDeleted").EqualTo(Expression.Boolean(false)));

            if (!string.IsNullOrEmpty(tenantId))
            {
                expression = expression.And(Expression.Property("tenantId").EqualTo(Expression.String(GetTenantId(tenantId))));
            }

            if (predicate != null)
            {
                var predicateExpression = predicate.Body.ToCouchbaseLiteExpression();
                expression = expression.And(predicateExpression);
            }

            IQuery query = QueryBuilder.Select(GetDomainEntityProperties())
                                       .From(DataSource.Database(_databaseService.Database))
                                       .Where(expression);

            if (sortingCriteria != null && sortingCriteria.SortingCriteriaItems != null && sortingCriteria.SortingCriteriaItems.Any())
            {
                var ordering = new List<IOrdering>();
                foreach (var sortingCriteriaItem in sortingCriteria.SortingCriteriaItems)
                {
                    var expressionProperty = sortingCriteriaItem.Expression.ToCouchbaseLiteExpression();

                    switch (sortingCriteriaItem.SortingType)
                    {
                        case SortingType.OrderByAscending:
                        case SortingType.ThenByAscending:
                            ordering.Add(Ordering.Expression(expressionProperty).Ascending());
                            break;
                        case SortingType.OrderByDescending:
                        case SortingType.ThenByDescending:
                            ordering.Add(Ordering.Expression(expressionProperty).Descending());
                            break;
                    }
                }

                if (ordering.Count > 0)
                {
                    query = ((IOrderByRouter)query).OrderBy(ordering.ToArray());
                }
            }

            if (pageNumber.HasValue && pageSize.HasValue)
            {
                //Limit The Number Of Results For The Requested Page
                query = ((ILimitRouter)query).Limit(Expression.Int(pageSize.Value), Expression.Int((pageNumber.Value - 1) * pageSize.Value));
            }

            _logger.LogDebug(query.Explain());

            var domainEntities = query.Execute().ToDomainEntity<T>();

            DateTime endAt = DateTime.UtcNow;

            await Audit(null, new { tenantId, predicate = predicate?.ToString(), sortingCriteria = sortingCriteria?.ToString(), pageSize, pageNumber }, domainEntities, callerMethodName, startAt, endAt);

            return domainEntities;
        }

        public override async Task<T> FindById(string tenantId, string entityId, [CallerMemberName] string callerMethodName = "")
        {
            DateTime startAt = DateTime.UtcNow;

            if (_databaseService.Database == null)
            {
                CreateDatabase(CurrentUser.TenantId, CurrentUser.AuthenticationProviderId);
            }

            var expression = Expression.Property("type").EqualTo(Expression.String(GetDomainEntityName()))
                                         .And(Expression.Property("isDeleted").EqualTo(Expression.Boolean(false)))
                                         .And(Meta.ID.EqualTo(Expression.String(GetDocumentId(entityId))));

            if (!string.IsNullOrEmpty(tenantId))
            {
                expression = expression.And(Expression.Property("tenantId").EqualTo(Expression.String(GetTenantId(tenantId))));
            }

            var query = QueryBuilder.Select(GetDomainEntityProperties())
                                    .From(DataSource.Database(_databaseService.Database))
                                    .Where(expression);

#if DEBUG
            _logger.LogDebug(query.Explain());
#endif

            var domainEntity = query.Execute().ToDomainEntity<T>().FirstOrDefault();

            DateTime endAt = DateTime.UtcNow;

            await Audit(null, new { tenantId, entityId }, domainEntity, callerMethodName, startAt, endAt);

            return domainEntity;
        }

        public override async Task<T[]> FindByIds<TKey>(string tenantId, string[] entityIds, Expression<Func<T, TKey>> orderBy, int? pageSize = null, int? pageNumber = null, [CallerMemberName] string callerMethodName = "")
        {
            DateTime startAt = DateTime.UtcNow;

            if (_databaseService.Database == null)
            {
                CreateDatabase(CurrentUser.TenantId, CurrentUser.AuthenticationProviderId);
            }

            var entityIdsArray = entityIds.Select(x => Expression.Value(x)).ToArray();
            var expression = Expression.Property("type").EqualTo(Expression.String(GetDomainEntityName()))
                                         .And(Expression.Property("isDeleted").EqualTo(Expression.Boolean(false)))
                                         .And(Meta.ID.In(entityIdsArray));

            if (!string.IsNullOrEmpty(tenantId))
            {
                expression = expression.And(Expression.Property("tenantId").EqualTo(Expression.String(GetTenantId(tenantId))));
            }

            IQuery query = QueryBuilder.Select(GetDomainEntityProperties())
                                    .From(DataSource.Database(_databaseService.Database))
                                    .Where(expression);

            if (orderBy != null)
            {
                query = ((IOrderByRouter)query).OrderBy(Ordering.Expression(orderBy.ToCouchbaseLiteExpression()).Ascending());
            }

            if (pageNumber.HasValue && pageSize.HasValue)
            {
                //Limit The Number Of Results For The Requested Page
                query = ((ILimitRouter)query).Limit(Expression.Int(pageSize.Value), Expression.Int((pageNumber.Value - 1) * pageSize.Value));
            }

            JsonSerializerSettings jsonSerializerSettings = new JsonSerializerSettings() { ContractResolver = new IdContractResolver() };

            var domainEntities = query.Execute().ToDomainEntity<T>();

            DateTime endAt = DateTime.UtcNow;

            await Audit(null, new { tenantId, entityIds, orderBy = orderBy?.ToString(), pageSize, pageNumber }, domainEntities, callerMethodName, startAt, endAt);

            return domainEntities;
        }

        public override async Task<T[]> FindByIds<TKey>(string tenantId, string[] entityIds, [CallerMemberName] string callerMethodName = "")
        {
            DateTime startAt = DateTime.UtcNow;

            if (_databaseService.Database == null)
            {
                CreateDatabase(CurrentUser.TenantId, CurrentUser.AuthenticationProviderId);
            }

            var entityIdsArray = entityIds.Select(x => Expression.Value(x)).ToArray();
            var expression = Expression.Property("type").EqualTo(Expression.String(GetDomainEntityName()))
                                         .And(Expression.Property("isDeleted").EqualTo(Expression.Boolean(false)))
                                         .And(Meta.ID.In(entityIdsArray));

            if (!string.IsNullOrEmpty(tenantId))
            {
                expression = expression.And(Expression.Property("tenantId").EqualTo(Expression.String(GetTenantId(tenantId))));
            }

            var query = QueryBuilder.Select(GetDomainEntityProperties())
                                    .From(DataSource.Database(_databaseService.Database))
                                    .Where(expression);

            var domainEntities = query.Execute().ToDomainEntity<T>();

            DateTime endAt = DateTime.UtcNow;

            await Audit(null, new { tenantId, entityIds }, domainEntities, callerMethodName, startAt, endAt);

            return domainEntities;
        }

        public override async Task<T[]> GetAll(string tenantId, ISortingCriteria<T> sortingCriteria, [CallerMemberName] string callerMethodName = "")
        {
            DateTime startAt = DateTime.UtcNow;

            if (_databaseService.Database == null)
            {
                CreateDatabase(CurrentUser.TenantId, CurrentUser.AuthenticationProviderId);
            }

            var expression = Expression.Property("type").EqualTo(Expression.String(GetDomainEntityName()))
                                         .And(Expression.Property("isDeleted").EqualTo(Expression.Boolean(false)));

            if (!string.IsNullOrEmpty(tenantId))
            {
                expression = expression.And(Expression.Property("tenantId").EqualTo(Expression.String(GetTenantId(tenantId))));
            }

            var query = QueryBuilder.Select(GetDomainEntityProperties())
                                    .From(DataSource.Database(_databaseService.Database))
                                    .Where(expression);

#if DEBUG
            _logger.LogDebug(query.Explain());
#endif

            var domainEntities = query.Execute().ToDomainEntity<T>();

            DateTime endAt = DateTime.UtcNow;

            await Audit(null, new { tenantId, sortingCriteria = sortingCriteria?.ToString() }, domainEntities, callerMethodName, startAt, endAt);

            return domainEntities;
        }

        public override IQueryable<TProjection> GetEmptyQueryableObject(string tenantId)
        {
            var query = Enumerable.Empty<TProjection>().AsQueryable();

            if (!string.IsNullOrEmpty(tenantId))
            {
                query = query.Where(x => x.TenantId == GetTenantId(tenantId));
            }

            return query;
        }

        public override Expression<Func<T1, TKey>> GetQueryableId<T1, TKey>()
        {
            var selectIdExpression = System.Linq.Expressions.Expression.Constant("SelectResult.Expression(Meta.ID)");

            Type t1Type = typeof(T1);

            ParameterExpression parameter = System.Linq.Expressions.Expression.Parameter(t1Type, "e");

            return System.Linq.Expressions.Expression.Lambda<Func<T1, TKey>>(selectIdExpression, new[] { parameter });
        }

        public override IQueryable<TProjection> GetQueryableObject(string tenantId)
        {
            string domainEntityName = GetDomainEntityName();
            var query = Enumerable.Empty<TProjection>().AsQueryable();
            query = query.Where(x => x.Type == domainEntityName && !x.IsDeleted);
            if (!string.IsNullOrEmpty(tenantId))
            {
                query = query.Where(x => x.TenantId == GetTenantId(tenantId));
            }

            return query;
        }

        public override async Task<TProjection[]> Project(string tenantId, Expression<Func<TProjection, bool>> predicate, ISortingCriteria<TProjection> sortingCriteria, int? pageSize = null, int? pageNumber = null, [CallerMemberName] string callerMethodName = "")
        {
            if (_databaseService.Database == null)
            {
                CreateDatabase(CurrentUser.TenantId, CurrentUser.AuthenticationProviderId);
            }

            var expression = Expression.Property("type").EqualTo(Expression.String(GetDomainEntityName()))
                                         .And(Expression.Property("isDeleted").EqualTo(Expression.Boolean(false)));

            if (!string.IsNullOrEmpty(tenantId))
            {
                expression = expression.And(Expression.Property("tenantId").EqualTo(Expression.String(GetTenantId(tenantId))));
            }

            if (predicate != null)
            {
                var predicateExpression = predicate.Body.ToCouchbaseLiteExpression();
                expression = expression.And(predicateExpression);
            }

            IQuery query = QueryBuilder.Select(GetDomainEntityProperties())
                                       .From(DataSource.Database(_databaseService.Database))
                                       .Where(expression);

            if (sortingCriteria != null && sortingCriteria.SortingCriteriaItems != null && sortingCriteria.SortingCriteriaItems.Any())
            {
                var ordering = new List<IOrdering>();
                foreach (var sortingCriteriaItem in sortingCriteria.SortingCriteriaItems)
                {
                    var expressionProperty = sortingCriteriaItem.Expression.ToCouchbaseLiteExpression();

                    switch (sortingCriteriaItem.SortingType)
                    {
                        case SortingType.OrderByAscending:
                        case SortingType.ThenByAscending:
                            ordering.Add(Ordering.Expression(expressionProperty).Ascending());
                            break;
                        case SortingType.OrderByDescending:
                        case SortingType.ThenByDescending:
                            ordering.Add(Ordering.Expression(expressionProperty).Descending());
                            break;
                    }
                }

                if (ordering.Count > 0)
                {
                    query = ((IOrderByRouter)query).OrderBy(ordering.ToArray());
                }
            }

            if (pageNumber.HasValue && pageSize.HasValue)
            {
                //Limit The Number Of Results For The Requested Page
                query = ((ILimitRouter)query).Limit(Expression.Int(pageSize.Value), Expression.Int((pageNumber.Value - 1) * pageSize.Value));
            }

            _logger.LogDebug(query.Explain());

            var domainEntities = query.Execute().ToDomainEntity<TProjection>();

            DateTime endAt = DateTime.UtcNow;

            return domainEntities;
        }

        public override async Task Remove(string tenantId, string entityId, [CallerMemberName] string callerMethodName = "")
        {
            DateTime startAt = DateTime.UtcNow;

            T entity = await FindById(tenantId, entityId);

            entity.Remove(tenantId);

            entity.ModifiedDate = DateTime.UtcNow;
            entity.ModifiedByTenantId = tenantId;

            await AddMinorChange(tenantId, entity.Id, entity);

            IDictionary<string, object> dictionary = entity.ToCouchbaseLiteDictionary();
            if (dictionary == null || dictionary.Count == 0)
            {
                throw new IgniteException($"Empty dictionary on Couchbase Lite. {JsonConvert.SerializeObject(entity)}");
            }

            var mutableDocument = new MutableDocument(entity.Id, dictionary);
            _databaseService.Database.Save(mutableDocument);

            DateTime endAt = DateTime.UtcNow;

            await Audit(entity, null, null, callerMethodName, startAt, endAt);
        }

        public override async Task Remove(string tenantId, Expression<Func<T, bool>> predicate, [CallerMemberName] string callerMethodName = "")
        {
           var result = await Find(tenantId, predicate, callerMethodName:nameof(Remove));
           foreach (var entity in result)
           {
               await Remove(tenantId, entity.Id, callerMethodName);
           }
        }

        public override async Task<TProjection[]> Union(string tenantId, ISortingCriteria<TProjection> sortingCriteria, int? pageSize = null, int? pageNumber = null, params DomainEntityQuery<TProjection>[] domainEntityQueries)
        {
            if (domainEntityQueries == null || domainEntityQueries.Length < 2)
            {
                throw new IgniteException("Array must have at least two elements.");
            }

            ConcurrentBag<TProjection> result = new ConcurrentBag<TProjection>();

            foreach (var domainEntityQuery in domainEntityQueries)
            {
                IQuery query = null;
                if (domainEntityQuery.Query != null)
                {
                    query = BuildQueryFromLinqQuery(domainEntityQuery.Query);
                }
                else
                {
                    query = BuildQuery(tenantId, domainEntityQuery.Predicate, domainEntityQuery.SortingCriteria, null, null);
                }
                _logger.LogDebug(query.Explain());

                var results = query.Execute().ToDomainEntity<TProjection>();
                foreach (var entity in results)
                {
                    result.Add(entity);
                }

                query = null;
                results = null;
            }

            var queryableResult = result.AsQueryable().Distinct();

            if (sortingCriteria != null)
            {
                queryableResult = sortingCriteria.ApplyToQuery(queryableResult);
            }

            if (pageSize.HasValue && pageSize.Value > 0)
            {
                queryableResult = queryableResult.Skip(((pageNumber ?? 1) - 1) * pageSize.Value).Take(pageSize.Value);
            }

            return queryableResult.ToArray();
        }

        public override async Task<T[]> Union(string tenantId, ISortingCriteria<T> sortingCriteria, int? pageSize = null, int? pageNumber = null, params DomainEntityQuery<T>[] domainEntityQueries)
        {
            if (domainEntityQueries == null || domainEntityQueries.Length < 2)
            {
                throw new IgniteException("Array must have at least two elements.");
            }

            var result = new ConcurrentBag<T>();

            await domainEntityQueries.AsEnumerable().ForEachAsync(domainEntityQueries.Length, async domainEntityQuery =>
            {
                var query = BuildQuery(tenantId, domainEntityQuery.Predicate, domainEntityQuery.SortingCriteria, null, null);
                _logger.LogDebug(query.Explain());

                var results = query.Execute().ToDomainEntity<T>();
                foreach (var entity in results)
                {
                    result.Add(entity);
                }
            });

            var queryableResult = result.AsQueryable().Distinct();

            if (sortingCriteria != null)
            {
                queryableResult = sortingCriteria.ApplyToQuery(queryableResult);
            }

            if (pageSize.HasValue && pageSize.Value > 0)
            {
                queryableResult = queryableResult.Skip(((pageNumber ?? 1) - 1) * pageSize.Value).Take(pageSize.Value);
            }

            return queryableResult.ToArray();
        }

        public override async Task<int> UnionCount(string tenantId, params DomainEntityQuery<T>[] domainEntityQueries)
        {
            if (domainEntityQueries == null)
            {
                throw new IgniteException("Array must have at least one element.");
            }

            var result = new ConcurrentBag<string>();


            await domainEntityQueries.AsEnumerable().ForEachAsync(domainEntityQueries.Length, async domainEntityQuery =>
            {
                var query = BuildQuery(tenantId, domainEntityQuery.Predicate, domainEntityQuery.SortingCriteria, null, null);

                _logger.LogDebug(query.Explain());

                query.Execute().ToDomainEntity<T>().Select(n => n.Id).ToList().ForEach(n => result.Add(n));
            });

            return result.Distinct().Count();
        }

        public override async Task<int> UnionCount(string tenantId, params DomainEntityQuery<TProjection>[] domainEntityQueries)
        {
            if (domainEntityQueries == null)
            {
                throw new IgniteException("Array must have at least one element.");
            }

            var result = new ConcurrentBag<string>();

            await domainEntityQueries.AsEnumerable().ForEachAsync(domainEntityQueries.Length, async domainEntityQuery =>
            {
                var query = BuildQuery(tenantId, domainEntityQuery.Predicate, domainEntityQuery.SortingCriteria, null, null);

                _logger.LogDebug(query.Explain());

                query.Execute().ToDomainEntity<T>().Select(n => n.Id).ToList().ForEach(n => result.Add(n));
            });

            return result.Distinct().Count();
        }

        public override async Task Update(string tenantId, string entityId, T entity, [CallerMemberName] string callerMethodName = "")
        {
            DateTime startAt = DateTime.UtcNow;

            if (_databaseService.Database == null)
            {
                CreateDatabase(CurrentUser.TenantId, CurrentUser.AuthenticationProviderId);
            }

            var existingEntity = await FindById(tenantId, entityId);
            entity.ModifiedDate = DateTime.UtcNow;
            entity.ModifiedByTenantId = tenantId;
            await AddMinorChange(tenantId, entity.Id, entity);

            IDictionary<string, object> dictionary = entity.ToCouchbaseLiteDictionary();
            if (dictionary == null || dictionary.Count == 0)
            {
                throw new IgniteException($"Empty dictionary on Couchbase Lite. {JsonConvert.SerializeObject(entity)}");
            }

            var mutableDocument = new MutableDocument(entity.Id, dictionary);
            _databaseService.Database.Save(mutableDocument);

            DateTime endAt = DateTime.UtcNow;

            await Audit(existingEntity, entity, null, callerMethodName, startAt, endAt);
        }

        private IQuery BuildQuery(string tenantId, System.Linq.Expressions.Expression<Func<TProjection, bool>> predicate, ISortingCriteria<TProjection> sortingCriteria, int? pageSize, int? pageNumber)
        {
            if (_databaseService.Database == null)
            {
                CreateDatabase(CurrentUser.TenantId, CurrentUser.AuthenticationProviderId);
            }
            var expression = Expression.Property("type").EqualTo(Expression.String(GetDomainEntityName()))
                                         .And(Expression.Property("isDeleted").EqualTo(Expression.Boolean(false)));

            if (!string.IsNullOrEmpty(tenantId))
            {
                expression = expression.And(Expression.Property("tenantId").EqualTo(Expression.String(GetTenantId(tenantId))));
            }

            if (predicate != null)
            {
                var predicateExpression = predicate.Body.ToCouchbaseLiteExpression();
                expression = expression.And(predicateExpression);
            }

            IQuery query = QueryBuilder.Select(GetDomainEntityProperties())
                                       .From(DataSource.Database(_databaseService.Database))
                                       .Where(expression);

            if (sortingCriteria != null && sortingCriteria.SortingCriteriaItems != null && sortingCriteria.SortingCriteriaItems.Any())
            {
                var ordering = new List<IOrdering>();
                foreach (var sortingCriteriaItem in sortingCriteria.SortingCriteriaItems)
                {
                    var expressionProperty = sortingCriteriaItem.Expression.ToCouchbaseLiteExpression();

                    switch (sortingCriteriaItem.SortingType)
                    {
                        case SortingType.OrderByAscending:
                        case SortingType.ThenByAscending:
                            ordering.Add(Ordering.Expression(expressionProperty).Ascending());
                            break;
                        case SortingType.OrderByDescending:
                        case SortingType.ThenByDescending:
                            ordering.Add(Ordering.Expression(expressionProperty).Descending());
                            break;
                    }
                }

                if (ordering.Count > 0)
                {
                    query = ((IOrderByRouter)query).OrderBy(ordering.ToArray());
                }
            }

            if (pageNumber.HasValue && pageSize.HasValue)
            {
                //Limit The Number Of Results For The Requested Page
                query = ((ILimitRouter)query).Limit(Expression.Int(pageSize.Value), Expression.Int((pageNumber.Value - 1) * pageSize.Value));
            }

            return query;
        }

        private IQuery BuildQuery(string tenantId, System.Linq.Expressions.Expression<Func<T, bool>> predicate, ISortingCriteria<T> sortingCriteria, int? pageSize, int? pageNumber)
        {
            if (_databaseService.Database == null)
            {
                CreateDatabase(CurrentUser.TenantId, CurrentUser.AuthenticationProviderId);
            }

            var expression = Expression.Property("type").EqualTo(Expression.String(GetDomainEntityName()))
                                         .And(Expression.Property("isDeleted").EqualTo(Expression.Boolean(false)));

            if (!string.IsNullOrEmpty(tenantId))
            {
                expression = expression.And(Expression.Property("tenantId").EqualTo(Expression.String(GetTenantId(tenantId))));
            }

            if (predicate != null)
            {
                var predicateExpression = predicate.Body.ToCouchbaseLiteExpression();
                expression = expression.And(predicateExpression);
            }

            IQuery query = QueryBuilder.Select(GetDomainEntityProperties())
                                       .From(DataSource.Database(_databaseService.Database))
                                       .Where(expression);

            if (sortingCriteria != null && sortingCriteria.SortingCriteriaItems != null && sortingCriteria.SortingCriteriaItems.Any())
            {
                var ordering = new List<IOrdering>();
                foreach (var sortingCriteriaItem in sortingCriteria.SortingCriteriaItems)
                {
                    var expressionProperty = sortingCriteriaItem.Expression.ToCouchbaseLiteExpression();

                    switch (sortingCriteriaItem.SortingType)
                    {
                        case SortingType.OrderByAscending:
                        case SortingType.ThenByAscending:
                            ordering.Add(Ordering.Expression(expressionProperty).Ascending());
                            break;
                        case SortingType.OrderByDescending:
                        case SortingType.ThenByDescending:
                            ordering.Add(Ordering.Expression(expressionProperty).Descending());
                            break;
                    }
                }

                if (ordering.Count > 0)
                {
                    query = ((IOrderByRouter)query).OrderBy(ordering.ToArray());
                }
            }

            if (pageNumber.HasValue && pageSize.HasValue)
            {
                //Limit The Number Of Results For The Requested Page
                query = ((ILimitRouter)query).Limit(Expression.Int(pageSize.Value), Expression.Int((pageNumber.Value - 1) * pageSize.Value));
            }

            return query;
        }

        private IQuery BuildQueryFromLinqQuery(IQueryable<TProjection> queryable)
        {
            if (_databaseService.Database == null)
            {
                CreateDatabase(CurrentUser.TenantId, CurrentUser.AuthenticationProviderId);
            }

            return queryable.Expression.ToCouchbaseLiteQueryExpression(_databaseService.Database);
        }

        private void CreateDatabase(string tenantId, string authenticationProviderId)
        {
            DatabaseConfiguration config = new DatabaseConfiguration { Directory = ApplicationOptions.BaseWorkDirectory };

            var databaseName = tenantId.Replace("tenant::", "") + "_" + authenticationProviderId.Replace("auth0|", "");
            string encryptionKey = EncryptionHelper.DecryptString(_couchbaseLiteOptions.EncryptionKey);

            bool isNewDatabase = false;

            try
            {
                if (Database.Exists(databaseName, config.Directory))
                {
                    _databaseService.Database = new Database(databaseName, config);
                    if (_couchbaseLiteOptions.IsEncryptionEnabled)
                    {
                        _databaseService.Database.ChangeEncryptionKey(new EncryptionKey(encryptionKey));
                    }
                }
                else
                {
                    isNewDatabase = true;
                }
            }
            catch
            {
                isNewDatabase = true;
            }


            if (isNewDatabase)
            {
                if (_couchbaseLiteOptions.IsEncryptionEnabled)
                {
                    config.EncryptionKey = new EncryptionKey(encryptionKey);
                }
                _databaseService.Database = new Database(databaseName, config);
            }

            //Create Indexes on Database
            var databaseIndexes = _databaseService.Database.GetIndexes();
            if (databaseIndexes != null)
            {
                foreach (var couchbaseLiteIndex in CouchbaseLiteIndexManager.Indexes)
                {
                    if (!databaseIndexes.Contains(couchbaseLiteIndex.Name))
                    {
                        _databaseService.Database.CreateIndex(couchbaseLiteIndex.Name, couchbaseLiteIndex.IndexMetadata);
                    }
                }
            }
        }

        private async Task<Document> GetDocument(string tenantId, string documentId)
        {
            string fullDocumentId = GetDocumentId(documentId);
            return _databaseService.Database.GetDocument(fullDocumentId);
        }

        private ISelectResult[] GetDomainEntityProperties()
        {
            List<ISelectResultAs> selectResultAs = typeof(T).GetProperties().Where(x => x.GetCustomAttribute<JsonIgnoreAttribute>() == null && x.GetCustomAttribute<JsonPropertyAttribute>() != null && x.Name.ToLower() != nameof(DomainEntity.Id).ToLower())
                                                             .OrderBy(x => x.GetCustomAttribute<JsonPropertyAttribute>().PropertyName).Select(x => SelectResult.Property(x.GetCustomAttribute<JsonPropertyAttribute>().PropertyName)).ToList();

            selectResultAs.Add(SelectResult.Expression(Meta.ID));

            return selectResultAs.ToArray();
        }
    }
}
