/*
 * Generic repository contract for aggregate-root domain entities, plus a second contract that adds
 * projection queries over TProjection. Most operations come with and without a tenantId, and list
 * queries take optional pageSize and pageNumber and ordering by a key selector or an
 * ISortingCriteria. Predicates are Expression trees, so an implementation can inspect or translate
 * them. When a caller omits callerMethodName, CallerMemberName makes the compiler fill in the
 * calling member's name.
 */
namespace PribeVio.Ignite
{
	using PribeVio.Ignite.Sorting;
	using System;
	using System.Linq;
	using System.Linq.Expressions;
	using System.Runtime.CompilerServices;
	using System.Threading.Tasks;



	public interface IRepository<TEntity> : IRepository where TEntity : DomainEntity, IAggregateRoot
	{
		Task<TEntity> Add(string tenantId, TEntity entity, [CallerMemberName] string callerMethodName = "");

		Task<TEntity> Add(TEntity entity, [CallerMemberName] string callerMethodName = "");

		Task<bool> CheckForDuplicates(string tenantId, string entityId, Expression<Func<TEntity, bool>> predicate, [CallerMemberName] string callerMethodName = "");

		Task<int> Count(string tenantId, Expression<Func<TEntity, bool>> predicate);

		Task Delete(string tenantId, string entityId);

		/// <summary>
		/// TKey appears in no parameter, so C# cannot infer it, and callers must write the type
		/// argument explicitly, as in Delete&lt;SomeType&gt;(tenantId, ids).
		/// </summary>
		Task Delete<TKey>(string tenantId, string[] entityId);

		/// <summary>
		/// There are three Exists overloads: by id within a tenant, by predicate alone, or by
		/// predicate within a tenant; a string second argument selects the id form.
		/// </summary>
		Task<bool> Exists(string tenantId, string entityId);

		Task<bool> Exists(Expression<Func<TEntity, bool>> predicate);

		Task<bool> Exists(string tenantId, Expression<Func<TEntity, bool>> predicate);

		/// <summary>
		/// Six Find overloads combine an optional tenantId with no ordering, a key-selector
		/// orderBy, or an ISortingCriteria; pageSize and pageNumber default to null.
		/// </summary>
		Task<TEntity[]> Find(Expression<Func<TEntity, bool>> predicate,
								 int? pageSize = null,
								 int? pageNumber = null,
								 [CallerMemberName] string callerMethodName = "");

		Task<TEntity[]> Find(string tenantId, Expression<Func<TEntity, bool>> predicate,
								 int? pageSize = null,
								 int? pageNumber = null,
								 [CallerMemberName] string callerMethodName = "");

		/// <summary>
		/// TKey is inferred from the orderBy lambda; a selector that returns a string makes TKey
		/// string.
		/// </summary>
		Task<TEntity[]> Find<TKey>(string tenantId, Expression<Func<TEntity, bool>> predicate,
								 Expression<Func<TEntity, TKey>> orderBy,
								 int? pageSize = null, int? pageNumber = null,
								 [CallerMemberName] string callerMethodName = "");

		Task<TEntity[]> Find<TKey>(Expression<Func<TEntity, bool>> predicate,
								 Expression<Func<TEntity, TKey>> orderBy,
								 int? pageSize = null,
								 int? pageNumber = null,
								 [CallerMemberName] string callerMethodName = "");

		Task<TEntity[]> Find(string tenantId, Expression<Func<TEntity, bool>> predicate,
								  ISortingCriteria<TEntity> sortingCriteria,
								  int? pageSize = null,
								  int? pageNumber = null,
								  [CallerMemberName] string callerMethodName = "");

		Task<TEntity[]> Find(Expression<Func<TEntity, bool>> predicate,
								 ISortingCriteria<TEntity> sortingCriteria,
								 int? pageSize = null,
								 int? pageNumber = null,
								 [CallerMemberName] string callerMethodName = "");

		/// <summary>
		/// Looks up one entity by tenant and id; FileDomainService calls this with the file name as
		/// the id.
		/// </summary>
		Task<TEntity> FindById(string tenantId, string entityId, [CallerMemberName] string callerMethodName = "");

		/// <summary>
		/// FindByIds has an ordered, paged form and a plain one; in the plain form TKey appears in
		/// no parameter, so it must be given explicitly.
		/// </summary>
		Task<TEntity[]> FindByIds<TKey>(string tenantId, string[] entityIds, Expression<Func<TEntity, TKey>> orderBy, int? pageSize = null, int? pageNumber = null, [CallerMemberName] string callerMethodName = "");

		Task<TEntity[]> FindByIds<TKey>(string tenantId, string[] entityIds, [CallerMemberName] string callerMethodName = "");

		/// <summary>
		/// Six GetAll overloads cover with or without tenantId, unordered, ordered by key selector,
		/// or ordered by ISortingCriteria; none takes paging parameters.
		/// </summary>
		Task<TEntity[]> GetAll(string tenantId, [CallerMemberName] string callerMethodName = "");

