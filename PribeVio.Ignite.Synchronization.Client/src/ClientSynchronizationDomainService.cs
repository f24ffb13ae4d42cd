/*
 * Keeps a per-tenant local branch of changes and moves data between the local stores and a remote
 * synchronization server. Local edits are chained by AddChange (under one process-wide semaphore)
 * into a linked list of Change records running from TailChangeId through NextChangeId to
 * HeadChangeId, and ClientDiff walks that list. Push uploads files and then documents from that
 * list through a SignalR hub that StartHubConnection lazily (re)builds into the shared
 * _hubConnection field. Pull gets server changes over HTTP, either directly or by polling result
 * files. FastForwardBranch then resets the branch and downloads documents in retried batches,
 * followed by files. Synchronize drives these per branch option and closes the hub at the end,
 * while branches and the head change are cached and cleared after each write.
 */
using PribeVio.Ignite.DataReplication;
using PribeVio.Ignite.Domain;
using PribeVio.Ignite.Domain.Files;
using PribeVio.Ignite.Domain.Instrumentation;
using PribeVio.Ignite.Domain.Synchronization;
using PribeVio.Ignite.Extensions;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using File = PribeVio.Ignite.Domain.Files.File;

namespace PribeVio.Ignite.Synchronization.Client
{
    /// <summary>
    /// Client side of synchronization over ClientBranch; UnitOfWork, ApplicationOptions,
    /// Instrumentation, GetResultFromCache and ClearItemFromCache are used here from the base
    /// class, and the events below report progress to whatever UI subscribes.
    /// </summary>
    public class ClientSynchronizationDomainService : SynchronizationDomainService<ClientBranch>, IClientSynchronizationDomainService
    {
        /// <summary>
        /// Static with a count of one, so it is shared by every instance in the process: AddChange
        /// calls are serialized across all instances and tenants, not per tenant. AddChange is the
        /// only method here that takes it.
        /// </summary>
        private static readonly SemaphoreSlim _semaphoreSlim = new SemaphoreSlim(1, 1);
        private readonly ICurrentUser _currentUser;
        private readonly IFileDomainService _fileDomainService;
        private readonly IFileReplicationRepository<File> _fileReplicationRepository;
        private readonly IHttpRepository _httpRepository;
        private readonly ILocalDatabaseSynchronizationRepository _localDatabaseSynchronizationRepository;
        private readonly SynchronizationOptions _synchronizationOptions;
        private readonly ISynchronizationRepository _synchronizationRepository;
        /// <summary>
        /// The one hub connection used by every hub call in this class. StartHubConnection replaces
        /// it whenever it is null or not Connected, and CloseConnection stops it without clearing
        /// the field.
        /// </summary>
        private HubConnection _hubConnection;


        /// <summary>
        /// Event to report when sync is ready, so UI can refresh.
        /// </summary>
        public event Action DataSynchronizationReady = delegate { };

        /// <summary>
        /// Event to report currentoperation in sync.
        /// </summary>
        public event Action<SynchronizationCurrentOperation, string> SynchronizationCurrentOperationReported = delegate { };

        /// <summary>
        /// Event to report sync status, so UI can update.
        /// </summary>
        public event Action<SynchronizationStatus, int, int> SynchronizationStatusReported = delegate { };


        /// <summary>
        ///  Initializes a new <see cref="ClientSynchronizationDomainService"/>.
        /// </summary>
        /// <param name="synchronizationRepository"></param>
        /// <param name="applicationOptions"></param>
        /// <param name="synchronizationOptions"></param>
        /// <param name="memoryCache"></param>
        /// <param name="unitOfWork"></param>
        /// <param name="fileDomainService"></param>
        /// <param name="fileReplicationRepository"></param>
        /// <param name="currentUser"></param>
        /// <param name="localDatabaseSynchronizationRepository"></param>
        /// <param name="instrumentation"></param>
        /// <param name="httpRepository"></param>
        /// <exception cref="Exception"></exception>
        public ClientSynchronizationDomainService(
            ISynchronizationRepository synchronizationRepository,
            IOptions<ApplicationOptions> applicationOptions,
            IOptions<SynchronizationOptions> synchronizationOptions,
            IMemoryCache memoryCache,
            IUnitOfWork unitOfWork,
            IFileDomainService fileDomainService,
            IFileReplicationRepository<File> fileReplicationRepository,
            ICurrentUser currentUser,
            ILocalDatabaseSynchronizationRepository localDatabaseSynchronizationRepository,
            IInstrumentation instrumentation,
            IHttpRepository httpRepository) : base(applicationOptions, memoryCache, unitOfWork, instrumentation)
        {
            // Each injected dependency that is checked fails fast with an IgniteException carrying
            // the parameter name. The options are read through .Value here, so the snapshot taken
            // at construction is used for the life of the instance.
            _localDatabaseSynchronizationRepository = localDatabaseSynchronizationRepository ?? throw new IgniteException(nameof(localDatabaseSynchronizationRepository));
            _synchronizationRepository = synchronizationRepository ?? throw new IgniteException(nameof(synchronizationRepository));
            _fileDomainService = fileDomainService ?? throw new IgniteException(nameof(fileDomainService));
            _fileReplicationRepository = fileReplicationRepository ?? throw new IgniteException(nameof(fileReplicationRepository));
            _currentUser = currentUser ?? throw new IgniteException(nameof(currentUser));
            _synchronizationOptions = synchronizationOptions.Value;
            _httpRepository = httpRepository ?? throw new IgniteException(nameof(httpRepository));
        }

        /// <summary>
        /// Built on every read from the current user's token, so a token that changes on
        /// ICurrentUser is picked up by the next HTTP call in Pull.
        /// </summary>
        private string AccessToken => "Bearer " + _currentUser.AccessToken;

        /// <summary>
        /// Adds a change to the branch. Diff process calculates the anchors based on branch data, therfore, this must be done serialized.
        /// </summary>
        /// <param name="tenantId"></param>
        /// <param name="newChange"></param>
        /// <returns></returns>
        public override async Task AddChange(string tenantId, Change newChange)
        {
            // The wait happens before the try, so the Release in finally only runs once the
            // semaphore has actually been acquired.
            await _semaphoreSlim.WaitAsync();
            try
            {
                IRepository<Change> changeRepository = UnitOfWork.GetRepository<Change>();
                // The new change becomes the head, and ClientDiff stops walking at an empty
                // NextChangeId, so a leftover value here would make the walk continue past the
                // head.
                newChange.NextChangeId = string.Empty;
                // Passing false means a branch created by a first local edit is not marked
                // NeedsFirstSync, so Synchronize will not treat it as needing a full pull.
                ClientBranch currentBranch = await GetOrCreateBranch(tenantId, false);
                // A non-empty HeadChangeId means the chain already exists. The current head is
                // handed to the branch together with the new change and is then saved, so whatever
                // the branch call changed on it is persisted.
                if (!string.IsNullOrEmpty(currentBranch.HeadChangeId))
                {
                    // GetLastChange is cached per tenant. The cache entry is dropped at the end of
                    // this method, so the next AddChange reads the head that was just written.
                    Change lastChange = await GetLastChange(tenantId);
                    currentBranch.AddChange(lastChange, newChange);
                    await changeRepository.Update(tenantId, lastChange.Id, lastChange, nameof(AddChange));
                }
                else
                {
                    // With no head the branch is empty, and the single-argument AddChange lets the
                    // branch start a new chain with this change.
                    currentBranch.AddChange(newChange);
                }
                // The new change is stored after the previous head and before the branch record,
                // so the saved branch points at a change that already exists.
                await changeRepository.Add(tenantId, newChange, nameof(AddChange));
                IRepository<ClientBranch> branchRepository = UnitOfWork.GetRepository<ClientBranch>();
                await branchRepository.Update(tenantId, currentBranch.Id, currentBranch, nameof(AddChange));
                // Clearing these cached entries forces the next GetLastChange and server branch
                // lookup to reload the updated data.
                ClearItemFromCache<Change>(tenantId);
                ClearItemFromCache<ServerBranch>(tenantId);
            }
            finally
            {
                _semaphoreSlim.Release();
            }
        }

        /// <summary>
        /// Adds a change to the branch. Diff process calculates the anchors based on branch data, therfore, this must be done serialized.
        /// </summary>
        /// <param name="tenantId"></param>
        /// <param name="documentRevisions"></param>
        /// <returns></returns>
        public override async Task AddChange(string tenantId, List<DocumentVersion> documentRevisions)
        {
            // Wraps the revisions in a fresh Change and goes through the locked overload, so both
            // entry points share the same serialization and linking.
            Change change = Change.CreateNew(tenantId, documentRevisions);
            await AddChange(tenantId, change);
        }

        /// <summary>
        /// Adds custom chages to the branch.
        /// </summary>
        /// <param name="tenantId"></param>
        /// <param name="entityId"></param>
        /// <param name="entity"></param>
        /// <returns></returns>
        public virtual async Task AddCustomChange(string tenantId, string entityId, object entity)
        {
        }

