/*
 * Serves a tenant's files from blob storage by downloading every blob in the tenant's container
 * into memory, then filtering, sorting and paging them with LINQ to objects. LoadFiles is the
 * single source for Count, Exists, Find, CheckForDuplicates, Remove and the union queries, so each
 * of these costs a full download of the container. Pending new or deleted files never exist here,
 * so their getters return nothing and moving a file does nothing. Counters are kept as small text
 * blobs and raised with conditional writes, so concurrent callers never share a value.
 */
namespace PribeVio.Ignite.Repositories.AzureBlobStorage
{
    using PribeVio.Ignite.Sorting;
    using Microsoft.Azure.Storage;
    using Microsoft.Azure.Storage.Blob;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Runtime.CompilerServices;
    using System.Threading.Tasks;

    /// <summary>
    /// The query side of the blob store: a tenant's files are the blobs of its container. Blobs are
    /// written straight into the container, so there are no pending new or deleted files here.
    /// </summary>
    public partial class AzureBlobStorageRepository<TEntity>
    {
        public override async Task<bool> CheckForDuplicates(string tenantId, string entityId, Expression<Func<TEntity, bool>> predicate, [CallerMemberName] string callerMethodName = "")
        {
            Func<TEntity, bool> match = predicate.Compile();

            // The entity with the same id, compared ignoring case, is left out so that an entity
            // never counts as its own duplicate. The predicate must not be null, since it is
            // compiled.
            return (await this.LoadFiles(tenantId)).Any(x => !string.Equals(x.Id, entityId, StringComparison.OrdinalIgnoreCase) && match(x));
        }

        public override async Task<int> Count(string tenantId, Expression<Func<TEntity, bool>> predicate)
        {
            TEntity[] files = await this.LoadFiles(tenantId);

            // A null predicate counts every blob.
            return predicate == null ? files.Length : files.Count(predicate.Compile());
        }

        /// <summary>
        /// Deletes the blob without an audit entry; a missing blob is ignored.
        /// </summary>
        public override async Task Delete(string tenantId, string entityId)
        {
            // The reference can come back null, in which case nothing is deleted.
            CloudBlockBlob blockBlob = await this.GetBlockBlobReference(tenantId, entityId);

            if (blockBlob != null)
            {
                await blockBlob.DeleteIfExistsAsync();
            }
        }

        public override async Task Delete<TKey>(string tenantId, string[] entityId)
        {
            // Deletes one id at a time, in order; a null array deletes nothing.
            foreach (string id in entityId ?? new string[0])
            {
                await this.Delete(tenantId, id);
            }
        }

        public override async Task<bool> Exists(string tenantId, Expression<Func<TEntity, bool>> predicate)
        {
            // Built on Count, so it also downloads every blob of the tenant.
            return await this.Count(tenantId, predicate) > 0;
        }

        /// <summary>
        /// Page numbers start at 1.
        /// </summary>
        public override async Task<TEntity[]> Find(string tenantId, Expression<Func<TEntity, bool>> predicate, ISortingCriteria<TEntity> sortingCriteria, int? pageSize = null, int? pageNumber = null, [CallerMemberName] string callerMethodName = "")
        {
            // The predicate runs in memory, before sorting and paging.
            IQueryable<TEntity> query = (await this.LoadFiles(tenantId)).AsQueryable();

            if (predicate != null)
            {
                query = query.Where(predicate);
            }

            return Page(query, sortingCriteria, pageSize, pageNumber);
        }

        public override async Task<TEntity[]> FindByIds<TKey>(string tenantId, string[] entityIds, Expression<Func<TEntity, TKey>> orderBy, int? pageSize = null, int? pageNumber = null, [CallerMemberName] string callerMethodName = "")
        {
            TEntity[] files = await this.FindByIds<TKey>(tenantId, entityIds, callerMethodName);
            // A null orderBy keeps the order in which FindByIds returned the files.
            ISortingCriteria<TEntity> sortingCriteria = orderBy != null ? SortingCriteria<TEntity>.CreateNew().AddSortingCriteriaItem(orderBy) : null;

            return Page(files.AsQueryable(), sortingCriteria, pageSize, pageNumber);
        }

