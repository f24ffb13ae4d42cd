// Part of the stand-in for the app's backend: the server side of synchronization, which keeps one
// change chain per tenant plus a global one, in the server's own local database.
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using PribeVio.Ignite;
using PribeVio.Ignite.Domain.Synchronization;

namespace TESSALink.Server.Sync
{
    /// <summary>
    /// Keeps a ServerBranch (a chain of Change documents, tail to head through nextChangeId) for each
    /// tenant and one for the global data (tenant null). The synchronization unit of work hands every
    /// tracked change here; the custom half (the domain's fan-out) is passed on to
    /// IServerCustomSynchronization when one is registered.
    /// </summary>
    public class ServerSynchronizationDomainService : SynchronizationDomainService<ServerBranch>, ICustomSynchronizationDomainService
    {
        private const string GlobalBranchName = "global";

        // One writer at a time: every chain append reads the head and moves it.
        private static readonly SemaphoreSlim ChainGate = new SemaphoreSlim(1, 1);

        private static readonly AsyncLocal<bool> HoldsGate = new AsyncLocal<bool>();

        private readonly ISynchronizationRepository _documents;
        private readonly IServiceProvider _serviceProvider;

        public ServerSynchronizationDomainService(IOptions<ApplicationOptions> applicationOptions, IMemoryCache memoryCache, IUnitOfWork unitOfWork,
            IInstrumentation instrumentation, ISynchronizationRepository documents, IServiceProvider serviceProvider)
            : base(applicationOptions, memoryCache, unitOfWork, instrumentation)
        {
            _documents = documents ?? throw new ArgumentNullException(nameof(documents));
            _serviceProvider = serviceProvider;
        }

        private IServerCustomSynchronization Custom => (IServerCustomSynchronization)_serviceProvider?.GetService(typeof(IServerCustomSynchronization));

        public static string BranchId(string tenantId)
        {
            string name = string.IsNullOrEmpty(tenantId) ? GlobalBranchName : tenantId.Replace("tenant::", string.Empty);
            return "serverBranch::" + name;
        }

        public override async Task AddChange(string tenantId, Change newChange)
        {
            if (newChange == null)
            {
                return;
            }

            bool empty = (newChange.DocumentRevisions == null || !newChange.DocumentRevisions.Any())
                         && (newChange.FileInternalNames == null || !newChange.FileInternalNames.Any());
            if (empty)
            {
                return;
            }

            await WithChainGate(async () =>
            {
                IRepository<Change> changes = UnitOfWork.GetRepository<Change>();

                // A change that is already on a chain (a retried publish) is not added twice.
                if (!string.IsNullOrEmpty(newChange.Id) && await changes.FindById(null, newChange.Id) != null)
                {
                    return;
                }

                if (string.IsNullOrEmpty(newChange.Id))
                {
                    newChange.Id = "change::" + Guid.NewGuid();
                }

                // The repository stamps the chain's tenant on the change as it stores it.
                newChange.NextChangeId = null;

                ServerBranch branch = await GetOrCreateBranchInGate(tenantId);
                IRepository<ServerBranch> branches = UnitOfWork.GetRepository<ServerBranch>();
                Change head = string.IsNullOrEmpty(branch.HeadChangeId) ? null : await changes.FindById(null, branch.HeadChangeId);

                await changes.Add(string.IsNullOrEmpty(tenantId) ? null : tenantId, newChange);

                if (head == null)
                {
                    branch.HeadChangeId = null;
                    branch.AddChange(newChange);
                }
                else
                {
                    branch.AddChange(head, newChange);
                    await changes.Update(head.TenantId, head.Id, head);
                }

                await branches.Update(branch.TenantId, branch.Id, branch);
            });
        }

        public override async Task AddChange(string tenantId, List<DocumentVersion> documentRevisions)
        {
            await AddChange(tenantId, Change.CreateNew(tenantId, documentRevisions));
        }

        public override async Task<ServerBranch> GetOrCreateBranch(string tenantId, bool pullAllDataIfNew = true)
        {
            ServerBranch branch = null;
            await WithChainGate(async () => branch = await GetOrCreateBranchInGate(tenantId));
            return branch;
        }

        /// <summary>
        /// The chain of a tenant (or the global chain for null), tail first.
        /// </summary>
        public async Task<Change[]> GetChain(string tenantId)
        {
            var chain = new List<Change>();
            await WithChainGate(async () =>
            {
                IRepository<ServerBranch> branches = UnitOfWork.GetRepository<ServerBranch>();
                ServerBranch branch = await branches.FindById(null, BranchId(tenantId));
                if (branch == null || string.IsNullOrEmpty(branch.TailChangeId))
                {
                    return;
                }

                IRepository<Change> changes = UnitOfWork.GetRepository<Change>();
                var seen = new HashSet<string>();
                string nextId = branch.TailChangeId;
                while (!string.IsNullOrEmpty(nextId) && seen.Add(nextId))
                {
                    Change change = await changes.FindById(null, nextId);
                    if (change == null)
                    {
                        throw new IgniteException($"Change {nextId} was not found.");
                    }

                    chain.Add(change);
                    nextId = change.NextChangeId;
                }
            });

            return chain.ToArray();
        }

        /// <summary>
        /// The changes of a chain made since startDate (all of them for null), each cut down to the
        /// revisions and files the selective options ask for; changes left empty are dropped.
        /// </summary>
        public async Task<Change[]> Pull(string tenantId, DateTime? startDate, SelectiveSynchronizationOptions options)
        {
            Change[] chain = await GetChain(tenantId);
            var result = new List<Change>();

            foreach (Change change in chain)
            {
                if (startDate.HasValue && change.CreatedDate.HasValue && change.CreatedDate.Value < startDate.Value)
                {
                    continue;
                }

                change.Filter(options);

                bool hasDocuments = change.DocumentRevisions != null && change.DocumentRevisions.Any();
                bool hasFiles = change.FileInternalNames != null && change.FileInternalNames.Any();
                if (hasDocuments || hasFiles)
                {
                    result.Add(change);
                }
            }

            return result.ToArray();
        }

