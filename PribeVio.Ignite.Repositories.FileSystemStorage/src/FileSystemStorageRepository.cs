/*
 * Stores per-tenant file contents on local disk under ApplicationOptions.BaseWorkDirectory, where
 * each tenant folder holds the main files plus "_new" and "_deleted" subfolders. Add, Update and
 * CopyFile write into "_new" and record a file change; MoveFileToMainFolder later promotes a
 * staged or soft-deleted copy into the main folder, and Remove soft-deletes main files into
 * "_deleted". Lookups try "_new" before the main folder, and the path helpers retry with the
 * upper-cased name when the exact name is missing. Each caller-supplied tenant or entity name is
 * joined through CombineWithinDirectory, which rejects names that resolve outside their folder,
 * and folders are created whenever a path is computed.
 */
using PribeVio.Ignite.DataReplication;
using PribeVio.Ignite.Domain.Files;
using PribeVio.Ignite.Repositories;
using PribeVio.Ignite.Sorting;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using File = System.IO.File;

namespace PribeVio.Ignite.Repositories.FileSystemStorage
{
    public partial class FileSystemStorageRepository<T> : FileRepository<T>, IFileReplicationRepository<T> where T : DomainEntityFile, IAggregateRoot, new()
    {
        public FileSystemStorageRepository( IOptions<ApplicationOptions> applicationOptions, IMemoryCache memoryCache, ICurrentUser currentUser)
            : base(applicationOptions, memoryCache, currentUser)
        {
        }

        public async override Task<T> Add(string tenantId, T entity,[System.Runtime.CompilerServices.CallerMemberName] string callerMethodName = "")
        {
            // The entity is staged under entity.Id, and "Add" is passed as the caller name.
            await Update(tenantId, entity.Id, entity, "Add");
            return entity;
        }

        public async override Task<string> CopyFile(string sourceTenantId, string targetTenantId, string documentId, string entityId)
        {
            // Only the segment after the first dot is kept, so "a.tar.gz" gives "tar", and a name
            // with no dot gives an empty extension, leaving the new id ending in a bare ".".
            string ext = entityId.Contains(".") ? entityId.Split('.')[1] : string.Empty;
            string newEntityId = $"{Guid.NewGuid().ToString()}." + ext;

            // The source is looked up in "_new" first, then in the main folder.
            var sourceFile = GetNewFileFullName(sourceTenantId, entityId);
            if (!File.Exists(sourceFile))
            {
                sourceFile = GetFileFullName(sourceTenantId, entityId);
                if (!File.Exists(sourceFile))
                {
                    throw new IgniteNotFoundException($"File {entityId} was not found for tenant {sourceTenantId}.");
                }
            }

            // The copy always lands in the target tenant's "_new" folder under a fresh Guid name,
            // so it waits for promotion like any other write.
            var targetFile = GetNewFileFullName(targetTenantId, newEntityId);
            System.IO.File.Copy(sourceFile, targetFile);
            // The change is recorded against documentId using the generated file name, not the
            // source entityId.
            await AddFileChange(targetTenantId, documentId, Path.GetFileName(targetFile));

            return await Task.FromResult(newEntityId);
        }

