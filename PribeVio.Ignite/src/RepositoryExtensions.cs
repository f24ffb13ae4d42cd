namespace PribeVio.Ignite
{
	using System.Runtime.CompilerServices;
	using System.Threading.Tasks;

	/// <summary>
	/// Calls on a repository that need no type argument.
	/// </summary>
	public static class RepositoryExtensions
	{
		/// <summary>
		/// The entities with the given ids (of the tenant, or of any tenant when tenantId is null or
		/// empty). The key type of IRepository.FindByIds plays no part in the lookup, so callers may
		/// leave it out here.
		/// </summary>
		public static Task<TEntity[]> FindByIds<TEntity>(this IRepository<TEntity> repository, string tenantId, string[] entityIds, [CallerMemberName] string callerMethodName = "")
			where TEntity : DomainEntity, IAggregateRoot
		{
			return repository.FindByIds<string>(tenantId, entityIds, callerMethodName);
		}
	}
}