        public async Task AddCustomChange(string tenantId, string entityId, object entity)
        {
            IServerCustomSynchronization custom = Custom;
            if (custom != null)
            {
                await custom.Synchronize(tenantId, entityId, entity);
            }
        }

        /// <summary>
        /// Puts a set of stored documents on their chains: first as one change of their versions
        /// on the given chain (the domain's initial push adds the files and the other tenants of
        /// some types, not the records themselves), then through the domain's own initial push
        /// when there is one.
        /// </summary>
        public async Task<bool> AddCustomInitialChange(string tenantId, IgniteDocument[] documents)
        {
            if (documents == null || !documents.Any())
            {
                return false;
            }

            DocumentVersion[] versions = await GetCustomDocumentVersion(tenantId, documents);
            // A record the domain's rules give no metadata carries its own [SynchronizationMetadata]
            // members, as a repository write gives them (e.g. a work order's owner and location).
            foreach (DocumentVersion version in versions.Where(x => x.Metadata == null || !x.Metadata.Any()))
            {
                version.AddMetadata(await StoredEntity(tenantId, documents.First(x => x.Id == version.DocumentId).Type, version.DocumentId));
            }

            await AddChange(tenantId, versions.ToList());

            IServerCustomSynchronization custom = Custom;
            if (custom != null)
            {
                return await custom.Initialize(tenantId, documents);
            }

            return true;
        }

        /// <summary>
        /// Stores a document a device published; with setRemove the stored copy is marked deleted
        /// so that devices pulling it remove it.
        /// </summary>
        public async Task AddCustomPublishedDocument(string tenantId, string documentId, ExpandoObject document, bool setRemove = false)
        {
            if (setRemove)
            {
                ExpandoObject stored = await _documents.Exists(tenantId, documentId) ? await _documents.Get(tenantId, documentId) : document;
                if (stored == null)
                {
                    return;
                }

                var values = (IDictionary<string, object>)stored;
                values["isDeleted"] = true;
                values["modifiedDate"] = DateTime.UtcNow;
                await _documents.Publish(tenantId, documentId, stored);
                return;
            }

            await _documents.Publish(tenantId, documentId, document);
        }

        public async Task<DocumentVersion[]> GetCustomDocumentVersion(string tenantId, params ExpandoObject[] document)
        {
            return await GetCustomDocumentVersion(tenantId, document.Select(x => new IgniteDocument(x)).ToArray());
        }

        public async Task<DocumentVersion[]> GetCustomDocumentVersion(string tenantId, params IgniteDocument[] document)
        {
            IServerCustomSynchronization custom = Custom;
            if (custom != null)
            {
                return await custom.GetCustomDocumentVersion(tenantId, document);
            }

            // Without the domain's rules: owner and location travel as metadata where known.
            return document.Select(x => DocumentVersion.CreateNew(x.Id, x.MajorVersion.GetValueOrDefault(), x.MinorVersion.GetValueOrDefault(),
                string.IsNullOrEmpty(x.OwnerId) && string.IsNullOrEmpty(x.LocationId)
                    ? null
                    : new Dictionary<string, object> { { "ownerId", x.OwnerId }, { "locationId", x.LocationId } })).ToArray();
        }

        public async Task ReportChangeOnMetadata(string tenantId, string entityId, object domainEntityBeforeChange)
        {
            IServerCustomSynchronization custom = Custom;
            if (custom != null)
            {
                await custom.ReportChangeOnMetadata(tenantId, entityId, domainEntityBeforeChange);
            }
        }

        /// <summary>
        /// A stored document read as the entity its type names (null for a type no repository holds).
        /// </summary>
        private async Task<DomainEntity> StoredEntity(string tenantId, string type, string id)
        {
            Type entityType = Data.ServerRepositories.Registered.Select(x => x.Entity).FirstOrDefault(x => string.Equals(x.Name, type, StringComparison.OrdinalIgnoreCase));
            if (entityType == null || !await _documents.Exists(tenantId, id))
            {
                return null;
            }

            string json = JsonConvert.SerializeObject(await _documents.Get(tenantId, id));
            return (DomainEntity)JsonConvert.DeserializeObject(json, entityType, new JsonSerializerSettings { ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor });
        }

        private async Task<ServerBranch> GetOrCreateBranchInGate(string tenantId)
        {
            IRepository<ServerBranch> branches = UnitOfWork.GetRepository<ServerBranch>();
            string id = BranchId(tenantId);
            ServerBranch branch = await branches.FindById(null, id);
            if (branch == null)
            {
                branch = ServerBranch.CreateNew(string.IsNullOrEmpty(tenantId) ? null : tenantId);
                branch.Id = id;
                branch = await branches.Add(branch.TenantId, branch);
            }

            return branch;
        }

        /// <summary>
        /// Runs the work holding the chain lock; a nested call (the fan-out adding changes while a
        /// change is being added) runs inside the lock it already holds.
        /// </summary>
        private static async Task WithChainGate(Func<Task> work)
        {
            if (HoldsGate.Value)
            {
                await work();
                return;
            }

            await ChainGate.WaitAsync();
            try
            {
                HoldsGate.Value = true;
                await work();
            }
            finally
            {
                HoldsGate.Value = false;
                ChainGate.Release();
            }
        }
    }
}