        /// <summary>
        /// Processes the difference between the tail change and the head change within a branch. This navigation must be done serialized.
        /// </summary>
        /// <param name="tenantId"></param>
        /// <returns></returns>
        public async Task<Change[]> ClientDiff(string tenantId)
        {
            // Makes sure the branch exists (creating it with pullAllDataIfNew true if needed)
            // before the chain is read.
            ClientBranch branch = await GetOrCreateBranch(tenantId);
            List<Change> changes = new List<Change>();
            IRepository<Change> changeRepository = UnitOfWork.GetRepository<Change>();
            // GetFirstChange returns null when the branch has no tail, and this method then
            // returns null rather than an empty array, so callers check for both.
            Change change = await GetFirstChange(tenantId);
            if (change == null) return null;
            changes.Add(change);
            // Follows NextChangeId from the tail until it is empty. For tail A whose next is B,
            // and B whose next is C with an empty NextChangeId, the result is [A, B, C].
            while (!string.IsNullOrEmpty(change.NextChangeId))
            {
                string nextChangeId = change.NextChangeId;
                Change nextChange = await changeRepository.FindById(tenantId, nextChangeId, nameof(ClientDiff));
                // A link that points at a missing change throws instead of returning the part of
                // the chain read so far.
                if (nextChange == null)
                {
                    throw new IgniteException($"Change {nextChangeId} was not found.");
                }
                change = nextChange;
                changes.Add(change);
            }
            return changes.ToArray();
        }

        /// <summary>
        /// Processes the difference between the tail change and the head change within a branch, returns the latest versions of the documents within the difference chain.
        /// </summary>
        /// <param name="tenantId"></param>
        /// <returns></returns>
        public async Task<DocumentVersion[]> ClientDocumentRevisionDiff(string tenantId)
        {
            Change[] changes = await ClientDiff(tenantId);
            // No changes gives null, not an empty array.
            if (changes == null || !changes.Any()) return null;
            // Keeps one revision per document: the highest MajorVersion, then the highest
            // MinorVersion. For revisions of doc A with versions 1.0, 3.1, 3.2 and 2.5, 3.2 is kept.
            IEnumerable<DocumentVersion> documents = changes
                .Where(x => x.DocumentRevisions != null && x.DocumentRevisions.Any())
                .SelectMany(x => x.DocumentRevisions)
                .GroupBy(y => y.DocumentId, (key, group) => group.OrderByDescending(x => x.MajorVersion).ThenByDescending(x => x.MinorVersion).First());
            return documents.ToArray();
        }

        /// <summary>
        /// Closes sync hub connection.
        /// </summary>
        /// <returns></returns>
        public async Task CloseConnection()
        {
            // Only a Connected hub is stopped. The field keeps the stopped connection, and
            // StartHubConnection builds a new one next time because its state is no longer
            // Connected.
            if (_hubConnection != null && _hubConnection.State == HubConnectionState.Connected)
            {
                await _hubConnection.StopAsync();
            }
        }

        /// <summary>
        /// Returns the local branch of the tenant, creating it if needed.
        /// </summary>
        /// <param name="tenantId"></param>
        /// <returns></returns>
        public async Task<ClientBranch> CreateClientBranch(string tenantId)
        {
            // Uses the default pullAllDataIfNew of true, so a branch created through this call is
            // marked NeedsFirstSync.
            return await GetOrCreateBranch(tenantId);
        }

        /// <summary>
        /// Retrieves a document from the remote server.
        /// </summary>
        /// <param name="tenantId"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        /// <exception cref="IgniteNotFoundException"></exception>
        public async Task<object> DownloadDocument(string tenantId, string id)
        {
            // Existence is checked first so that a missing document ends in
            // IgniteNotFoundException naming the document and tenant.
            bool exists = await _synchronizationRepository.Exists(tenantId, id);
            if (exists)
            {
                return await _synchronizationRepository.Get(tenantId, id);
            }
            throw new IgniteNotFoundException($"Document {id} was not found for tenant {tenantId}.");
        }

        /// <summary>
        /// Downloads the version of the file.
        /// </summary>
        /// <param name="fileVersions"></param>
        /// <returns></returns>
        public async Task<bool> DownloadFiles(FileVersion[] fileVersions)
        {
            // Starts true, so null or empty input returns true. Inside the loop each SyncFile
            // result overwrites it, so the returned value is whichever SyncFile call assigned it
            // last.
            bool result = true;
            if (fileVersions != null && fileVersions.Any())
            {
                // Each file version is handled by the lambda through the ForEachAsync extension,
                // with 80 as its first argument.
                await fileVersions.ForEachAsync(80, async (fileVersion) =>
                {
                    // A version missing from the replication store is skipped without error, but
                    // it is still reported as one finished item below.
                    File newFile = await _fileReplicationRepository.FindById(fileVersion.TenantId, fileVersion.FileInternalName, nameof(DownloadFiles));
                    if (newFile != null)
                    {
                        result = await _fileDomainService.SyncFile(fileVersion.TenantId, fileVersion.FileInternalName, newFile.Contents);
                    }
                    // Calls in this class pass either a new total with zero finished items, or an
                    // increment of finished items with a zero total; here each version adds one.
                    SynchronizationStatusReported(SynchronizationStatus.Downloading, 1, 0);
                });
            }
            return result;
        }

