/*
 * Supplies a Repository<T> whose overridden data operations all throw NotImplementedException. It
 * serves places that need a repository object for some entity type but must not read or write
 * through it. Only the constructor does work, passing options, memory cache and current user to
 * the base Repository<T>. Members the base defines and this class doesn't override keep their base
 * behaviour.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Domain.Files;
using PribeVio.Ignite.Messaging;
using PribeVio.Ignite.Sorting;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.Jobs;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace PribeVio.TESSALink.Domain
{
	/// <summary>
	/// T must be both a DomainEntity and an IAggregateRoot.
	/// </summary>
	public class DummyRepository<T> : Repository<T>
		where T : DomainEntity, IAggregateRoot
	{
		/// <summary>
		/// Adds nothing of its own; the three services go straight to the base constructor.
		/// </summary>
		public DummyRepository(IOptions<ApplicationOptions> applicationOptions, IMemoryCache memoryCache, ICurrentUser currentUser) : base(applicationOptions, memoryCache, currentUser)
		{
		}

		/// <summary>
		/// None of these overrides is async, so the exception is thrown at the call itself, before
		/// any Task exists, rather than when the caller awaits. The caller-name default is never
		/// read.
		/// </summary>
		public override Task<T> Add(string tenantId, T entity, [CallerMemberName] string callerMethodName = "")
		{
			throw new NotImplementedException();
		}

		public override Task<bool> CheckForDuplicates(string tenantId, string entityId, Expression<Func<T, bool>> predicate, [CallerMemberName] string callerMethodName = "")
		{
			throw new NotImplementedException();
		}

		public override Task<int> Count(string tenantId, Expression<Func<T, bool>> predicate)
		{
			throw new NotImplementedException();
		}

		public override Task Delete(string tenantId, string entityId)
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// Whatever TKey a caller picks, and however many ids the array holds, the call throws the
		/// same way; the FindByIds overloads behave alike.
		/// </summary>
		public override Task Delete<TKey>(string tenantId, string[] entityId)
		{
			throw new NotImplementedException();
		}

		public override Task<bool> Exists(string tenantId, string entityId)
		{
			throw new NotImplementedException();
		}

		public override Task<bool> Exists(string tenantId, Expression<Func<T, bool>> predicate)
		{
			throw new NotImplementedException();
		}

		public override Task<T[]> Find(string tenantId, Expression<Func<T, bool>> predicate, ISortingCriteria<T> sortingCriteria, int? pageSize = null, int? pageNumber = null, [CallerMemberName] string callerMethodName = "")
		{
			throw new NotImplementedException();
		}

		public override Task<T> FindById(string tenantId, string entityId, [CallerMemberName] string callerMethodName = "")
		{
			throw new NotImplementedException();
		}

		public override Task<T[]> FindByIds<TKey>(string tenantId, string[] entityIds, Expression<Func<T, TKey>> orderBy, int? pageSize = null, int? pageNumber = null, [CallerMemberName] string callerMethodName = "")
		{
			throw new NotImplementedException();
		}

		public override Task<T[]> FindByIds<TKey>(string tenantId, string[] entityIds, [CallerMemberName] string callerMethodName = "")
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// No increment is ever produced here, whatever the name or initial value passed.
		/// </summary>
		public override Task<ulong> GetNextIncrement(string incrementName, ulong initalValue = 1)
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// Throws before looking at the query text or parameters, so an empty string, a null string
		/// or no parameters make no difference.
		/// </summary>
		public override Task<T[]> Query(string query, params object[] parameters)
		{
			throw new NotImplementedException();
		}

		public override Task Remove(string tenantId, string entityId, [CallerMemberName] string callerMethodName = "")
		{
			throw new NotImplementedException();
		}

		public override Task Remove(string tenantId, Expression<Func<T, bool>> predicate, [CallerMemberName] string callerMethodName = "")
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// Union and UnionCount throw for any number of queries, zero included, and regardless of
		/// sorting or paging values.
		/// </summary>
		public override Task<T[]> Union(string tenantId, ISortingCriteria<T> sortingCriteria, int? pageSize = null, int? pageNumber = null, params DomainEntityQuery<T>[] domainEntityQueries)
		{
			throw new NotImplementedException();
		}

		public override Task<int> UnionCount(string tenantId, params DomainEntityQuery<T>[] domainEntityQueries)
		{
			throw new NotImplementedException();
		}

		public override Task Update(string tenantId, string entityId, T entity, [CallerMemberName] string callerMethodName = "")
		{
			throw new NotImplementedException();
		}
	}
}
