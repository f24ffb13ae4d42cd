/*
 * Stores and retrieves tenant file entities as block blobs in Azure Blob Storage, with one
 * container per tenant. Every operation resolves its blob through GetBlockBlobReference, which
 * maps the tenant id to a container name and gets the container from GetCloudBlobContainer. That
 * method creates the container if needed and can swap account credentials for a cached SAS token.
 * When an existing blob is looked up, GetBlockBlobReference tries several spellings of the name.
 * The storage account is parsed once per repository instance and shared by container access and
 * SAS creation. Add and Update upload the content, then record a file change, audit the call and
 * track an instrumentation event. Reads download into memory and build a new entity.
 */
namespace PribeVio.Ignite.Repositories.AzureBlobStorage
{
    using PribeVio.Ignite.Domain.Files;
    using PribeVio.Ignite.DataReplication;
    using PribeVio.Ignite.Extensions;
    using PribeVio.Ignite.Sorting;
    using Microsoft.Azure.Storage;
    using Microsoft.Azure.Storage.Auth;
    using Microsoft.Azure.Storage.Blob;
    using Microsoft.Azure.Storage.RetryPolicies;
    using Microsoft.Extensions.Caching.Memory;
    using Microsoft.Extensions.Configuration;
    using Microsoft.Extensions.DependencyInjection;
    using Microsoft.Extensions.Logging;
    using Microsoft.Extensions.Options;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Runtime.CompilerServices;
    using System.Threading.Tasks;
    using File = PribeVio.Ignite.Domain.Files.File;