        /// <summary>
        /// Exports all documents and files in a single change that have been modified since the last history of the branch were processed.
        /// </summary>
        /// <param name="tenantId"></param>
        /// <param name="targetFolderFullName"></param>
        /// <param name="tempFolderFullName"></param>
        /// <param name="tenantIds"></param>
        /// <returns></returns>
        public async Task<string> ExportChanges(string tenantId, string targetFolderFullName, string tempFolderFullName, params string[] tenantIds)
        {
            // Writes the local diff of each listed tenant into a timestamped staging folder
            // (documents as JSON, new and deleted files as raw bytes, plus one change record and
            // any metric documents), zips it into targetFolderFullName and returns the zip path.
            SynchronizationStatusReported(SynchronizationStatus.Exporting, 0, 0);
            IRepository<ClientBranch> repo = UnitOfWork.GetRepository<ClientBranch>();
            ClientBranch[] branches = await repo.GetAll(nameof(ExportChanges));
            // Named from the current UTC time as year_month_day_hour_minute_second. The same name
            // is used for the staging folder and for the zip file.
            string folderName = $"{DateTime.UtcNow:yyyy_MM_dd_hh_mm_ss}";
            string targetFolder = Path.Combine(tempFolderFullName, folderName);
            if (!Directory.Exists(targetFolder))
            {
                Directory.CreateDirectory(targetFolder);
            }
            // Each tenant id gets its own subfolder. A null or empty id stands for the global
            // branch.
            foreach (string currenTenantId in tenantIds)
            {
                // Only the global branch and the calling tenant's branch are marked NeedsFirstSync
                // if they have to be created here.
                bool pullAllData = string.IsNullOrEmpty(currenTenantId) || currenTenantId == tenantId;
                ClientBranch currentBranch = await GetOrCreateBranch(currenTenantId, pullAllData);
                // Colons are replaced because they are not allowed in Windows file names. A tenant
                // "a:b" becomes folder "a_b", and an empty id becomes "global".
                string tenantFolderName = !string.IsNullOrEmpty(currenTenantId) ? currenTenantId.Replace(":", "_") : "global";
                string tenantFolder = Path.Combine(targetFolder, tenantFolderName);
                if (!Directory.Exists(tenantFolder))
                {
                    Directory.CreateDirectory(tenantFolder);
                }
                // A branch with no tail gives null here, which skips all document and file export
                // for this tenant; metric export below still runs.
                Change[] clientDiff = await ClientDiff(currenTenantId);
                if (clientDiff != null && clientDiff.Any())
                {
                    DocumentVersion[] documentRevisions = clientDiff
                        .Where(x => x.DocumentRevisions != null && x.DocumentRevisions.Any())
                        .SelectMany(x => x.DocumentRevisions)
                        .ToArray();
                    // Keeps the highest MajorVersion and then the highest MinorVersion per
                    // DocumentId, the same choice ClientDocumentRevisionDiff makes.
                    documentRevisions = documentRevisions.GroupBy(x => x.DocumentId, (key, value) => value.OrderByDescending(x => x.MajorVersion).ThenByDescending(z => z.MinorVersion).First())
                            .ToArray();

                    // Distinct relies on FileVersion's own equality to drop repeated file versions
                    // across changes.
                    FileVersion[] fileInternalNames = clientDiff
                        .Where(x => x.FileInternalNames != null && x.FileInternalNames.Any())
                        .SelectMany(x => x.FileInternalNames)
                        .Distinct().ToArray();

                    File[] newFiles = await _fileDomainService.GetNewFiles(currenTenantId);
                    File[] deletedFiles = await _fileDomainService.GetDeletedFiles(currenTenantId);
                    // The progress total counts documents plus new files plus deleted files. For
                    // example, 3 documents, 2 new files and 1 deleted file give 6, and each
                    // written item then reports 1.
                    int totalCount = documentRevisions.Count() + newFiles.Count() + deletedFiles.Count();
                    SynchronizationStatusReported(SynchronizationStatus.Exporting, 0, totalCount);
                    List<DocumentVersion> pushedDocuments = new List<DocumentVersion>();
                    foreach (DocumentVersion documentRevision in documentRevisions)
                    {
                        // The current local content of the document is written, not the revision
                        // entry, so the JSON reflects the latest stored state.
                        ExpandoObject document = await _synchronizationRepository.Get(currenTenantId, documentRevision.DocumentId);
                        string fileName = Path.Combine(tenantFolder, $"{documentRevision.DocumentId.Replace(":", "_")}.json");
                        System.IO.File.WriteAllText(fileName, JsonConvert.SerializeObject(document));
                        pushedDocuments.Add(documentRevision);
                        SynchronizationStatusReported(SynchronizationStatus.Exporting, 1, 0);
                    }
                    // New files go to "_new" under the tenant folder, each named by its file id.
                    string newFilesFolder = Path.Combine(tenantFolder, "_new");
                    if (!Directory.Exists(newFilesFolder))
                    {
                        Directory.CreateDirectory(newFilesFolder);
                    }
                    foreach (File file in newFiles)
                    {
                        string fileName = Path.Combine(newFilesFolder, $"{file.Id}");
                        System.IO.File.WriteAllBytes(fileName, file.Contents);
                        SynchronizationStatusReported(SynchronizationStatus.Exporting, 1, 0);
                    }
                    string deletedFilesFolder = Path.Combine(tenantFolder, "_deleted");
                    if (!Directory.Exists(deletedFilesFolder))
                    {
                        Directory.CreateDirectory(deletedFilesFolder);
                    }
                    // Deleted files are written to "_deleted" and then removed locally through the
                    // file domain service, so a later export or push no longer sees them.
                    foreach (File file in deletedFiles)
                    {
                        string fileName = Path.Combine(deletedFilesFolder, $"{file.Id}");
                        System.IO.File.WriteAllBytes(fileName, file.Contents);
                        await _fileDomainService.Remove(currenTenantId, file.Id);
                        SynchronizationStatusReported(SynchronizationStatus.Exporting, 1, 0);
                    }
                    // The change record is written only when there is at least one document or
                    // file version. It lists the exported revisions and file versions and is named
                    // by its id with colons replaced.
                    if ((pushedDocuments != null && pushedDocuments.Any()) || fileInternalNames.Any())
                    {
                        Change change = Change.CreateNew(currenTenantId, pushedDocuments.ToList(), fileInternalNames.ToList());
                        string fileName = Path.Combine(tenantFolder, $"{change.Id.Replace(":", "_")}.json");
                        System.IO.File.WriteAllText(fileName, JsonConvert.SerializeObject(change));
                    }
                }
                // Metric documents are exported only for a real tenant and only when both metrics
                // and synchronization are enabled. Each one is cast to DomainEntity to get its id
                // for the file name.
                if (!string.IsNullOrEmpty(currenTenantId) && ApplicationOptions.IsMetricEnabled && ApplicationOptions.IsSynchronizationEnabled)
                {
                    PribeVio.Ignite.Domain.Metrics.IMetric[] metricsDocuments = await _synchronizationRepository.GetMetricsDocuments(currenTenantId);
                    if (metricsDocuments != null && metricsDocuments.Any())
                    {
                        foreach (PribeVio.Ignite.Domain.Metrics.IMetric metricsDocument in metricsDocuments)
                        {
                            string fileName = Path.Combine(tenantFolder, $"{((DomainEntity)metricsDocument).Id.Replace(":", "_")}.json");
                            System.IO.File.WriteAllText(fileName, JsonConvert.SerializeObject(metricsDocument));
                        }
                    }
                }
            }
            // CreateFromDirectory throws if a file with that name already exists. The staging
            // folder is deleted recursively only after the zip is created.
            string targetFileName = Path.Combine(targetFolderFullName, $"{folderName}.zip");
            ZipFile.CreateFromDirectory(targetFolder, targetFileName);
            Directory.Delete(targetFolder, true);
            return targetFileName;
        }

