/*
 * Extends IUnitOfWork with per-tenant branch get-or-create, change tracking, metadata change
 * reports, Flush with optional disposal (false by default) and Dispose; the using static lets
 * members nested in Change be named unqualified.
 */
namespace PribeVio.Ignite
{
	using PribeVio.Ignite.Domain.Synchronization;
	using System.Threading.Tasks;
	using static PribeVio.Ignite.Domain.Synchronization.Change;

	public interface ISynchronizationUnitOfWork : IUnitOfWork
	{
		void Dispose();

		Task Flush(bool dispose = false);

		Task<IBranch> GetOrCreateBranch(string tenantId);

		Task ReportChangeOnMetadata(string tenantId, string entityId, dynamic entityBeforeChange);

		Task TrackChanges(Change change);

		Task TrackChanges<T>(Change change, string tenantId, string entityId, T entity) where T : DomainEntity, IAggregateRoot;
	}
}
