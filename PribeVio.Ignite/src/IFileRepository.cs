/*
 * Adds file work to the generic repository for DomainEntityFile aggregates: copying between
 * tenants, fetching new and deleted files, moving to the main folder, syncing, uploading from a
 * path, and Sas tokens whose hoursToExpire defaults to null.
 */
namespace PribeVio.Ignite
{
	using System.Threading.Tasks;

	public interface IFileRepository<T> : IRepository<T> where T : DomainEntityFile, IAggregateRoot
	{
		Task<string> CopyFile(string sourceTenantId, string targetTenantId, string documentId, string entityId);

		string GenerateReadOnlySasToken(int? hoursToExpire = null);

		string GenerateSasToken(int? hoursToExpire = null);

		Task<T> GetDeletedFile(string tenantId, string entityId);

		Task<T[]> GetDeletedFiles(string tenantId);

		Task<T> GetNewFile(string tenantId, string entityId);

		Task<T[]> GetNewFiles(string tenantId);

		Task MoveFileToMainFolder(string tenantId, string entityId);

		Task<bool> SyncFile(string tenantId, string entityId, T entity);

		Task UploadBlobFromFileSystem(string tenantId, string entityId, string filePath);
	}
}