        /// <summary>
        /// Moves the branch to the given server changes, downloading their documents and files.
        /// </summary>
        /// <param name="tenantId"></param>
        /// <param name="changes"></param>
        /// <param name="selectiveSynchronizationOptions"></param>
        /// <param name="currentSynchronizationTime"></param>
        /// <returns></returns>
        public async Task<SynchronizationResult> FastForwardBranch(string tenantId, Change[] changes, SelectiveSynchronizationOptions selectiveSynchronizationOptions = null, DateTime? currentSynchronizationTime = null)
        {
            // Stays false unless some document batch publishes or some file syncs, and it ends up
            // holding whatever the last assignment was.
            bool result = false;
            SynchronizationResult syncResult = new SynchronizationResult() { Operation = SynchronizationOperation.Pull, Status = SynchronizationStatus.Downloading };
            // An empty or null change list returns a result with Downloading status, not
            // Completed, so Synchronize does not record instrumentation for it on that basis.
            if (changes == null || !changes.Any()) return syncResult;
            ClientBranch branch = await GetOrCreateBranch(tenantId);
            // These queries are deferred: every Count and every Skip/Take below enumerates the
            // change array again.
            IEnumerable<DocumentVersion> documentRevisions = changes
                .Where(x => x.DocumentRevisions != null && x.DocumentRevisions.Any())
                .SelectMany(x => x.DocumentRevisions);
            IEnumerable<FileVersion> fileInternalNames = changes
                .Where(x => x.FileInternalNames != null && x.FileInternalNames.Any())
                .SelectMany(x => x.FileInternalNames);
            // The total counts every revision and file version entry across all changes, so a
            // document revised in two changes is counted twice.
            int totalDocumentCount = documentRevisions.Count() + fileInternalNames.Count();
            SynchronizationStatusReported(SynchronizationStatus.Downloading, 0, totalDocumentCount);
            IRepository<ClientBranch> branchRepository = UnitOfWork.GetRepository<ClientBranch>();
            // Before any download, the branch is saved pointing at the first server change with
            // its head and tail cleared. This detaches the local change chain, so ClientDiff
            // returns null afterwards. If a batch finally fails, the saved ServerChangeId stays at
            // the first change.
            branch.ServerChangeId = changes.First().Id;
            branch.HeadChangeId = string.Empty;
            branch.TailChangeId = string.Empty;
            // Synchronize uses SynchronizedAt as the start date of the next pull when no explicit
            // date is given.
            branch.SynchronizedAt = currentSynchronizationTime;
            await branchRepository.Update(tenantId, branch.Id, branch, nameof(FastForwardBranch));
            string lastChangeId = changes.Last().Id;
            // Only the parameter variable is cleared. The deferred queries above captured the
            // array itself, so they still enumerate it.
            changes = null;

            DateTime startDate = DateTime.UtcNow;

            // Documents are processed in pages of SynchronizationBatchSize. With 250 revisions and
            // a size of 100, the pages hold 100, 100 and 50, and the fourth Take is empty and ends
            // the loop. A size of 0 gives an empty first page, so no documents are processed.
            int pageSize = ApplicationOptions.SynchronizationBatchSize;
            int skip = 0;
            int attempts = 0;
            DocumentVersion[] documents = documentRevisions.Skip(skip).Take(pageSize).ToArray();
            while (documents != null && documents.Any())
            {
                try
                {
                    // A revision counts as a removal only when its "remove" metadata parses as a
                    // boolean true. "True" or "true" qualify, while "yes" or an empty value do
                    // not.
                    List<DocumentVersion> documentsToDelete = documents.Where(x =>
                    x.Metadata != null &&
                    x.Metadata.ContainsKey("remove") &&
                    x.Metadata["remove"] != null &&
                    !string.IsNullOrEmpty(x.Metadata["remove"].ToString()) &&
                    bool.TryParse(x.Metadata["remove"].ToString(), out bool parsedValue) &&
                    parsedValue).ToList();
                    if (documentsToDelete != null && documentsToDelete.Any())
                    {
                        foreach (string documentToDelete in documentsToDelete.Select(x => x.DocumentId))
                        {
                            await _synchronizationRepository.Remove(tenantId, documentToDelete);
                        }
                    }
                    // Skips downloading any revision whose id and major version match a removal in
                    // this page. If X 2.0 is removed and X 3.1 is in the same page, X is still
                    // downloaded for the 3.1 entry.
                    string[] documentIds = documents.Where(x => !documentsToDelete.Any(y => y.DocumentId == x.DocumentId && y.MajorVersion == x.MajorVersion)).Select(x => x.DocumentId).ToArray();
                    IdContentsEntry[] serverDocuments = await Download(tenantId, documentIds);
                    if (serverDocuments != null && serverDocuments.Any())
                    {
                        // The downloaded batch is stored locally with false as the final argument,
                        // and each batch's outcome overwrites result.
                        result = await _synchronizationRepository.Publish(tenantId, serverDocuments, false);
                        // Progress advances by the number of documents the server returned, which
                        // can differ from the page size.
                        SynchronizationStatusReported(SynchronizationStatus.Downloading, serverDocuments.Count(), 0);
                    }
                    // The offset only moves after a page succeeds, and a success resets the retry
                    // counter.
                    skip += pageSize;
                    documents = documentRevisions.Skip(skip).Take(pageSize).ToArray();
                    attempts = 0;
                }
                catch (Exception exception)
                {
                    // A failing page is retried after 15, 30 and 45 seconds (attempts times 15000
                    // ms). The fourth consecutive failure rethrows. The removals of that page run
                    // again on each retry.
                    if (++attempts == 4)
                    {
                        attempts = 0;
                        throw exception;
                    }
                    SynchronizationStatusReported(SynchronizationStatus.Retrying, 0, 0);
                    await Task.Delay(attempts * 15000);
                }
            }
            // The branch only reaches the last server change once every document page has been
            // stored.
            branch.ServerChangeId = lastChangeId;
            await branchRepository.Update(tenantId, branch.Id, branch, nameof(FastForwardBranch));
            ClearItemFromCache<Change>(tenantId);
            ClearItemFromCache<ServerBranch>(tenantId);
            // The ready event is raised only when this is the current user's own tenant, so it is
            // not raised for the global branch or other tenants.
            if (!string.IsNullOrEmpty(tenantId) && _currentUser.TenantId == tenantId)
            {
                DataSynchronizationReady();
            }
            syncResult.DocumentsDurationInSeconds = DateTime.UtcNow.Subtract(startDate).TotalSeconds;
            startDate = DateTime.UtcNow;
            double filesTotalSize = 0;
            // Files are fetched after the documents. The parallel path takes pages of
            // ParallelFilesDownloadSize and finishes each page before starting the next. With 25
            // files and a size of 10, pages hold 10, 10 and 5, and page 3 is empty and ends the
            // loop. A size of 0 gives an empty first page and downloads no files.
            if (_synchronizationOptions.UseParallelFilesDownload)
            {
                bool loopFinished = false;
                int page = 0;
                while (!loopFinished)
                {
                    IEnumerable<FileVersion> fileInternalNamesAux = fileInternalNames.Skip(page * _synchronizationOptions.ParallelFilesDownloadSize).Take(_synchronizationOptions.ParallelFilesDownloadSize);
                    if (!fileInternalNamesAux.Any())
                    {
                        loopFinished = true;
                    }
                    else
                    {
                        await fileInternalNamesAux.ForEachAsyncDeadLockProof(_synchronizationOptions.ParallelFilesDownloadSize, async (fileInternalName) =>
                        {
                            File newFile = await _fileReplicationRepository.FindById(fileInternalName.TenantId, fileInternalName.FileInternalName, nameof(FastForwardBranch));
                            if (newFile != null)
                            {
                                result = await _fileDomainService.SyncFile(fileInternalName.TenantId, fileInternalName.FileInternalName, newFile.Contents).ConfigureAwait(false);
                                filesTotalSize += newFile.Contents.Length;
                            }
                            SynchronizationStatusReported(SynchronizationStatus.Downloading, 1, 0);
                        });
                        page++;
                    }
                }
            }
            else
            {
                // The sequential path fetches and syncs files one at a time in listed order,
                // skipping any version missing from the replication store.
                foreach (FileVersion fileInternalName in fileInternalNames)
                {
                    File newFile = await _fileReplicationRepository.FindById(fileInternalName.TenantId, fileInternalName.FileInternalName, nameof(FastForwardBranch));
                    if (newFile != null)
                    {
                        result = await _fileDomainService.SyncFile(fileInternalName.TenantId, fileInternalName.FileInternalName, newFile.Contents);
                        filesTotalSize += newFile.Contents.Length;
                    }
                    SynchronizationStatusReported(SynchronizationStatus.Downloading, 1, 0);
                }
            }
            syncResult.FilesDurationInSeconds = DateTime.UtcNow.Subtract(startDate).TotalSeconds;
            syncResult.Result = result;
            // FileCount and DocumentCount count entries in the changes, including file versions
            // that were not found and repeated document revisions.
            syncResult.FileCount = fileInternalNames.Count();
            // Converts bytes to megabytes: 5,242,880 bytes gives 5.
            syncResult.TotalFilesSizeInMB = filesTotalSize / 1024 / 1024;
            syncResult.DocumentCount = documentRevisions.Count();
            syncResult.Status = SynchronizationStatus.Completed;
            return syncResult;
        }

        /// <summary>
        /// Clones the server tenant by downloading all documents and setting up a branch on the server.
        /// </summary>
        /// <param name="tenantId"></param>
        /// <returns></returns>
        /// <exception cref="IgniteException"></exception>
        public async Task<bool> FirstSync(string tenantId)
        {
            // Clones the server state for a tenant: replaces the local database file with the
            // server's copy, creates the tenant and global branches from hub responses, then
            // downloads the listed files.
            bool result = true;
            SynchronizationStatusReported(SynchronizationStatus.Initializing, 0, 0);
            // The hub is started before the call because FirstSync metadata (database file name,
            // server change ids and file list) comes from the hub.
            await StartHubConnection();
            FirstSyncMetadata firstSyncMetadata = await _hubConnection.InvokeAsync<FirstSyncMetadata>("FirstSync", tenantId);
            if (firstSyncMetadata == null) throw new IgniteException("There was a problem retrieving data from the server.");
            // One unit for the database file plus one per listed file. For 40 files the total is
            // 41, and the report right after marks the database as the first unit done.
            int total = 1 + (firstSyncMetadata.Files != null && firstSyncMetadata.Files.Any() ? firstSyncMetadata.Files.Count : 0);
            SynchronizationStatusReported(SynchronizationStatus.Downloading, 1, total);
            // The document database's folder and closing come from the synchronization repository
            // when it manages a database file, otherwise from the local database repository.
            ILocalDatabaseSynchronizationRepository documentDatabase = _synchronizationRepository as ILocalDatabaseSynchronizationRepository ?? _localDatabaseSynchronizationRepository;
            // The directory is read before the databases are closed, and both repositories are
            // closed so the database file is not in use when it is overwritten.
            string currentDatabaseDirectory = documentDatabase.GetCurrentDirectory(tenantId);
            _localDatabaseSynchronizationRepository.CloseDatabase(tenantId);
            documentDatabase.CloseDatabase(tenantId);
            // The file is written only when the server copy exists and is non-empty. Otherwise the
            // existing local file is left in place.
            File databaseFile = await _fileReplicationRepository.FindById(tenantId, firstSyncMetadata.DatabaseFileName, nameof(FirstSync));
            if (databaseFile != null && databaseFile.Contents != null && databaseFile.Contents.Any())
            {
                System.IO.File.WriteAllBytes(Path.Combine(currentDatabaseDirectory, firstSyncMetadata.DatabaseFileName), databaseFile.Contents);
            }
            IRepository<ClientBranch> branchRepository = UnitOfWork.GetRepository<ClientBranch>();
            // The server creates the branch. Locally it starts at the server change id from the
            // metadata with an empty chain, and it is stored under the tenant.
            Messages.ClientBranchOutputMessage branch = await _hubConnection.InvokeAsync<Messages.ClientBranchOutputMessage>("CreateClientBranch", tenantId);
            branch.ServerChangeId = firstSyncMetadata.ServerChangeId;
            branch.HeadChangeId = string.Empty;
            branch.TailChangeId = string.Empty;
            await branchRepository.Add(tenantId, (ClientBranch)branch, nameof(FirstSync));
            // The global branch is stored with a null tenant, which GetOrCreateBranch matches when
            // looking up the global branch.
            Messages.ClientBranchOutputMessage globalBranch = await _hubConnection.InvokeAsync<Messages.ClientBranchOutputMessage>("CreateGlobalClientBranch");
            globalBranch.ServerChangeId = firstSyncMetadata.GlobalServerChangeId;
            globalBranch.HeadChangeId = string.Empty;
            globalBranch.TailChangeId = string.Empty;
            await branchRepository.Add(null, (ClientBranch)globalBranch, nameof(FirstSync));
            ClearItemFromCache<Change>(tenantId);
            ClearItemFromCache<ServerBranch>(tenantId);
            // Raised before the files download, so the UI can refresh on the new database while
            // files are still arriving.
            DataSynchronizationReady();
            // The file download outcome becomes the method's result, which was true up to this
            // point.
            result = await DownloadFiles(firstSyncMetadata.Files.ToArray());
            SynchronizationStatusReported(SynchronizationStatus.Completed, 0, 0);
            return result;
        }

