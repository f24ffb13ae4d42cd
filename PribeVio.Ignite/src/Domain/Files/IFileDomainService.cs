/*
 * Declares asynchronous file operations scoped by a tenant identifier: publishing content, copying
 * between tenants, reading as Base64, syncing, moving, listing new or deleted files and removing
 * them. Some members locate a file by its file name and others by an entity identifier, so callers
 * must pass the key each method asks for.
 */
using System.Threading.Tasks;

namespace PribeVio.Ignite.Domain.Files
{
    public interface IFileDomainService : IDomainService
    {
        Task<string> CopyFile(string sourceTenantId, string targetTenantId, string documentId,
            string fileName);

        Task<bool> Exists(string tenantId, string fileName);

        Task<File> GetDeletedFile(string tenantId, string entityId);

        Task<File[]> GetDeletedFiles(string tenantId);

        Task<string> GetFileBase64(string tenantId, string fileName);

        Task<File> GetFileByName(string tenantId, string fileName);

        Task<File> GetNewFile(string tenantId, string entityId);

        Task<File[]> GetNewFiles(string tenantId);

        Task MoveFileToMainFolder(string tenantId, string entityId);

        Task<string> PublishFile(string tenantId, string fileName, string fileBase64String);

        /// <summary>
        /// The three PublishFile overloads take the same contents as a Base64 string, a byte array
        /// or a stream, and each returns a string.
        /// </summary>
        Task<string> PublishFile(string tenantId, string fileName, byte[] fileContents);

        Task<string> PublishFile(string tenantId, string fileName, System.IO.Stream fileContents);

        Task Remove(string tenantId, string filename);

        Task<bool> SyncFile(string tenantId, string entityId, byte[] fileContents);
    }
}
