using PribeVio.Ignite.Sorting;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using File = System.IO.File;

namespace PribeVio.Ignite.Repositories.FileSystemStorage
{
    /// <summary>
    /// The query side of the folder store: a tenant's files are those in its main folder and in
    /// "_new" (a pending copy wins over the main one); files in "_deleted" count as gone.
    /// </summary>
    public partial class FileSystemStorageRepository<T>
    {
        private static readonly object _incrementLock = new object();

        public override async Task<bool> CheckForDuplicates(string tenantId, string entityId, Expression<Func<T, bool>> predicate, [CallerMemberName] string callerMethodName = "")
        {
            Func<T, bool> match = predicate.Compile();

            return LoadFiles(tenantId).Any(x => !string.Equals(x.Id, entityId, StringComparison.OrdinalIgnoreCase) && match(x));
        }

        public override async Task<int> Count(string tenantId, Expression<Func<T, bool>> predicate)
        {
            IEnumerable<T> files = LoadFiles(tenantId);

            return predicate == null ? files.Count() : files.Count(predicate.Compile());
        }

        /// <summary>
        /// Deletes at once from the main, "_new" and "_deleted" folders, so nothing is left to
        /// replicate.
        /// </summary>
        public override async Task Delete(string tenantId, string entityId)
        {
            foreach (string fileFullName in new[] { GetFileFullName(tenantId, entityId), GetNewFileFullName(tenantId, entityId), GetDeletedFileFullName(tenantId, entityId) })
            {
                if (File.Exists(fileFullName))
                {
                    File.Delete(fileFullName);
                }
            }
        }

        public override async Task Delete<TKey>(string tenantId, string[] entityId)
        {
            foreach (string id in entityId ?? new string[0])
            {
                await Delete(tenantId, id);
            }
        }

        public override async Task<bool> Exists(string tenantId, Expression<Func<T, bool>> predicate)
        {
            return await Count(tenantId, predicate) > 0;
        }

        /// <summary>
        /// Page numbers start at 1.
        /// </summary>
        public override async Task<T[]> Find(string tenantId, Expression<Func<T, bool>> predicate, ISortingCriteria<T> sortingCriteria, int? pageSize = null, int? pageNumber = null, [CallerMemberName] string callerMethodName = "")
        {
            IQueryable<T> query = LoadFiles(tenantId).AsQueryable();

            if (predicate != null)
            {
                query = query.Where(predicate);
            }

            return Page(query, sortingCriteria, pageSize, pageNumber);
        }

        public override async Task<T[]> FindByIds<TKey>(string tenantId, string[] entityIds, Expression<Func<T, TKey>> orderBy, int? pageSize = null, int? pageNumber = null, [CallerMemberName] string callerMethodName = "")
        {
            T[] files = await FindByIds<TKey>(tenantId, entityIds, callerMethodName);
            ISortingCriteria<T> sortingCriteria = orderBy != null ? SortingCriteria<T>.CreateNew().AddSortingCriteriaItem(orderBy) : null;

            return Page(files.AsQueryable(), sortingCriteria, pageSize, pageNumber);
        }

        /// <summary>
        /// Ids with no file are skipped, so the result can be shorter than the ids asked for.
        /// </summary>
        public override async Task<T[]> FindByIds<TKey>(string tenantId, string[] entityIds, [CallerMemberName] string callerMethodName = "")
        {
            List<T> files = new List<T>();
            foreach (string id in entityIds ?? new string[0])
            {
                T file = await FindById(tenantId, id, callerMethodName);
                if (file != null)
                {
                    files.Add(file);
                }
            }

            return files.ToArray();
        }

        /// <summary>
        /// Local folders hold no shared access signature: the token is empty and file addresses
        /// are used as they are.
        /// </summary>
        public override string GenerateReadOnlySasToken(int? hoursToExpire = null)
        {
            return string.Empty;
        }

        public override string GenerateSasToken(int? hoursToExpire = null)
        {
            return string.Empty;
        }