		Task<TEntity[]> GetAll([CallerMemberName] string callerMethodName = "");

		Task<TEntity[]> GetAll<TKey>(Expression<Func<TEntity, TKey>> orderBy, [CallerMemberName] string callerMethodName = "");

		Task<TEntity[]> GetAll(ISortingCriteria<TEntity> sortingCriteria, [CallerMemberName] string callerMethodName = "");

		Task<TEntity[]> GetAll<TKey>(string tenantId, Expression<Func<TEntity, TKey>> orderBy, [CallerMemberName] string callerMethodName = "");

		Task<TEntity[]> GetAll(string tenantId, ISortingCriteria<TEntity> sortingCriteria, [CallerMemberName] string callerMethodName = "");

		Task<ulong> GetNextIncrement(string incrementName, ulong initalValue = 1);

		/// <summary>
		/// The parameters argument is a params array, so Query(q) with no further arguments passes
		/// an empty array.
		/// </summary>
		Task<TEntity[]> Query(string query, params object[] parameters);

		Task Remove(string tenantId, Expression<Func<TEntity, bool>> predicate, [CallerMemberName] string callerMethodName = "");

		Task Remove(string tenantId, string entityId, [CallerMemberName] string callerMethodName = "");

		/// <summary>
		/// The queries come as a params array after pageSize and pageNumber, so listing queries
		/// positionally first requires supplying those two, e.g. null, null, or naming the
		/// domainEntityQueries argument.
		/// </summary>
		Task<TEntity[]> Union(string tenantId, ISortingCriteria<TEntity> sortingCriteria, int? pageSize = null, int? pageNumber = null, params DomainEntityQuery<TEntity>[] domainEntityQueries);

		Task<int> UnionCount(string tenantId, params DomainEntityQuery<TEntity>[] domainEntityQueries);

		Task Update(string tenantId, string entityId, TEntity entity, [CallerMemberName] string callerMethodName = "");
	}

	/// <summary>
	/// Adds projection members; both TEntity and TProjection must be DomainEntity aggregate roots.
	/// </summary>
	public interface IRepository<TEntity, TProjection> : IRepository<TEntity> where TEntity : DomainEntity, IAggregateRoot
	                                                                           where TProjection : DomainEntity, IAggregateRoot
	{
		Expression<Func<TProjection, T1, TProjection>> BuildJoinExpression<T1>();

		Expression<Func<TProjection, T1, TResult>> BuildJoinExpression<T1, TResult>();

		IQueryable<TProjection> GetEmptyQueryableObject(string tenantId);

		/// <summary>
		/// There are no parameters, so both T1 and TKey must be given explicitly.
		/// </summary>
		Expression<Func<T1, TKey>> GetQueryableId<T1, TKey>();

		IQueryable<TProjection> GetQueryableObject(string tenantId);

		/// <summary>
		/// The six Project overloads mirror the Find overloads but filter, order and return
		/// TProjection instead of TEntity.
		/// </summary>
		Task<TProjection[]> Project(Expression<Func<TProjection, bool>> predicate,
								 int? pageSize = null,
								 int? pageNumber = null,
								 [CallerMemberName] string callerMethodName = "");

		Task<TProjection[]> Project(string tenantId, Expression<Func<TProjection, bool>> predicate,
								 int? pageSize = null,
								 int? pageNumber = null,
								 [CallerMemberName] string callerMethodName = "");

		Task<TProjection[]> Project<TKey>(string tenantId, Expression<Func<TProjection, bool>> predicate,
								 Expression<Func<TProjection, TKey>> orderBy,
								 int? pageSize = null, int? pageNumber = null,
								 [CallerMemberName] string callerMethodName = "");

		Task<TProjection[]> Project<TKey>(Expression<Func<TProjection, bool>> predicate,
								 Expression<Func<TProjection, TKey>> orderBy,
								 int? pageSize = null,
								 int? pageNumber = null,
								 [CallerMemberName] string callerMethodName = "");

		Task<TProjection[]> Project(string tenantId, Expression<Func<TProjection, bool>> predicate,
								  ISortingCriteria<TProjection> sortingCriteria,
								  int? pageSize = null,
								  int? pageNumber = null,
								  [CallerMemberName] string callerMethodName = "");

		Task<TProjection[]> Project(Expression<Func<TProjection, bool>> predicate,
								 ISortingCriteria<TProjection> sortingCriteria,
								 int? pageSize = null,
								 int? pageNumber = null,
								 [CallerMemberName] string callerMethodName = "");

		/// <summary>
		/// Takes TProjection queries and overloads the TEntity Union and UnionCount inherited from
		/// the base contract.
		/// </summary>
		Task<TProjection[]> Union(string tenantId, ISortingCriteria<TProjection> sortingCriteria, int? pageSize = null, int? pageNumber = null, params DomainEntityQuery<TProjection>[] domainEntityQueries);

		Task<int> UnionCount(string tenantId, params DomainEntityQuery<TProjection>[] domainEntityQueries);
	}
}