        public override async Task<TEntity> GetDeletedFile(string tenantId, string entityId)
        {
            // Always null, because no pending area for deleted files exists.
            return null;
        }

        public override async Task<TEntity[]> GetDeletedFiles(string tenantId)
        {
            // Always empty, for the same reason.
            return new TEntity[0];
        }

        /// <summary>
        /// New files are written straight into the container, so none is ever pending; both getters
        /// below return nothing.
        /// </summary>
        public override async Task<TEntity> GetNewFile(string tenantId, string entityId)
        {
            return null;
        }

        public override async Task<TEntity[]> GetNewFiles(string tenantId)
        {
            return new TEntity[0];
        }

        /// <summary>
        /// Counters live as text blobs in the global container and are raised under the blob's
        /// ETag, so two writers never hand out the same value; the first call for a name returns
        /// initalValue.
        /// </summary>
        public override async Task<ulong> GetNextIncrement(string incrementName, ulong initalValue = 1)
        {
            // The counter blob lives in the global container under a name built from
            // incrementName, so all tenants share one counter per name.
            CloudBlockBlob blockBlob = await this.GetBlockBlobReference(null, $"_increments_{incrementName}", true);

            while (true)
            {
                ulong next;
                AccessCondition accessCondition;

                if (await blockBlob.ExistsAsync())
                {
                    // Example: the blob holds "41", so 42 is prepared, and the write below is
                    // allowed only if the blob still has the ETag seen by this download.
                    string current = await blockBlob.DownloadTextAsync();
                    // The blob must hold a plain unsigned number; any other text makes Parse throw
                    // and ends the loop.
                    next = ulong.Parse(current) + 1;
                    // The ETag is taken after the download, so it matches exactly the text that
                    // was parsed.
                    accessCondition = AccessCondition.GenerateIfMatchCondition(blockBlob.Properties.ETag);
                }
                else
                {
                    next = initalValue;
                    // For a new counter, the write succeeds only if no one created the blob in the
                    // meantime. The first value handed out is initalValue itself, not initalValue
                    // plus one.
                    accessCondition = AccessCondition.GenerateIfNotExistsCondition();
                }

                // A 409 or 412 status means the condition failed because another writer won, so
                // the loop reads again. Any other storage error propagates.
                try
                {
                    await blockBlob.UploadTextAsync(next.ToString(), null, accessCondition, null, null);
                    // Returns only after a conditional write succeeded, so every caller gets a
                    // value that no other caller got.
                    return next;
                }
                catch (StorageException exception) when (exception.RequestInformation?.HttpStatusCode == 409 || exception.RequestInformation?.HttpStatusCode == 412)
                {
                    // Another writer got there first: read the new value and try again.
                }
            }
        }

        /// <summary>
        /// Blobs sit in the container itself, never in a pending area, so there is nothing to move.
        /// </summary>
        public override async Task MoveFileToMainFolder(string tenantId, string entityId)
        {
            await Task.CompletedTask;
        }

        /// <summary>
        /// Blob storage has no query language; use Find with a predicate.
        /// </summary>
        public override Task<TEntity[]> Query(string query, params object[] parameters)
        {
            throw new NotSupportedException("Azure Blob Storage does not run queries; use Find with a predicate.");
        }

        public override async Task Remove(string tenantId, Expression<Func<TEntity, bool>> predicate, [CallerMemberName] string callerMethodName = "")
        {
            Func<TEntity, bool> match = predicate.Compile();
            // Matches are copied into an array before anything is removed, and each one goes
            // through the id-based Remove overload with the caller's name. The predicate must not
            // be null.
            foreach (TEntity file in (await this.LoadFiles(tenantId)).Where(match).ToArray())
            {
                await this.Remove(tenantId, file.Id, callerMethodName);
            }
        }

        /// <summary>
        /// Blobs matched by any of the queries, each once, then sorted and paged.
        /// </summary>
        public override async Task<TEntity[]> Union(string tenantId, ISortingCriteria<TEntity> sortingCriteria, int? pageSize = null, int? pageNumber = null, params DomainEntityQuery<TEntity>[] domainEntityQueries)
        {
            return Page(await this.UnionQuery(tenantId, domainEntityQueries), sortingCriteria, pageSize, pageNumber);
        }