        /// <summary>
        /// Returns the tail change of the branch.
        /// </summary>
        /// <param name="tenantId"></param>
        /// <returns></returns>
        public async Task<Change> GetFirstChange(string tenantId)
        {
            // Not cached, unlike GetLastChange. A branch without a tail gives null.
            ClientBranch currentBranch = await GetOrCreateBranch(tenantId);
            if (string.IsNullOrEmpty(currentBranch.TailChangeId))
            {
                return null;
            }
            IRepository<Change> changeRepository = UnitOfWork.GetRepository<Change>();
            return await changeRepository.FindById(tenantId, currentBranch.TailChangeId, nameof(GetFirstChange));
        }

        /// <summary>
        /// Returns the head change in the branch.
        /// </summary>
        /// <param name="tenantId"></param>
        /// <returns></returns>
        public async Task<Change> GetLastChange(string tenantId)
        {
            // Cached per tenant for CachingTimeinMinutesMedium. AddChange and FastForwardBranch
            // clear this entry after they move the head.
            Change lastChange = await GetResultFromCache<Change, Change>(tenantId, ApplicationOptions.MemoryCacheOptions.CachingTimeinMinutesMedium, async () =>
            {
                ClientBranch currentBranch = await GetOrCreateBranch(tenantId);
                if (string.IsNullOrEmpty(currentBranch.HeadChangeId))
                {
                    return null;
                }
                IRepository<Change> changeRepository = UnitOfWork.GetRepository<Change>();
                return await changeRepository.FindById(tenantId, currentBranch.HeadChangeId, nameof(GetLastChange));
            });
            return lastChange;
        }

        /// <summary>
        /// Returns the branch (an index of all changes).
        /// </summary>
        /// <param name="tenantId"></param>
        /// <param name="pullAllDataIfNew"></param>
        /// <returns></returns>
        public override async Task<ClientBranch> GetOrCreateBranch(string tenantId, bool pullAllDataIfNew = true)
        {
            // The branch lookup is cached per tenant. When several branches match, the first one
            // returned is used.
            ClientBranch clientbranch = await GetResultFromCache<ClientBranch, ClientBranch>(tenantId, ApplicationOptions.MemoryCacheOptions.CachingTimeinMinutesMedium, async () =>
            {
                IRepository<ClientBranch> branchRepository = UnitOfWork.GetRepository<ClientBranch>();
                ClientBranch[] branches;
                if (string.IsNullOrEmpty(tenantId))
                {
                    // The global branch is searched without a tenant partition and may have a null
                    // or an empty TenantId.
                    branches = await branchRepository.Find(x => x.TenantId == string.Empty || x.TenantId == null, null, null, nameof(GetOrCreateBranch));
                }
                else
                {
                    branches = await branchRepository.Find(tenantId, x => x.TenantId == tenantId, null, null, nameof(GetOrCreateBranch));
                }
                if (branches != null && branches.Any())
                {
                    return branches.First();
                }
                // The hub is connected before a new branch is added. With pullAllDataIfNew the new
                // branch is marked NeedsFirstSync, so the next Synchronize does a full pull for it.
                await StartHubConnection();
                ClientBranch clientBranch = new ClientBranch() { TenantId = tenantId, NeedsFirstSync = pullAllDataIfNew };
                // Stored under its tenant, and the cache helper then keeps it as the result for
                // this tenant.
                await branchRepository.Add(tenantId, clientBranch, nameof(GetOrCreateBranch));
                return clientBranch;
            });
            return clientbranch;
        }

        /// <summary>
        /// Sends a message to sync remote server to generate the sync file.
        /// </summary>
        /// <param name="tenantId"></param>
        /// <returns></returns>
        public async Task InitializeSync(string tenantId)
        {
            // Asks the hub to initialize the tenant (or the global data when the id is empty),
            // then stops the hub connection.
            await Initialize(tenantId);
            await CloseConnection();
        }

        /// <summary>
        /// Pushes a document and uploads it to the server.
        /// </summary>
        /// <param name="tenantId"></param>
        /// <param name="id"></param>
        /// <param name="document"></param>
        /// <returns></returns>
        public async Task<bool> PublishDocument(string tenantId, string id, object document)
        {
            // Optimistic version check through dynamic binding, so the document must expose
            // MajorVersion and MinorVersion at runtime. A stored 2.3 with an incoming 2.3 is saved
            // as 2.4, while an incoming 2.2 throws. A document not yet stored is saved with its
            // versions unchanged.
            dynamic dynamicDocument = document;
            bool exists = await _synchronizationRepository.Exists(tenantId, id);
            if (exists)
            {
                dynamic currentDocument = await _synchronizationRepository.Get(tenantId, id);
                if (currentDocument.MajorVersion != dynamicDocument.MajorVersion || currentDocument.MinorVersion != dynamicDocument.MinorVersion)
                {
                    throw new IgniteException("Inconsistent document version.");
                }
                dynamicDocument.MinorVersion++;
            }
            // Publishes to the local synchronization repository, not to the hub.
            await _synchronizationRepository.Publish(tenantId, id, dynamicDocument);
            return true;
        }

        /// <summary>
        /// Updates all the documents changed since the last change in the branch based n the serverChangeId.
        /// </summary>
        /// <param name="tenantId"></param>
        /// <param name="serverChangeId"></param>
        /// <param name="selectiveSynchronizationOptions"></param>
        /// <param name="lastSynchronizationTime"></param>
        /// <returns></returns>
        public async Task<SynchronizationResult> Pull(string tenantId, string serverChangeId, SelectiveSynchronizationOptions selectiveSynchronizationOptions = null, DateTime? lastSynchronizationTime = null)
        {
            SynchronizationResult syncResult = new SynchronizationResult();
            // Captured before the request and later saved as the branch's SynchronizedAt by
            // FastForwardBranch.
            DateTime currentSynchronizationTime = DateTime.UtcNow;
            Change[] changes = Array.Empty<Change>();
            dynamic body = new ExpandoObject();
            // The request body is a dynamic object whose startDate stays null unless a last
            // synchronization time is given.
            body.startDate = null;
            // Without selectiveSynchronizationOptions the filters are sent as null. Only the first
            // value across all date filters is sent, as completedDate.
            body.completedDate = selectiveSynchronizationOptions?.DateTimeFieldFilters.SelectMany(x => (List<object>)x.Value).Cast<DateTime?>().FirstOrDefault();
            // Location and owner ids come from the text filters named "locationId" and "ownerId".
            // Each filter value must be a List<object> holding strings, or the casts throw.
            body.locationIds = selectiveSynchronizationOptions?.TextFieldFilters.Where(x => x.FieldName == "locationId").SelectMany(x => (List<object>)x.Value).Cast<string>().ToArray();
            body.ownerIds = selectiveSynchronizationOptions?.TextFieldFilters.Where(x => x.FieldName == "ownerId").SelectMany(x => (List<object>)x.Value).Cast<string>().ToArray();
            // Upper-case GUID that names the polled files "{instanceId}-RESULT.JSON" and
            // "{instanceId}-OUTPUT.JSON".
            string instanceId = Guid.NewGuid().ToString().ToUpper();
            if (lastSynchronizationTime != null)
            {
                body.startDate = lastSynchronizationTime;
            }

            ChangesProcessingResult rowSyncWorkItemStatus = null;

            if (string.IsNullOrEmpty(tenantId))
            {
                SynchronizationCurrentOperationReported(SynchronizationCurrentOperation.PullGlobal, serverChangeId);
                // The global pull posts to CertSyncURL + "global" and takes the change list
                // straight from the response.
                changes = await _httpRepository.Post<object, Change[]>(_synchronizationOptions.CertSyncURL + "global", AccessToken, body);
            }
            else
            {
                SynchronizationCurrentOperationReported(SynchronizationCurrentOperation.PullSpecific, serverChangeId);
                if (lastSynchronizationTime != null)
                {
                    // With a last synchronization time, the tenant pull also reads the changes
                    // directly from the response.
                    changes = await _httpRepository.Post<object, Change[]>(_synchronizationOptions.CertSyncURL + tenantId, AccessToken, body);
                }
                else
                {
                    // Without a last synchronization time, the request that includes instanceId is
                    // started on the thread pool and not awaited. Its response is not used; the
                    // changes are read from result files polled below.
                    Task.Run(async () =>
                    {
                        await _httpRepository.Post<object, Change[]>(_synchronizationOptions.CertSyncURL + tenantId + "/" + instanceId, AccessToken, body);
                    });

                    rowSyncWorkItemStatus = null;
                    File resultFile = null;

                    // The timeout is measured from here with local time and checked before each
                    // wait. With a 10-minute timeout and a 30-second interval, about 20 polls run
                    // before the exception.
                    DateTime processingTimer = DateTime.Now;

                    while (true)
                    {
                        if (DateTime.Now.Subtract(processingTimer).TotalMinutes > this._synchronizationOptions.ServerTimeoutInMinutes)
                        {
                            throw new IgniteException($"Sync proccess timed out getting changes with Inscance Id {instanceId} for Tenant Id {tenantId}.");
                        }

                        //Wait for the server side processing before checking for its result
                        await Task.Delay(this._synchronizationOptions.CertSyncCheckResultIntervalInSeconds * 1000);

                        // SyncResultsContainer is passed where other calls pass a tenant id,
                        // selecting where the result files are read from.
                        resultFile = await _fileReplicationRepository.FindById(_synchronizationOptions.SyncResultsContainer, $"{instanceId}-RESULT.JSON", nameof(Pull));
                        if (resultFile != null)
                        {
                            // The result file is UTF-8 JSON. Any RunTimeStatus other than
                            // "Completed" throws at once with the stored Error or a generic
                            // message, so the loop only keeps polling while the result file does
                            // not exist.
                            rowSyncWorkItemStatus = JsonConvert.DeserializeObject<ChangesProcessingResult>(System.Text.Encoding.UTF8.GetString(resultFile.Contents));
                            string rowSyncWorkItemStatuss = rowSyncWorkItemStatus?.RunTimeStatus;
                            if (rowSyncWorkItemStatuss == "Completed")
                            {
                                //Get the Change List from the Result ...
                                File outPutFile = await _fileReplicationRepository.FindById(_synchronizationOptions.SyncResultsContainer, $"{instanceId}-OUTPUT.JSON", nameof(Pull));
                                if (outPutFile == null)
                                    throw new IgniteNotFoundException($"Sync File not found for Tenant Id: {tenantId} and Instance Id: {instanceId}.");
                                // Both files are removed after the output is read, so the same
                                // instance id is not found again.
                                changes = JsonConvert.DeserializeObject<Change[]>(System.Text.Encoding.UTF8.GetString(outPutFile.Contents));
                                await _fileReplicationRepository.Remove(_synchronizationOptions.SyncResultsContainer, $"{instanceId}-RESULT.JSON", nameof(Pull));
                                await _fileReplicationRepository.Remove(_synchronizationOptions.SyncResultsContainer, $"{instanceId}-OUTPUT.JSON", nameof(Pull));
                                outPutFile = null;
                                rowSyncWorkItemStatuss = null;
                                break;
                            }
                            else
                            {
                                throw new IgniteException(rowSyncWorkItemStatus?.Error ?? $"Sync Result File is empty for Tenant Id: {tenantId} and Instance Id: {instanceId}.");
                            }
                        }
                    }
                    resultFile = null;
                    rowSyncWorkItemStatus = null;
                }
            }
            // FastForwardBranch runs only when there is at least one change.
            if (changes.Count() > 0)
            {
                syncResult = await FastForwardBranch(tenantId, changes, selectiveSynchronizationOptions, currentSynchronizationTime);
            }
            // Without changes the result is the one created at the start of Pull.
            return await Task.FromResult(syncResult);
        }

