/*
 * Extends the synchronization repository with per-tenant close, delete and current-directory
 * lookup.
 */
namespace PribeVio.Ignite
{
	public interface ILocalDatabaseSynchronizationRepository : ISynchronizationRepository
	{
		void CloseDatabase(string tenantId);

		void DeleteDatabase(string tenantId);

		string GetCurrentDirectory(string tenantId);
	}
}