        public override async Task<int> UnionCount(string tenantId, params DomainEntityQuery<TEntity>[] domainEntityQueries)
        {
            // Counts distinct ids across all the queries, not the sum of their matches.
            return (await this.UnionQuery(tenantId, domainEntityQueries)).Count();
        }

        private static TEntity[] Page(IQueryable<TEntity> query, ISortingCriteria<TEntity> sortingCriteria, int? pageSize, int? pageNumber)
        {
            // Sorting comes first, so that paging picks from the ordered sequence.
            if (sortingCriteria != null)
            {
                query = sortingCriteria.ApplyToQuery(query);
            }

            // Without a positive pageSize, everything is returned and pageNumber is ignored.
            if (pageSize.HasValue && pageSize.Value > 0)
            {
                // A null pageNumber, or one below 1, counts as page 1. Example: pageSize 10 and
                // pageNumber 3 skip 20 items and take 10.
                query = query.Skip((Math.Max(pageNumber ?? 1, 1) - 1) * pageSize.Value).Take(pageSize.Value);
            }

            return query.ToArray();
        }

        /// <summary>
        /// Downloads every blob of the tenant's container; the container is the one the tenant's
        /// blob references resolve to.
        /// </summary>
        private async Task<TEntity[]> LoadFiles(string tenantId)
        {
            // A reference named "_" is resolved only to reach its container; that blob itself need
            // not exist.
            CloudBlobContainer container = (await this.GetBlockBlobReference(tenantId, "_", true)).Container;
            var result = new List<TEntity>();
            BlobContinuationToken continuationToken = null;

            do
            {
                // Flat listing also returns blobs in virtual folders, each with its full name. No
                // prefix filter is applied.
                BlobResultSegment segment = await container.ListBlobsSegmentedAsync(null, true, BlobListingDetails.None, null, continuationToken, null, null);
                // The token is null after the last segment, which ends the loop.
                continuationToken = segment.ContinuationToken;

                // Only block blobs are loaded; any other blob type in the container is skipped.
                foreach (CloudBlockBlob blockBlob in segment.Results.OfType<CloudBlockBlob>())
                {
                    // Each blob is downloaded whole into memory before its entity is built.
                    using var stream = new MemoryStream();
                    await blockBlob.DownloadToStreamAsync(stream);

                    // TEntity needs a public parameterless constructor. Id is the blob name, and
                    // TenantId is the caller's argument rather than anything read from the blob.
                    var file = Activator.CreateInstance<TEntity>();
                    file.Contents = stream.ToArray();
                    file.Id = blockBlob.Name;
                    file.TenantId = tenantId;
                    result.Add(file);
                }
            }
            while (continuationToken != null);

            return result.ToArray();
        }

        private async Task<IQueryable<TEntity>> UnionQuery(string tenantId, DomainEntityQuery<TEntity>[] domainEntityQueries)
        {
            // The blobs are downloaded once and shared by every query that brings no query of its
            // own.
            IQueryable<TEntity> files = (await this.LoadFiles(tenantId)).AsQueryable();
            // Keyed by id ignoring case, so a blob matched by several queries appears once; a
            // later match replaces an earlier one.
            var result = new Dictionary<string, TEntity>(StringComparer.OrdinalIgnoreCase);

            foreach (DomainEntityQuery<TEntity> domainEntityQuery in domainEntityQueries ?? new DomainEntityQuery<TEntity>[0])
            {
                // A query's own Query, when set, replaces the downloaded blobs as its source. Its
                // Predicate then narrows whichever source is used.
                IQueryable<TEntity> query = domainEntityQuery.Query ?? files;
                if (domainEntityQuery.Predicate != null)
                {
                    query = query.Where(domainEntityQuery.Predicate);
                }

                foreach (TEntity file in query)
                {
                    result[file.Id] = file;
                }
            }

            // The values come back in no defined order; Page sorts them only when sorting criteria
            // are given.
            return result.Values.AsQueryable();
        }
    }
}