        /// <summary>
        /// Downloads a file version and stores it locally.
        /// </summary>
        /// <param name="fileVersion"></param>
        /// <returns></returns>
        public async Task PullFiles(FileVersion fileVersion)
        {
            // Syncs a single file version. A version missing from the replication store is
            // ignored, and the SyncFile outcome is discarded.
            File newFile = await _fileReplicationRepository.FindById(fileVersion.TenantId, fileVersion.FileInternalName, nameof(PullFiles));
            if (newFile != null)
            {
                await _fileDomainService.SyncFile(fileVersion.TenantId, fileVersion.FileInternalName, newFile.Contents);
            }
        }

        /// <summary>
        /// Method to excuete synchronization (push and pull).
        /// </summary>
        /// <param name="tenantId"></param>
        /// <param name="resumeChangeId"></param>
        /// <param name="selectiveSynchronizationOptions"></param>
        /// <param name="lastSynchronizationDate"></param>
        /// <param name="synchronizationBranchOptions"></param>
        /// <returns></returns>
        public async Task<bool> Synchronize(string tenantId, string resumeChangeId, SelectiveSynchronizationOptions selectiveSynchronizationOptions = null, DateTime? lastSynchronizationDate = null, params SynchronizationBranchOptions[] synchronizationBranchOptions)
        {
            // Runs each branch option in order and returns the last push or pull outcome assigned.
            // Push and pull results are declared outside the loop, so a Completed result from an
            // earlier option can still trigger instrumentation for a later one.
            bool result = false;
            SynchronizationResult pushResult = new SynchronizationResult();
            SynchronizationResult pullResult = new SynchronizationResult();
            foreach (SynchronizationBranchOptions synchronizationBranchOption in synchronizationBranchOptions)
            {
                DateTime startDate = DateTime.UtcNow;
                SynchronizationStatusReported(SynchronizationStatus.Initializing, 0, 0);
                // Only the global branch and the calling tenant's branch are created with
                // NeedsFirstSync.
                bool pullAllData = string.IsNullOrEmpty(synchronizationBranchOption.BranchName) || synchronizationBranchOption.BranchName == tenantId;
                ClientBranch currentBranch = await GetOrCreateBranch(synchronizationBranchOption.BranchName, pullAllData);
                // An explicit lastSynchronizationDate wins; otherwise the branch's own
                // SynchronizedAt is used, and it is null for a branch that has never been
                // fast-forwarded.
                DateTime? synchronizationStartDate = lastSynchronizationDate;
                if (synchronizationStartDate == null)
                {
                    synchronizationStartDate = currentBranch.SynchronizedAt;
                }
                // A branch needing a first sync gets only a pull from an empty change id. It is
                // instrumented under the calling tenant with an empty push result, and the branch
                // cache is cleared so the next read reloads it.
                if (currentBranch.NeedsFirstSync)
                {
                    SynchronizationCurrentOperationReported(SynchronizationCurrentOperation.PullGlobal, null);
                    DateTime firstSyncStartDate = DateTime.UtcNow;
                    SynchronizationResult firstSyncResult = await Pull(synchronizationBranchOption.BranchName, string.Empty, selectiveSynchronizationOptions, synchronizationStartDate);
                    ClearItemFromCache<ClientBranch>(currentBranch.TenantId);
                    InstrumentSyncCreation(tenantId, new SynchronizationResult(), firstSyncResult, DateTime.UtcNow.Subtract(firstSyncStartDate).TotalSeconds, true);
                }
                else
                {
                    // Push runs for Push and PullAndPush. After the branch itself, branches of
                    // other tenants are pushed and removed by PushExternalBranches.
                    if (synchronizationBranchOption.Operation == SynchronizationOperation.Push || synchronizationBranchOption.Operation == SynchronizationOperation.PullAndPush)
                    {
#pragma warning disable S2589
                        SynchronizationCurrentOperationReported(string.IsNullOrEmpty(synchronizationBranchOption.BranchName) ? SynchronizationCurrentOperation.PushGlobal : SynchronizationCurrentOperation.PushSpecific, null);
#pragma warning restore S2589

                        pushResult = await Push(synchronizationBranchOption.BranchName);
                        await PushExternalBranches(tenantId);
                        result = pushResult.Result;
                        // result holds the push outcome until a following pull overwrites it. The
                        // delay applies only to a successful push of a tenant branch.
                        if (result && !string.IsNullOrEmpty(synchronizationBranchOption.BranchName))
                        {
                            //Wait in case look back happens for a preceesing change ...
                            await Task.Delay(10 * 1000);
                        }
                    }
                    if (synchronizationBranchOption.Operation == SynchronizationOperation.Pull || synchronizationBranchOption.Operation == SynchronizationOperation.PullAndPush)
                    {
                        // resumeChangeId is used for the first pulling option only and then
                        // cleared. Pull uses the id only in the operation report, not in its
                        // request.
                        string changeId = resumeChangeId ?? currentBranch.ServerChangeId;
#pragma warning disable S2589
                        SynchronizationCurrentOperationReported(string.IsNullOrEmpty(synchronizationBranchOption.BranchName) ? SynchronizationCurrentOperation.PullGlobal : SynchronizationCurrentOperation.PullSpecific, changeId);
#pragma warning restore S2589
                        pullResult = await Pull(synchronizationBranchOption.BranchName, changeId, selectiveSynchronizationOptions, synchronizationStartDate);
                        result = pullResult.Result;
                        resumeChangeId = null;
                    }
                    if (pushResult.Status == SynchronizationStatus.Completed || pullResult.Status == SynchronizationStatus.Completed)
                    {
                        InstrumentSyncCreation(synchronizationBranchOption.BranchName, pushResult, pullResult, DateTime.UtcNow.Subtract(startDate).TotalSeconds);
                    }
                }
            }
            // Each owner id in the filters gets a local branch, created without NeedsFirstSync
            // when missing. Values are cast to string.
            if (selectiveSynchronizationOptions != null)
            {
                foreach (object ownerId in selectiveSynchronizationOptions.TextFieldFilters.Where(x => x.FieldName == "ownerId").SelectMany(x => (List<object>)x.Value))
                {
                    await GetOrCreateBranch((string)ownerId, false);
                }
            }
            SynchronizationCurrentOperationReported(SynchronizationCurrentOperation.Completed, null);
            SynchronizationStatusReported(SynchronizationStatus.Completed, 0, 0);
            // The hub is stopped only when every option completes. An exception thrown above
            // leaves the connection as it is.
            await CloseConnection();
            return result;
        }