    public partial class AzureBlobStorageRepository<TEntity> : FileRepository<TEntity>, IFileReplicationRepository<TEntity>
        where TEntity : DomainEntityFile, IAggregateRoot
    {
        /// <summary>
        /// Performs the actual transfer for UploadBlobFromFileSystem.
        /// </summary>
        private readonly IAzureBlobStorageDataMovementService _azureBlobStorageDataMovementService;
        /// <summary>
        /// Supplies the connection strings, retry settings, SAS lifetime and the switch that turns
        /// SAS access on.
        /// </summary>
        private readonly AzureBlobStorageOptions _azureBlobStorageSettings;
        private readonly IInstrumentation _instrumentation;
        private readonly ILogger<AzureBlobStorageRepository<TEntity>> _logger;
        /// <summary>
        /// Filled lazily by GetCloudStorageAccount and then reused, so the gov or standard account
        /// picked on first use stays fixed for this instance.
        /// </summary>
        private CloudStorageAccount _cloudStorageAccount;

        /// <summary>
        /// Throws ArgumentNullException for a null options wrapper, a null options value, logger,
        /// instrumentation or data movement service; the memory cache and current user go straight
        /// to the base class.
        /// </summary>
        public AzureBlobStorageRepository(
            IOptions<ApplicationOptions> applicationOptions,
            IMemoryCache memoryCache,
            ICurrentUser currentUser,
            ILogger<AzureBlobStorageRepository<TEntity>> logger,
            IOptions<AzureBlobStorageOptions> options,
            IInstrumentation instrumentation,
            IAzureBlobStorageDataMovementService azureBlobStorageDataMovementService)
            : base(applicationOptions, memoryCache, currentUser)
        {
            var provider = options ?? throw new ArgumentNullException(nameof(options));
            this._azureBlobStorageSettings = provider.Value ?? throw new ArgumentNullException(nameof(provider.Value));
            this._logger = logger ?? throw new ArgumentNullException(nameof(logger));
            this._instrumentation = instrumentation ?? throw new ArgumentNullException(nameof(instrumentation));
            this._azureBlobStorageDataMovementService = azureBlobStorageDataMovementService ?? throw new ArgumentNullException(nameof(azureBlobStorageDataMovementService));
        }

        /// <summary>
        /// The blob name is the upper-cased entity Id; a File with no Id falls back to its
        /// upper-cased Name. Returns default when that name ends up null or empty, because
        /// GetBlockBlobReference then yields null.
        /// </summary>
        public override async Task<TEntity> Add(string tenantId, TEntity entity, [CallerMemberName] string callerMethodName = "")
        {
            var entryDate = DateTime.UtcNow;

            string entityId = entity.Id?.ToUpperInvariant();
            if (entity is File file)
            {
                entityId = !string.IsNullOrEmpty(entityId) ? entityId : file.Name.ToUpperInvariant();
            }

            // Exact match is requested because the blob is being written, so no case variants are
            // probed and the upper-cased name is used as-is.
            CloudBlockBlob blockBlob = await this.GetBlockBlobReference(tenantId, entityId, true);

            if (blockBlob != null)
            {
                this._logger.LogInformation($"Uploading file '{entityId}' for tenant '{tenantId}'");
                await blockBlob.UploadFromByteArrayAsync(entity.Contents, 0, entity.Contents.Length);

                // Passes both the entity's own Id and the upper-cased blob name.
                await this.AddFileChange(tenantId, entity.Id, entityId);

                var exitDate = DateTime.UtcNow;
                await this.Audit(null, entity, null, callerMethodName, entryDate, exitDate);

                var attributes = new Dictionary<string, string>()
                    {
                        { "Tenant Id", tenantId }
                    };

                // Size is bytes divided by 1024 twice and rounded to two places, e.g. 1,572,864
                // bytes gives 1.5.
                var metrics = new Dictionary<string, double>
                    {
                        { "File Size in MB", Math.Round(entity.Contents.Length / 1024F / 1024F, 2) }
                    };

                this._instrumentation.TrackEvent("File uploaded to Azure Blob Storage", attributes, metrics);

                return entity;
            }

            return default;
        }

        /// <summary>
        /// Copies a blob to another tenant under a fresh GUID name and returns that name, or null
        /// if either blob reference could not be formed.
        /// </summary>
        public override async Task<string> CopyFile(string sourceTenantId, string targetTenantId, string documentId, string entityId)
        {
            // Keeps only the text between the first and second dot, e.g. "photo.png" gives ".png"
            // and "a.tar.gz" gives ".tar"; a name without a dot gives no extension.
            var extension = entityId.Contains(".") ? "." + entityId.Split('.')[1] : string.Empty;
            var newEntityId = $"{Guid.NewGuid().ToString()}{extension}";

            // The source lookup tolerates case differences, while the new target name is used
            // exactly.
            CloudBlockBlob sourceBlob = await this.GetBlockBlobReference(sourceTenantId, entityId);
            CloudBlockBlob targetBlob = await this.GetBlockBlobReference(targetTenantId, newEntityId, true);

            if (sourceBlob != null && targetBlob != null)
            {
                // This starts a server-side copy, which may still be pending when the new name is
                // returned.
                await targetBlob.StartCopyAsync(sourceBlob);
                await this.AddFileChange(targetTenantId, documentId, Path.GetFileName(newEntityId));

                return newEntityId;
            }

            return null;
        }

        /// <summary>
        /// Uses the tolerant lookup, so a blob found under any of the probed name spellings counts
        /// as existing.
        /// </summary>
        public override async Task<bool> Exists(string tenantId, string entityId)
        {
            CloudBlockBlob blockBlob = await this.GetBlockBlobReference(tenantId, entityId);

            return blockBlob != null && await blockBlob.ExistsAsync();
        }

        /// <summary>
        /// Returns default when the blob is absent or empty, or when anything throws. Errors are
        /// logged as a warning instead of propagating.
        /// </summary>
        public override async Task<TEntity> FindById(string tenantId, string entityId, [CallerMemberName] string callerMethodName = "")
        {
            try
            {
                var entryDate = DateTime.UtcNow;

                CloudBlockBlob blockBlob = await this.GetBlockBlobReference(tenantId, entityId);

                if (await blockBlob.ExistsAsync())
                {
                    using var stream = new MemoryStream();
                    // The if-exists condition makes the download fail if the blob vanishes after
                    // the existence check. The linear retry waits the configured number of seconds
                    // between attempts, up to the configured maximum.
                    await blockBlob.DownloadToStreamAsync(stream, AccessCondition.GenerateIfExistsCondition(), new BlobRequestOptions()
                    {
                        RetryPolicy = new LinearRetry(TimeSpan.FromSeconds(this._azureBlobStorageSettings.RetryPolicyDeltaBackOffInSecounds), this._azureBlobStorageSettings.RetryPolicyMaxAttempts)
                    }, null);

                    if (stream.Length > 0)
                    {
                        // Needs a public parameterless constructor on TEntity. The Id is set to
                        // the requested entityId, not to whichever name spelling matched.
                        var fileResult = Activator.CreateInstance<TEntity>();

                        fileResult.Contents = stream.ToArray();
                        fileResult.Id = entityId;
                        fileResult.TenantId = tenantId;

                        var exitDate = DateTime.UtcNow;
                        await this.Audit(null, new { tenantId, entityId = entityId }, fileResult, callerMethodName, entryDate, exitDate);

                        return fileResult;
                    }
                }
            }
            catch (Exception ex)
            {
                this._logger.LogWarning($"Tenant {tenantId} - File: {entityId} - Error: {ex}");
            }

            return default;
        }

        /// <summary>
        /// Downloads the same way as FindById, but without try/catch or auditing, so storage errors
        /// propagate. Ids that are empty, missing or point to zero-length blobs are skipped. The
        /// result can therefore be shorter than entityIds and keeps their order.
        /// </summary>
        public override async Task<TEntity[]> FindByIds<TKey>(string tenantId, string[] entityIds, [CallerMemberName] string callerMethodName = "")
        {
            var result = new List<TEntity>();

            foreach (var id in entityIds)
            {
                CloudBlockBlob blockBlob = await this.GetBlockBlobReference(tenantId, id);

                if (blockBlob != null && await blockBlob.ExistsAsync())
                {
                    using var stream = new MemoryStream();
                    await blockBlob.DownloadToStreamAsync(stream, AccessCondition.GenerateIfExistsCondition(), new BlobRequestOptions()
                    {
                        RetryPolicy = new LinearRetry(TimeSpan.FromSeconds(this._azureBlobStorageSettings.RetryPolicyDeltaBackOffInSecounds), this._azureBlobStorageSettings.RetryPolicyMaxAttempts)
                    }, null);

                    if (stream.Length > 0)
                    {
                        var fileResult = Activator.CreateInstance<TEntity>();

                        fileResult.Contents = stream.ToArray();
                        fileResult.Id = id;
                        fileResult.TenantId = tenantId;

                        result.Add(fileResult);
                    }
                }
            }

            return result.ToArray();
        }

        /// <summary>
        /// Returns an account SAS string limited to read permission.
        /// </summary>
        public override string GenerateReadOnlySasToken(int? hoursToExpire = null)
        {
            return this.CreateSasToken(hoursToExpire, SharedAccessAccountPermissions.Read).SASToken;
        }

        /// <summary>
        /// Returns an account SAS string with the full permission set used by CreateSasToken.
        /// </summary>
        public override string GenerateSasToken(int? hoursToExpire = null)
        {
            return this.CreateSasToken(hoursToExpire).SASToken;
        }

        /// <summary>
        /// Does nothing when the blob cannot be found; the audit is written only after an actual
        /// delete.
        /// </summary>
        public override async Task Remove(string tenantId, string entityId, [CallerMemberName] string callerMethodName = "")
        {
            var entryDate = DateTime.UtcNow;

            CloudBlockBlob blockBlob = await this.GetBlockBlobReference(tenantId, entityId);

            if (blockBlob != null && await blockBlob.ExistsAsync())
            {
                await blockBlob.DeleteAsync();

                var exitDate = DateTime.UtcNow;
                await this.Audit(new { tenantId, entityId = entityId }, null, null, callerMethodName, entryDate, exitDate);
            }
        }

        /// <summary>
        /// Writes under the exact name with no file-change record, audit or event. Contents take
        /// priority over ContentStream. If both are null nothing is uploaded, yet the method still
        /// returns true. It returns false only when entityId is null or empty.
        /// </summary>
        public override async Task<bool> SyncFile(string tenantId, string entityId, TEntity entity)
        {
            CloudBlockBlob blockBlob = await this.GetBlockBlobReference(tenantId, entityId, true);

            if (blockBlob != null)
            {
                this._logger.LogInformation($"Uploading file '{entityId}' for tenant '{tenantId}'");

                if (entity.Contents != null)
                {
                    await blockBlob.UploadFromByteArrayAsync(entity.Contents, 0, entity.Contents.Length);
                }
                else if (entity.ContentStream != null)
                {
                    await blockBlob.UploadFromStreamAsync(entity.ContentStream);
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// The blob is written under the entityId argument, but the file-change name is derived
        /// from the entity's Id or Name as in Add, so the two can differ.
        /// </summary>
        public override async Task Update(string tenantId, string entityId, TEntity entity, [CallerMemberName] string callerMethodName = "")
        {
            var entryDate = DateTime.UtcNow;

            CloudBlockBlob blockBlob = await this.GetBlockBlobReference(tenantId, entityId, true);

            if (blockBlob != null)
            {
                this._logger.LogInformation($"Uploading file '{entityId}' for tenant '{tenantId}'");

                if (entity.Contents != null)
                {
                    await blockBlob.UploadFromByteArrayAsync(entity.Contents, 0, entity.Contents.Length);
                }
                else if (entity.ContentStream != null)
                {
                    await blockBlob.UploadFromStreamAsync(entity.ContentStream);
                }

                string fileName = entity.Id?.ToUpperInvariant();
                if (entity is File file)
                {
                    fileName = !string.IsNullOrEmpty(fileName) ? fileName : file.Name.ToUpperInvariant();
                }

                await this.AddFileChange(tenantId, entity.Id, fileName);

                var exitDate = DateTime.UtcNow;
                await this.Audit(null, entity, null, callerMethodName, entryDate, exitDate);

                var attributes = new Dictionary<string, string>()
                    {
                        { "Tenant Id", tenantId }
                    };
                // Left empty when the content came from a stream, because its size is not known
                // here.
                var metrics = new Dictionary<string, double>();
                if (entity.Contents != null)
                {
                    metrics.Add("File Size in MB", Math.Round(entity.Contents.Length / 1024F / 1024F, 2));
                }

                this._instrumentation.TrackEvent("File uploaded to Azure Blob Storage", attributes, metrics);
            }
        }

        /// <summary>
        /// Does nothing when entityId is null or empty, since no blob reference is produced.
        /// </summary>
        public override async Task UploadBlobFromFileSystem(string tenantId, string entityId, string filePath)
        {
            CloudBlockBlob blockBlob = await this.GetBlockBlobReference(tenantId, entityId, true);

            if (blockBlob != null)
            {
                this._logger.LogInformation($"Uploading local file '{entityId}' for tenant '{tenantId}'");
                await this._azureBlobStorageDataMovementService.UploadBlobFromFileSystem(blockBlob, filePath);
            }
        }

        /// <summary>
        /// Without explicit permissions, the token gets add, create, delete, list, read, update and
        /// write. Without hoursToExpire, the lifetime comes from
        /// SharedAccessSignatureExpirationInHours, whose Value must then be set.
        /// </summary>
        internal StorageCredentials CreateSasToken(int? hoursToExpire = null, SharedAccessAccountPermissions? permissions = null)
        {
            var policy = new SharedAccessAccountPolicy
            {
                Permissions = (permissions.HasValue && permissions.HasValue) ? permissions.Value : SharedAccessAccountPermissions.Add
                | SharedAccessAccountPermissions.Create | SharedAccessAccountPermissions.Delete | SharedAccessAccountPermissions.List
                | SharedAccessAccountPermissions.Read | SharedAccessAccountPermissions.Update
                | SharedAccessAccountPermissions.Write,
                Services = SharedAccessAccountServices.Blob | SharedAccessAccountServices.File,
                ResourceTypes = SharedAccessAccountResourceTypes.Container | SharedAccessAccountResourceTypes.Object,
                SharedAccessExpiryTime = DateTime.UtcNow.AddHours((hoursToExpire.HasValue && hoursToExpire.HasValue) ? hoursToExpire.Value : this._azureBlobStorageSettings.SharedAccessSignatureExpirationInHours.Value),
                Protocols = SharedAccessProtocol.HttpsOrHttp,
                SharedAccessStartTime = DateTime.UtcNow.AddMinutes(-1)
            };

            CloudStorageAccount storageAccount = this.GetCloudStorageAccount();
            string sasToken = storageAccount.GetSharedAccessSignature(policy);

            // Wraps the token as credentials so GetCloudBlobContainer can build a container client
            // from it; callers wanting the string read SASToken.
            return new StorageCredentials(sasToken);
        }

        /// <summary>
        /// Returns null for an empty entityId. Otherwise the returned reference may point to a blob
        /// that does not exist, since only lookups with isExactMatch false check existence.
        /// </summary>
        internal async Task<CloudBlockBlob> GetBlockBlobReference(string tenantId, string entityId, bool isExactMatch = false)
        {
            if (string.IsNullOrEmpty(entityId))
            {
                return null;
            }

            string blobContainerName = string.Empty;

            // An empty tenant maps to "global", and "region::acme" maps to "acme"; any text after
            // the first "::" is the container name.
            if (string.IsNullOrEmpty(tenantId))
                blobContainerName = "global";
            else
                blobContainerName = tenantId.Contains("::") ? tenantId.Substring(tenantId.IndexOf("::") + 2) : tenantId;

            // Azure Blob Container minimum length is 3 characters
            if (blobContainerName.Length < 3)
            {
                // E.g. tenant "7" becomes container "007".
                blobContainerName = blobContainerName.PadLeft(3, '0');
            }

            CloudBlobContainer container = await this.GetCloudBlobContainer(blobContainerName);
            CloudBlockBlob blockBlob = container.GetBlockBlobReference(entityId.ToUpperInvariant());

            // Probes in order: upper-cased name, name as given, then its ToUpperExtension and
            // ToLowerExtension forms. The last candidate is returned even if it too is absent.
            // Each probe is a separate storage request.
            if (!isExactMatch)
            {
                if (!await blockBlob.ExistsAsync())
                {
                    blockBlob = container.GetBlockBlobReference(entityId);

                    if (!await blockBlob.ExistsAsync())
                    {
                        blockBlob = container.GetBlockBlobReference(entityId.ToUpperExtension());

                        if (!await blockBlob.ExistsAsync())
                        {
                            blockBlob = container.GetBlockBlobReference(entityId.ToLowerExtension());
                        }
                    }
                }
            }

            return blockBlob;
        }

        /// <summary>
        /// Every call issues CreateIfNotExistsAsync, so each repository operation also checks the
        /// container exists.
        /// </summary>
        internal async Task<CloudBlobContainer> GetCloudBlobContainer(string containerName)
        {
            CloudStorageAccount storageAccount = this.GetCloudStorageAccount();
            CloudBlobClient blobClient = storageAccount.CreateCloudBlobClient();
            var container = blobClient.GetContainerReference(containerName);

            if (this._azureBlobStorageSettings.UseSharedAccessSignature)
            {
                // The key is per storage account rather than per tenant, so one cached token
                // serves all containers of that account.
                var cacheKeyName = $"sasToken:{storageAccount.BlobEndpoint}";

                // On a miss, a full-permission token is created and cached with an absolute expiry
                // equal to the configured token lifetime, so the entry leaves the cache about when
                // its token expires.
                if (!this.MemoryCache.TryGetValue(cacheKeyName, out StorageCredentials sasToken))
                {
                    sasToken = this.CreateSasToken();

                    // Create or update item and keep it cached
                    var cacheEntryOptions = new MemoryCacheEntryOptions()
                        .SetAbsoluteExpiration(TimeSpan.FromHours(this._azureBlobStorageSettings.SharedAccessSignatureExpirationInHours.Value));

                    this.MemoryCache.Set(cacheKeyName, sasToken, cacheEntryOptions);
                }

                // Rebuilds the container from its URI with the SAS credentials, so subsequent
                // requests use the token instead of the account key.
                container = new CloudBlobContainer(container.Uri, sasToken);
            }

            await container.CreateIfNotExistsAsync();

            return container;
        }

        /// <summary>
        /// The gov connection string is used when the current user is a gov user; later calls
        /// return the cached account without checking the user again.
        /// </summary>
        private CloudStorageAccount GetCloudStorageAccount()
        {
            if (this._cloudStorageAccount != null)
            {
                return this._cloudStorageAccount;
            }

            if (this.CurrentUser.IsGovUser)
            {
                this._cloudStorageAccount = CloudStorageAccount.Parse(this._azureBlobStorageSettings.GovConnectionString);
            }
            else
            {
                this._cloudStorageAccount = CloudStorageAccount.Parse(this._azureBlobStorageSettings.ConnectionString);
            }

            return this._cloudStorageAccount;
        }
    }
}