        /// <summary>
        /// Counters are kept as text files in the "_increments" folder of the global folder; the
        /// first call for a name returns initalValue.
        /// </summary>
        public override async Task<ulong> GetNextIncrement(string incrementName, ulong initalValue = 1)
        {
            string directory = Path.Combine(GetTenantDirectory(null), "_increments");
            Directory.CreateDirectory(directory);
            string fileFullName = CombineWithinDirectory(directory, incrementName);

            lock (_incrementLock)
            {
                ulong next = File.Exists(fileFullName) && ulong.TryParse(File.ReadAllText(fileFullName), out ulong current) ? current + 1 : initalValue;
                File.WriteAllText(fileFullName, next.ToString());
                return next;
            }
        }

        /// <summary>
        /// A folder of files has no query language; use Find with a predicate.
        /// </summary>
        public override Task<T[]> Query(string query, params object[] parameters)
        {
            throw new NotSupportedException("File system storage does not run queries; use Find with a predicate.");
        }

        /// <summary>
        /// Removes every matching file the way Remove does for one.
        /// </summary>
        public override async Task Remove(string tenantId, Expression<Func<T, bool>> predicate, [CallerMemberName] string callerMethodName = "")
        {
            Func<T, bool> match = predicate.Compile();
            foreach (T file in LoadFiles(tenantId).Where(match).ToArray())
            {
                await Remove(tenantId, file.Id, callerMethodName);
            }
        }

        /// <summary>
        /// Files matched by any of the queries, each once, then sorted and paged.
        /// </summary>
        public override async Task<T[]> Union(string tenantId, ISortingCriteria<T> sortingCriteria, int? pageSize = null, int? pageNumber = null, params DomainEntityQuery<T>[] domainEntityQueries)
        {
            return Page(UnionQuery(tenantId, domainEntityQueries), sortingCriteria, pageSize, pageNumber);
        }

        public override async Task<int> UnionCount(string tenantId, params DomainEntityQuery<T>[] domainEntityQueries)
        {
            return UnionQuery(tenantId, domainEntityQueries).Count();
        }

        /// <summary>
        /// Copies a local file into "_new" under entityId and records it like an upload.
        /// </summary>
        public override async Task UploadBlobFromFileSystem(string tenantId, string entityId, string filePath)
        {
            string newFileFullName = GetNewFileFullName(tenantId, entityId);
            File.Copy(filePath, newFileFullName, true);

            await AddFileChange(tenantId, entityId, Path.GetFileName(newFileFullName));
        }

        private IEnumerable<T> LoadFiles(string tenantId)
        {
            Dictionary<string, string> fileFullNames = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string fileFullName in Directory.GetFiles(GetTenantDirectory(tenantId)))
            {
                fileFullNames[Path.GetFileName(fileFullName)] = fileFullName;
            }

            foreach (string fileFullName in Directory.GetFiles(GetNewDirectory(tenantId)))
            {
                fileFullNames[Path.GetFileName(fileFullName)] = fileFullName;
            }

            return fileFullNames.Select(x =>
            {
                T file = new T();
                file.Contents = File.ReadAllBytes(x.Value);
                file.Id = x.Key;
                file.TenantId = tenantId;
                return file;
            }).ToArray();
        }

        private static T[] Page(IQueryable<T> query, ISortingCriteria<T> sortingCriteria, int? pageSize, int? pageNumber)
        {
            if (sortingCriteria != null)
            {
                query = sortingCriteria.ApplyToQuery(query);
            }

            if (pageSize.HasValue && pageSize.Value > 0)
            {
                query = query.Skip((Math.Max(pageNumber ?? 1, 1) - 1) * pageSize.Value).Take(pageSize.Value);
            }

            return query.ToArray();
        }

        private IQueryable<T> UnionQuery(string tenantId, DomainEntityQuery<T>[] domainEntityQueries)
        {
            IQueryable<T> files = LoadFiles(tenantId).AsQueryable();
            Dictionary<string, T> result = new Dictionary<string, T>(StringComparer.OrdinalIgnoreCase);

            foreach (DomainEntityQuery<T> domainEntityQuery in domainEntityQueries ?? new DomainEntityQuery<T>[0])
            {
                IQueryable<T> query = domainEntityQuery.Query ?? files;
                if (domainEntityQuery.Predicate != null)
                {
                    query = query.Where(domainEntityQuery.Predicate);
                }

                foreach (T file in query)
                {
                    result[file.Id] = file;
                }
            }

            return result.Values.AsQueryable();
        }
    }
}