        public async override Task<bool> Exists(string tenantId, string entityId)
        {
            // Only "_new" and the main folder are checked, so a file that exists only in
            // "_deleted" reports false.
            string fileFullName = GetNewFileFullName(tenantId, entityId);
            if (!File.Exists(fileFullName))
            {
                fileFullName = GetFileFullName(tenantId, entityId);
                if (!File.Exists(fileFullName))
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
            else
            {
                return true;
            }
        }

        public async override Task<T> FindById(string tenantId, string entityId, [System.Runtime.CompilerServices.CallerMemberName] string callerMethodName = "")
        {
            string fileFullName = GetNewFileFullName(tenantId, entityId);
            if (!File.Exists(fileFullName))
            {
                fileFullName = GetFileFullName(tenantId, entityId);
                if (!File.Exists(fileFullName))
                {
                    return null;
                }
            }
            
            var file = new T();
            file.Contents = File.ReadAllBytes(fileFullName);
            // Id is set to the requested entityId even when only the upper-cased file name matched
            // on disk.
            file.Id = entityId;
            file.TenantId = tenantId;
            
            return await Task.FromResult(file);
        }

        public async override Task<T> GetDeletedFile(string tenantId, string entityId)
        {
            // Only "_deleted" is searched, with no fallback to the main folder.
            string fileFullName = GetDeletedFileFullName(tenantId, entityId);
            if (File.Exists(fileFullName))
            {
                var file = new T();
                file.Contents = File.ReadAllBytes(fileFullName);
                file.Id = entityId;
                file.TenantId = tenantId;
                return await Task.FromResult(file);
            }
            else
            {
                return null;
            }
        }

        public async override Task<T[]> GetDeletedFiles(string tenantId)
        {
            // GetDeletedDirectory creates the folder if it is missing, so a tenant with no
            // deletions gets an empty array.
            string directory = GetDeletedDirectory(tenantId);

            string[] files = Directory.GetFiles(directory);
            List<T> newFiles = new List<T>();
            foreach (var f in files)
            {
                T file = new T();
                file.Contents = File.ReadAllBytes(f);
                // The on-disk file name becomes the Id, so files found through the upper-case
                // fallback come back with upper-cased ids.
                file.Id = Path.GetFileName(f);
                file.TenantId = tenantId;
                newFiles.Add(file);
            }
            return newFiles.ToArray();
        }

        public async override Task<T> GetNewFile(string tenantId, string entityId)
        {
            string fileFullName = GetNewFileFullName(tenantId, entityId);
            if (File.Exists(fileFullName))
            {
                var file = new T();
                file.Contents = File.ReadAllBytes(fileFullName);
                file.Id = entityId;
                file.TenantId = tenantId;
                return await Task.FromResult(file);
            }
            else
            {
                return null;
            }
        }

        public async override Task<T[]> GetNewFiles(string tenantId)
        {
            // The folder is created when missing, so an empty array is returned rather than an
            // exception.
            string directory = GetNewDirectory(tenantId);

            string[] files = Directory.GetFiles(directory);
            List<T> newFiles = new List<T>();
            foreach (var f in files)
            {
                T file = new T();
                file.Contents = File.ReadAllBytes(f);
                file.Id = Path.GetFileName(f);
                file.TenantId = tenantId;
                newFiles.Add(file);
            }
            return newFiles.ToArray();
        }

        /// <summary>
        /// Promotion order matters: the main file is removed first so File.Move cannot fail on an
        /// existing target; then the "_new" file is moved in, and a soft-deleted copy is moved in
        /// only when there was no "_new" file.
        /// </summary>
        public async override Task MoveFileToMainFolder(string tenantId, string entityId)
        {
            string sourceFileFullName = GetNewFileFullName(tenantId, entityId);
            string deletedFileFullName = GetDeletedFileFullName(tenantId, entityId);
            string fileFullName = GetFileFullName(tenantId, entityId);

            //deletes any current files in the main folder
            if (File.Exists(fileFullName))
            {
                File.Delete(fileFullName);
            }

            // If neither a "_new" nor a "_deleted" copy exists, the main file has already been
            // deleted above and nothing replaces it.
            var newFile = await GetNewFile(tenantId, entityId);
            if (newFile != null)
            {
                File.Move(sourceFileFullName, fileFullName);
            }

            var deletedFile = await GetDeletedFile(tenantId, entityId);
            if (deletedFile != null && newFile == null)
            {
                // When a new copy was promoted it takes precedence and the deleted copy stays.
                File.Move(deletedFileFullName, fileFullName);
            }
        }

        public async override Task Remove(string tenantId, string entityId, [System.Runtime.CompilerServices.CallerMemberName] string callerMethodName = "")
        {
            string fileFullName = GetFileFullName(tenantId, entityId);
            string deletedFileFullName = GetDeletedFileFullName(tenantId, entityId);
            // Four cases: a main file with no deleted copy is moved into "_deleted"; a main file
            // with an existing deleted copy is deleted and the older deleted copy is kept; a lone
            // deleted copy is purged; with neither, nothing happens. "_new" is never touched.
            if (File.Exists(fileFullName))
            {
                if (File.Exists(deletedFileFullName))
                {
                    File.Delete(fileFullName);
                }
                else
                {
                    File.Move(fileFullName, deletedFileFullName);
                }
            }
            else
            {
                if (File.Exists(deletedFileFullName))
                {
                    File.Delete(deletedFileFullName);
                }
            }

            await Task.FromResult(0);
        }

        /// <summary>
        /// Writes straight into the main folder, bypassing "_new", and reports false when the
        /// write throws.
        /// </summary>
        public async override Task<bool> SyncFile(string tenantId, string entityId, T entity)
        {
            // When the exact name is missing, GetFileFullName returns the upper-cased path, so
            // syncing a brand-new "doc.pdf" writes "DOC.PDF".
            string fileFullName = GetFileFullName(tenantId, entityId);
            
            try
            {
                File.WriteAllBytes(fileFullName, entity.Contents);
            }
            catch
            {
                return false;
            }

            return true;
        }

        public async override Task Update(string tenantId, string entityId, T entity, [System.Runtime.CompilerServices.CallerMemberName] string callerMethodName = "")
        {
            string newFileFullName = GetNewFileFullName(tenantId, entityId);
            // The same upper-case fallback applies here, so a first write of "doc.pdf" is stored
            // in "_new" as "DOC.PDF", and later writes overwrite it.
            File.WriteAllBytes(newFileFullName, entity.Contents);

            string name = entityId;
            if (entity is PribeVio.Ignite.Domain.Files.File)
            {
                // Only when T is the domain File type and entityId is empty does the entity's Name
                // become the change name; otherwise entityId is used.
                name = string.IsNullOrEmpty(entityId) ? ((PribeVio.Ignite.Domain.Files.File)(object)entity).Name : entityId;
            }

            // The change is keyed by entity.Id, which may differ from the entityId parameter used
            // for the path.
            await AddFileChange(tenantId, entity.Id, name);

            await Task.FromResult(0);
        }

        private string GetDeletedDirectory(string tenantId)
        {
            string tenantDirectory = GetTenantDirectory(tenantId);
            string newDirectory = Path.Combine(tenantDirectory, "_deleted");
            if (!Directory.Exists(newDirectory))
            {
                Directory.CreateDirectory(newDirectory);
            }

            return newDirectory;
        }

        private string GetDeletedFileFullName(string tenantId, string entityId)
        {
            string directory = GetDeletedDirectory(tenantId);
            return CombineWithinDirectory(directory, entityId);
        }

        private static string CombineWithinDirectory(string directory, string name)
        {
            string combined = Path.Combine(directory, name);
            // Both sides are resolved to absolute paths with trailing separators trimmed, and an
            // empty value resolves as the current directory.
            string basePath = Path.GetFullPath(string.IsNullOrEmpty(directory) ? "." : directory)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            string fullPath = Path.GetFullPath(string.IsNullOrEmpty(combined) ? "." : combined)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);

            // The name is accepted if it resolves to the directory itself or to something below
            // it. For example, with directory "/data/007", the name "../008/x" resolves to
            // "/data/008/x" and throws. Adding the separator to the prefix stops "/data/0070" from
            // passing as a child of "/data/007". The comparison is ordinal, so it is
            // case-sensitive.
            if (!string.Equals(fullPath, basePath, StringComparison.Ordinal)
                && !fullPath.StartsWith(basePath + Path.DirectorySeparatorChar, StringComparison.Ordinal))
            {
                throw new ArgumentException($"Invalid file name {name}.", nameof(name));
            }

            return combined;
        }