        /// <summary>
        /// Fetches one document through the hub, using the global method when the tenant id is
        /// empty.
        /// </summary>
        private async Task<object> Download(string tenantId, string id)
        {
            await StartHubConnection();
            object document;
            if (string.IsNullOrEmpty(tenantId))
            {
                document = await _hubConnection.InvokeAsync<ExpandoObject>("DownloadGlobal", id);
            }
            else
            {
                document = await _hubConnection.InvokeAsync<ExpandoObject>("Download", tenantId, id);
            }
            return document;
        }

        /// <summary>
        /// Fetches several documents in one hub call. FastForwardBranch uses this for each page of
        /// ids.
        /// </summary>
        private async Task<IdContentsEntry[]> Download(string tenantId, params string[] ids)
        {
            await StartHubConnection();
            IdContentsEntry[] documents;
            if (string.IsNullOrEmpty(tenantId))
            {
                documents = await _hubConnection.InvokeAsync<IdContentsEntry[]>("DownloadMultipleGlobal", ids);
            }
            else
            {
                documents = await _hubConnection.InvokeAsync<IdContentsEntry[]>("DownloadMultiple", tenantId, ids);
            }
            return documents;
        }

        /// <summary>
        /// Reads the server branch through the hub and converts the message for the tenant.
        /// </summary>
        private async Task<ServerBranch> GetServerBranch(string tenantId)
        {
            await StartHubConnection();
            Messages.ServerBranchOutputMessage serverBranchOutputMessage = await _hubConnection.InvokeAsync<Messages.ServerBranchOutputMessage>("GetServerBranch", tenantId);
            return serverBranchOutputMessage.ToServerBranch(tenantId);
        }

        private async Task Initialize(string tenantId)
        {
            await StartHubConnection();
            if (string.IsNullOrEmpty(tenantId))
            {
                await _hubConnection.InvokeAsync("InitializeGlobal");
            }
            else
            {
                await _hubConnection.InvokeAsync("Initialize", tenantId);
            }
        }

        /// <summary>
        /// Sends one event with the tenant (or "Global") and the first-sync flag as properties.
        /// Each metric is named "{operationName} - {metric}", and durations and sizes are rounded
        /// to two decimals, so 12.3456 seconds becomes 12.35.
        /// </summary>
        private void InstrumentSyncCreation(string tenantId, SynchronizationResult pushResult, SynchronizationResult pullResult, double totalTime, bool isFirstSync = false)
        {
            string operationName = InstrumentationEventName.Synchronization;
            Dictionary<string, string> properties = new Dictionary<string, string>
            {
                { InstrumentationPropertyName.TenantId, string.IsNullOrEmpty(tenantId) ? "Global" : tenantId },
                { InstrumentationPropertyName.FirstSync, isFirstSync.ToString() }
            };
            Dictionary<string, double> metrics = new Dictionary<string, double>
                {
                    {$"{operationName} - {InstrumentationMetricName.DataUploadInSeconds}",Math.Round(pushResult.DocumentsDurationInSeconds,2)},
                    {$"{operationName} - {InstrumentationMetricName.UploadedDocumentCount}", pushResult.DocumentCount},
                    {$"{operationName} - {InstrumentationMetricName.FileUploadInSeconds}", Math.Round(pushResult.FilesDurationInSeconds,2)},
                    {$"{operationName} - {InstrumentationMetricName.UploadedFileCount}", pushResult.FileCount},
                    {$"{operationName} - {InstrumentationMetricName.UploadedFilesTotalSizeInMB}", Math.Round(pushResult.TotalFilesSizeInMB,2)},
                    {$"{operationName} - {InstrumentationMetricName.DataDownloadInSeconds}", Math.Round(pullResult.DocumentsDurationInSeconds,2)},
                    {$"{operationName} - {InstrumentationMetricName.DownloadedDocumentCount}", pullResult.DocumentCount},
                    {$"{operationName} - {InstrumentationMetricName.FileDownloadInSeconds}", Math.Round(pullResult.FilesDurationInSeconds,2)},
                    {$"{operationName} - {InstrumentationMetricName.DownloadedFileCount}", pullResult.FileCount},
                    {$"{operationName} - {InstrumentationMetricName.DownloadedFilesTotalSizeInMB}", Math.Round(pullResult.TotalFilesSizeInMB,2)},
                    {$"{operationName} - {InstrumentationMetricName.TotalSyncTimeInSeconds}",Math.Round(totalTime,2)}
                };
            Instrumentation.TrackEvent(operationName, properties, metrics);
        }

        /// <summary>
        /// Sends one document through the hub. The document must be an ExpandoObject or the cast
        /// throws, and setRemove is only sent on the tenant path.
        /// </summary>
        private async Task<bool> Publish(string tenantId, string id, object document, bool setRemove = false)
        {
            bool result = false;
            await StartHubConnection();
            if (string.IsNullOrEmpty(tenantId))
            {
                result = await _hubConnection.InvokeAsync<bool>("PublishGlobal", id, (ExpandoObject)document);
            }
            else
            {
                result = await _hubConnection.InvokeAsync<bool>("PublishSelectiveSync", tenantId, id, (ExpandoObject)document, setRemove);
            }
            return result;
        }

        private async Task<bool> PublishChange(string tenantId, Change change)
        {
            await StartHubConnection();
            bool result = false;
            bool allAccepted = true;
            // The change is sent in pieces from Split(100), in order. True is returned only if
            // every piece was accepted.
            foreach (Change splittedChange in change.Split(100))
            {
                // Each piece is wrapped in its own output message before sending.
                Messages.ChangeOutputMessage changeOutputMessage = new(splittedChange);
                if (string.IsNullOrEmpty(tenantId))
                {
                    result = await _hubConnection.InvokeAsync<bool>("PublishGlobalChange", changeOutputMessage);
                }
                else
                {
                    result = await _hubConnection.InvokeAsync<bool>("PublishChange", tenantId, changeOutputMessage);
                }
                allAccepted &= result;
            }
            // When Split yields no pieces, result stays false and false is returned, even though
            // allAccepted is still true.
            return result && allAccepted;
        }

