/*
 * Abstract base for repositories whose entities are stored files: subclasses implement the storage
 * work, such as copying, access tokens, new and deleted file listings, moving, syncing and
 * uploading. The one shared helper, AddFileChange, records a synchronization change for a file. It
 * relies on ApplicationOptions and UnitOfWork from the base repository, and it tracks a change
 * only when synchronization is on, T is tracked and the unit of work supports synchronization.
 */
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace PribeVio.Ignite
{
    public abstract class FileRepository<T> : Repository<T>, IFileRepository<T> where T : DomainEntityFile, IAggregateRoot
    {
        #region "Constructors"

        public FileRepository(IOptions<ApplicationOptions> applicationOptions, IMemoryCache memoryCache, ICurrentUser currentUser) : base(applicationOptions, memoryCache, currentUser) { }

        #endregion "Constructors"

        #region "IFileRepository Implementation"

        public abstract Task<string> CopyFile(string sourceTenantId, string targetTenantId, string documentId, string entityId);

        /// <summary>
        /// A null hoursToExpire leaves the expiry to each implementation.
        /// </summary>
        public abstract string GenerateReadOnlySasToken(int? hoursToExpire = null);

        public abstract string GenerateSasToken(int? hoursToExpire = null);

        public abstract Task<T> GetDeletedFile(string tenantId, string entityId);

        public abstract Task<T[]> GetDeletedFiles(string tenantId);

        public abstract Task<T> GetNewFile(string tenantId, string entityId);

        public abstract Task<T[]> GetNewFiles(string tenantId);

        public abstract Task MoveFileToMainFolder(string tenantId, string entityId);

        public abstract Task<bool> SyncFile(string tenantId, string entityId, T entity);

        public abstract Task UploadBlobFromFileSystem(string tenantId, string entityId, string filePath);

        #endregion "IFileRepository Implementation"

        #region "Utility"

        /// <summary>
        /// Builds a Change holding one FileVersion for the document and file, then hands it to the
        /// unit of work; every failed check returns without doing anything.
        /// </summary>
        protected async Task AddFileChange(string tenantId, string documentId, string fileInternalName)
        {
            if (!ApplicationOptions.IsSynchronizationEnabled)
            {
                return;
            }

            // Ignore service files

            if (fileInternalName.StartsWith("JOB__") || fileInternalName == "db.sqlite3")
            {
                return;
            }

            // The check is an exact type match, so a subclass of File or Attachment is not
            // tracked.
            var entityType = typeof(T);

            var trackedTypes = new[]
            {
                typeof(Domain.Files.File),
                typeof(Attachment)
            };

            // With T set to Attachment and a unit of work present, a change is built; with any
            // other T, nothing happens.
            if (trackedTypes.Contains(entityType) && UnitOfWork != null)
            {
                var change = Domain.Synchronization.Change.CreateNew(tenantId, new System.Collections.Generic.List<Domain.Synchronization.FileVersion>()
                {
                    Domain.Synchronization.FileVersion.CreateNew(tenantId, documentId, fileInternalName),
                });

                // If the unit of work does not implement ISynchronizationUnitOfWork, the change
                // that was built is dropped.
                if (UnitOfWork is ISynchronizationUnitOfWork unitOfWork)
                {
                    // The last argument passes the parameter type's default value.
                    await unitOfWork.TrackChanges<T>(change, tenantId, fileInternalName, default);
                }
            }
        }

        #endregion "Utility"
    }
}