        private string GetFileFullName(string tenantId, string entityId)
        {
            string tenantDirectory = GetTenantDirectory(tenantId);
            string fileFullName = CombineWithinDirectory(tenantDirectory, entityId);
            if (!File.Exists(fileFullName))
            {
                // This path is returned even when the upper-cased file does not exist either, so
                // callers writing new files use the upper-cased name.
                fileFullName = CombineWithinDirectory(tenantDirectory, entityId.ToUpperInvariant());
            }

            return fileFullName;
        }

        private string GetNewDirectory(string tenantId)
        {
            string tenantDirectory = GetTenantDirectory(tenantId);
            string newDirectory = Path.Combine(tenantDirectory, "_new");
            if (!Directory.Exists(newDirectory))
            {
                Directory.CreateDirectory(newDirectory);
            }

            return newDirectory;
        }

        private string GetNewFileFullName(string tenantId, string entityId)
        {
            string newDirectory = GetNewDirectory(tenantId);
            string newFileFullName = CombineWithinDirectory(newDirectory, entityId);
            if (!File.Exists(newFileFullName))
            {
                // Mirrors GetFileFullName inside "_new": the exact name is tried first, and the
                // upper-cased path is returned otherwise.
                newFileFullName = CombineWithinDirectory(newDirectory, entityId.ToUpperInvariant()); ;
            }

            return newFileFullName;
        }

        private string GetTenantDirectory(string tenantId)
        {
            string tenantDirectory = string.Empty;

            if (string.IsNullOrEmpty(tenantId))
            {
                // A null or empty tenantId maps to a shared "global" folder.
                tenantDirectory = Path.Combine(ApplicationOptions.BaseWorkDirectory, "global");
            }
            else
            {
                // Every "tenant::" occurrence is removed, and ids shorter than three characters
                // are left-padded with zeros, so "tenant::7" becomes "007" while "tenant::1234"
                // stays "1234".
                string tenant = tenantId.Replace("tenant::", string.Empty);
                if (tenant.Length < 3)
                {
                    tenant = tenant.PadLeft(3, '0');
                }

                // The tenant segment also goes through CombineWithinDirectory, so an id such as
                // "../x" throws ArgumentException.
                tenantDirectory = CombineWithinDirectory(ApplicationOptions.BaseWorkDirectory, tenant);
            }

            if (!Directory.Exists(tenantDirectory))
            {
                Directory.CreateDirectory(tenantDirectory);
            }

            return tenantDirectory;
        }
    }
}