        /// <summary>
        /// Uploads the local diff: new and deleted files first plus a change listing file versions,
        /// then each document plus a change listing the pushed documents. The result is Completed
        /// only when the diff is non-empty.
        /// </summary>
        private async Task<SynchronizationResult> Push(string tenantId)
        {
            bool result = false;
            // Stays Initializing when there is nothing to push, which Synchronize treats as not
            // completed.
            SynchronizationResult syncResult = new() { Operation = SynchronizationOperation.Push, Status = SynchronizationStatus.Initializing };
            Change[] clientDiff = await ClientDiff(tenantId);
            if (clientDiff != null && clientDiff.Any())
            {
                DocumentVersion[] documentRevisions = clientDiff
                    .Where(x => x.DocumentRevisions != null && x.DocumentRevisions.Any())
                    .SelectMany(x => x.DocumentRevisions)
                    .ToArray();
                // Every revision whose "remove" metadata prints exactly "True" is kept, including
                // repeats. Revisions without the key are reduced to the latest per document, and
                // revisions with any other "remove" value are dropped. For X 1.0, X 1.2 and Y 2.0
                // marked "True", the result is [Y 2.0, X 1.2].
                List<DocumentVersion> _documentRevisions = documentRevisions.Where(x => x.Metadata != null && x.Metadata.ContainsKey("remove") && x.Metadata.GetValueOrDefault("remove").ToString() == "True").ToList();
                _documentRevisions.AddRange(documentRevisions.Where(x => x.Metadata == null || !x.Metadata.ContainsKey("remove")).GroupBy(x => x.DocumentId, (key, value) => value.OrderByDescending(x => x.MajorVersion).ThenByDescending(z => z.MinorVersion).First()).ToArray());
                documentRevisions = _documentRevisions.ToArray();

                FileVersion[] fileInternalNames = clientDiff
                    .Where(x => x.FileInternalNames != null && x.FileInternalNames.Any())
                    .SelectMany(x => x.FileInternalNames)
                    .Distinct()
                    .ToArray();

                File[] newFiles = await _fileDomainService.GetNewFiles(tenantId);
                File[] deletedFiles = await _fileDomainService.GetDeletedFiles(tenantId);
                int totalDocumentCount = documentRevisions.Count() + newFiles.Count() + deletedFiles.Count();
                SynchronizationStatusReported(SynchronizationStatus.Uploading, 0, totalDocumentCount);
                //Files
                DateTime startDate = DateTime.UtcNow;
                double filesTotalSize = 0;
                // Each new file is uploaded to the replication store and then moved to the main
                // folder locally, adding its size to the total.
                await newFiles.ForEachAsync(80, async (file) =>
                {
                    filesTotalSize += file.Contents.Length;
                    await _fileReplicationRepository.Add(tenantId, file, nameof(Push));
                    await _fileDomainService.MoveFileToMainFolder(tenantId, file.Id);
                    SynchronizationStatusReported(SynchronizationStatus.Uploading, 1, 0);
                });
                // A deleted file is first uploaded if the target lacks it, then removed from the
                // target, then removed locally.
                await deletedFiles.ForEachAsync(80, async (file) =>
                {
                    bool existsOnTarget = await _fileReplicationRepository.Exists(tenantId, file.Id);
                    if (!existsOnTarget)
                    {
                        await _fileReplicationRepository.Add(tenantId, file, nameof(Push));
                    }
                    await _fileReplicationRepository.Remove(tenantId, file.Id, nameof(Push));
                    await _fileDomainService.Remove(tenantId, file.Id);
                    SynchronizationStatusReported(SynchronizationStatus.Uploading, 1, 0);
                });

                // File versions are published as their own change before any document is sent, and
                // that outcome sets result.
                if (fileInternalNames.Any())
                {
                    result = await PublishChange(tenantId, Change.CreateNew(tenantId, fileInternalNames.ToList()));
                }

                // The file duration covers the uploads, deletions and the file change publish.
                syncResult.FilesDurationInSeconds = DateTime.UtcNow.Subtract(startDate).TotalSeconds;
                syncResult.TotalFilesSizeInMB = filesTotalSize / 1024 / 1024;

                //Documents
                startDate = DateTime.UtcNow;
                List<DocumentVersion> pushedDocuments = new List<DocumentVersion>();
                // Each document is read locally and sent with its removal flag. A failure gets one
                // immediate retry, and a second failure is rethrown, ending the push.
                foreach (DocumentVersion documentRevision in documentRevisions)
                {
                    ExpandoObject document = await _synchronizationRepository.Get(tenantId, documentRevision.DocumentId);
                    bool isRemove = documentRevision.Metadata != null &&
                        documentRevision.Metadata.ContainsKey("remove") &&
                        documentRevision.Metadata.GetValueOrDefault("remove").ToString() == "True";
                    try
                    {
                        result = await Publish(tenantId, documentRevision.DocumentId, document, isRemove);
                    }
                    catch
                    {
                        try
                        {
                            //retry once
                            result = await Publish(tenantId, documentRevision.DocumentId, document, isRemove);
                        }
                        catch (Exception exception)
                        {
                            throw exception;
                        }
                    }
                    // Only successfully sent documents that are not removals go into the pushed
                    // change.
                    if (result && !isRemove)
                    {
                        pushedDocuments.Add(documentRevision);
                    }
                    SynchronizationStatusReported(SynchronizationStatus.Uploading, 1, 0);
                }
                if ((pushedDocuments != null && pushedDocuments.Any()))
                {
                    // The outcome of publishing the document change replaces the per-document
                    // result.
                    result = await PublishChange(tenantId, Change.CreateNew(tenantId, pushedDocuments.ToList()));
                }
                syncResult.DocumentsDurationInSeconds = DateTime.UtcNow.Subtract(startDate).TotalSeconds;

                // FileCount counts new files only, not deletions.
                syncResult.FileCount = newFiles.Count();
                syncResult.DocumentCount = pushedDocuments.Count();
                syncResult.Status = SynchronizationStatus.Completed;
            }
            syncResult.Result = result;
            return syncResult;
        }

        /// <summary>
        /// Pushes every stored branch whose TenantId is not null and differs from the given tenant.
        /// Each is then deleted locally along with its changes and cache entries, so the next
        /// lookup for that tenant creates a new branch. Push outcomes are not checked.
        /// </summary>
        private async Task PushExternalBranches(string tenantId)
        {
            IRepository<ClientBranch> branchRepo = UnitOfWork.GetRepository<ClientBranch>();
            ClientBranch[] branchesToPush = await branchRepo.Find(x => x.TenantId != null && x.TenantId != tenantId, null, null, nameof(PushExternalBranches));
            IRepository<Change> changesRepo = UnitOfWork.GetRepository<Change>();
            foreach (ClientBranch branch in branchesToPush)
            {
                await Push(branch.TenantId);
                await branchRepo.Remove(branch.TenantId, branch.Id, nameof(PushExternalBranches));
                Change[] changes = await changesRepo.Find(branch.TenantId, x => x.TenantId == branch.TenantId, null, null, nameof(PushExternalBranches));
                foreach (Change change in changes)
                {
                    await changesRepo.Remove(change.TenantId, change.Id, nameof(PushExternalBranches));
                }
                ClearItemFromCache<Change>(branch.TenantId);
                ClearItemFromCache<ClientBranch>(branch.TenantId);
            }
        }

        /// <summary>
        /// Streams the server changes after serverChangeId through the hub. Arrays are collected
        /// until the stream completes, then flattened in arrival order and converted with the
        /// tenant id.
        /// </summary>
        private async Task<Change[]> ServerDiff(string tenantId, string serverChangeId, SelectiveSynchronizationOptions selectiveSynchronizationOptions = null)
        {
            await StartHubConnection();
            CancellationTokenSource cancellationTokenSource = new();
            ConcurrentQueue<Messages.ChangeOutputMessage[]> _queue = new();
            ChannelReader<Messages.ChangeOutputMessage[]> channel;
            if (!string.IsNullOrEmpty(tenantId))
            {
                channel = await _hubConnection.StreamAsChannelAsync<Messages.ChangeOutputMessage[]>("SelectiveServerDiffStream",
                    tenantId,
                    serverChangeId,
                    selectiveSynchronizationOptions,
                    cancellationTokenSource.Token);
            }
            else
            {
                channel = await _hubConnection.StreamAsChannelAsync<Messages.ChangeOutputMessage[]>("SelectiveServerDiffGlobalStream",
                    serverChangeId,
                    selectiveSynchronizationOptions,
                    cancellationTokenSource.Token);
            }
            List<Change> changes = new List<Change>();
            while (await channel.WaitToReadAsync())
            {
                while (channel.TryRead(out Messages.ChangeOutputMessage[] result))
                {
                    _queue.Enqueue(result);
                }
            }
            changes.AddRange(_queue.SelectMany(x => x).Select(x => x.ToChange(tenantId)));
            return changes.ToArray();
        }

        /// <summary>
        /// Starts hub connection.
        /// </summary>
        /// <returns></returns>
        private async Task StartHubConnection()
        {
            // A new connection is built whenever there is none or the current one is not
            // Connected. The URL depends on IsGovUser, the connection reconnects automatically and
            // uses the Newtonsoft JSON protocol, and the timeouts come from the options.
            if (_hubConnection == null || _hubConnection.State != HubConnectionState.Connected)
            {
                _hubConnection = new HubConnectionBuilder()
                        .WithUrl(_currentUser.IsGovUser ? _synchronizationOptions.RemoteGovSynchronizationURL : _synchronizationOptions.RemoteSynchronizationURL)
                        .WithAutomaticReconnect()
                        .AddNewtonsoftJsonProtocol()
                        .Build();
                _hubConnection.HandshakeTimeout = TimeSpan.FromSeconds(_synchronizationOptions.HandshakeTimeoutInSeconds);
                _hubConnection.ServerTimeout = TimeSpan.FromMinutes(_synchronizationOptions.ServerTimeoutInMinutes);
                // Restarts only when the connection closed with an error. A stop through StopAsync
                // closes with a null error, so CloseConnection does not trigger a restart.
                _hubConnection.Closed += async (error) =>
                {
                    if (error != null)
                    {
                        await _hubConnection.StartAsync();
                    }
                };
                await _hubConnection.StartAsync();
            }
        }

        /// <summary>
        /// Sends the server change id to the hub for the tenant, or to the global method when the
        /// tenant id is empty.
        /// </summary>
        private async Task UpdateMetadata(string tenantId, string serverChangeId)
        {
            await StartHubConnection();
            if (string.IsNullOrEmpty(tenantId))
            {
                await _hubConnection.InvokeAsync("UpdateMetadataGlobal", serverChangeId);
            }
            else
            {
                await _hubConnection.InvokeAsync("UpdateMetadata", tenantId, serverChangeId);
            }
        }
    }
}
