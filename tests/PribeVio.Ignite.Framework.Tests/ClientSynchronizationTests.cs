/*
 * Tests of the sync client's domain service, which keeps each tenant's local changes as a chain on
 * a client branch and pushes or pulls them against a server. Branches and changes live in
 * in-memory repositories that the unit of work and the assertions share. Local documents sit in
 * MemoryDocumentStore, and the server side is SyncTestServer, whose recorded State is checked
 * afterwards. The constructor points the static ApplicationOptions.BaseWorkDirectory at a fresh
 * temp folder and Dispose restores it, so each test runs against its own directory. CreateService
 * takes the server's base URL, so a test that uses a server starts it first.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PribeVio.Ignite.Domain.Files;
using PribeVio.Ignite.Domain.Metrics;
using PribeVio.Ignite.Domain.Synchronization;
using PribeVio.Ignite.Instrumentation.AzureApplicationInsights;
using PribeVio.Ignite.Repositories.FileSystemStorage;
using PribeVio.Ignite.Repositories.Http;
using PribeVio.Ignite.Synchronization.Client;
using Xunit;
using File = PribeVio.Ignite.Domain.Files.File;

namespace PribeVio.Ignite.Framework.Tests
{
    /// <summary>
    /// The local documents the sync client reads and writes; the local database's role.
    /// </summary>
    public class MemoryDocumentStore : ISynchronizationRepository
    {
        /// <summary>
        /// Keyed by entity id alone: every member ignores tenantId, so documents of different
        /// tenants share one key space and the same id overwrites across tenants.
        /// </summary>
        public ConcurrentDictionary<string, ExpandoObject> Documents { get; } = new ConcurrentDictionary<string, ExpandoObject>();

        /// <summary>
        /// None of these async members awaits anything, so each returns an already completed task.
        /// </summary>
        public async Task<bool> Exists(string tenantId, string entityId) => Documents.ContainsKey(entityId);

        /// <summary>
        /// Ids with no stored document are skipped, so the result can be shorter than entityIds;
        /// order follows entityIds and a repeated id yields repeated entries.
        /// </summary>
        public async Task<IdContentsEntry[]> Get(string tenantId, params string[] entityIds)
            => entityIds.Where(Documents.ContainsKey).Select(x => new IdContentsEntry(x, Documents[x])).ToArray();

        /// <summary>
        /// An unknown id gives null rather than an exception.
        /// </summary>
        public async Task<ExpandoObject> Get(string tenantId, string entityId) => Documents.TryGetValue(entityId, out ExpandoObject document) ? document : null;

        /// <summary>
        /// Branch documents and metrics are not kept here; both come back empty.
        /// </summary>
        public IgniteDocument[] GetBranchDocuments(string tenantId) => new IgniteDocument[0];

        public async Task<IMetric[]> GetMetricsDocuments(string tenantId) => new IMetric[0];

        public async Task<bool> Publish(string tenantId, string entityId, dynamic document)
        {
            // The dynamic value is converted to ExpandoObject at run time and replaces any
            // document already under that id.
            Documents[entityId] = document;
            return true;
        }

        public async Task<bool> Publish(string tenantId, IdContentsEntry[] expandoObjectDocuments, bool convert = false)
        {
            // Entries are written in order, so for a repeated id the last one wins; the convert
            // flag has no effect here.
            foreach (IdContentsEntry entry in expandoObjectDocuments) Documents[entry.Id] = entry.Contents;
            return true;
        }

        /// <summary>
        /// Removing an id that is absent does nothing.
        /// </summary>
        public async Task Remove(string tenantId, string entityId) => Documents.TryRemove(entityId, out _);

        /// <summary>
        /// No command is run; every call reports false.
        /// </summary>
        public async Task<bool> RunCommand(string tenantId, string command, string documentId) => false;
    }

    /// <summary>
    /// xUnit runs the tests of one collection one after another, which the swap of the static
    /// BaseWorkDirectory needs.
    /// </summary>
    [Collection("BaseWorkDirectory")]
    public class ClientSynchronizationTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance per test, so each test gets its own GUID-named folder under
        /// the temp path.
        /// </summary>
        private readonly string _baseDirectory = Path.Combine(Path.GetTempPath(), "ignite-sync-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Read before the constructor overwrites it, so Dispose can put the previous value back.
        /// </summary>
        private readonly string _previousBaseDirectory = ApplicationOptions.BaseWorkDirectory;
        private readonly MemoryRepository<ClientBranch> _branches;
        private readonly MemoryRepository<Change> _changes;
        private readonly MemoryDocumentStore _documents = new MemoryDocumentStore();
        private readonly IOptions<ApplicationOptions> _applicationOptions;
        private readonly TestUnitOfWork _unitOfWork;

        public ClientSynchronizationTests()
        {
            ApplicationOptions.BaseWorkDirectory = _baseDirectory;
            // Synchronization is switched on here; the batch size and cache times are the
            // remaining settings the service reads from these options.
            _applicationOptions = Options.Create(new ApplicationOptions
            {
                IsSynchronizationEnabled = true,
                SynchronizationBatchSize = 100,
                MemoryCacheOptions = new MemoryCacheOptions { IsEnabled = true, CachingTimeinMinutesSmall = 1, CachingTimeinMinutesMedium = 5, CachingTimeinMinutesLarge = 30 }
            });
            // The same repository instances go into the unit of work, so tests can inspect the
            // service's branches and changes through their Items.
            _branches = new MemoryRepository<ClientBranch>(_applicationOptions);
            _changes = new MemoryRepository<Change>(_applicationOptions);
            _unitOfWork = new TestUnitOfWork(_applicationOptions).With<ClientBranch>(_branches).With<Change>(_changes);
        }

        public void Dispose()
        {
            // The static directory is restored first; the temp folder is deleted recursively only
            // if something created it.
            ApplicationOptions.BaseWorkDirectory = _previousBaseDirectory;
            if (Directory.Exists(_baseDirectory)) Directory.Delete(_baseDirectory, true);
        }

        /// <summary>
        /// Without a server URL the service points at port 9 on loopback, where no test server
        /// runs; only the chain test, which never calls Synchronize, uses that default. A fresh
        /// memory cache and file repository are built per call, and the file domain service gets
        /// its own unit of work holding just the file repository, separate from _unitOfWork.
        /// </summary>
        private ClientSynchronizationDomainService CreateService(string serverUrl = "http://127.0.0.1:9")
        {
            var currentUser = new TestCurrentUser();
            var memoryCache = new MemoryCache(new Microsoft.Extensions.Caching.Memory.MemoryCacheOptions());
            var fileRepository = new FileSystemStorageRepository<File>(_applicationOptions, memoryCache, currentUser);
            var instrumentation = new ApplicationInsightsInstrumentation(new Microsoft.ApplicationInsights.TelemetryClient(new Microsoft.ApplicationInsights.Extensibility.TelemetryConfiguration()),
                currentUser, _applicationOptions, Options.Create(new ApplicationInsightsOptions { InstrumentationKey = string.Empty, IsEnabled = false }));
            var fileDomainService = new FileDomainService(_applicationOptions, memoryCache, new TestUnitOfWork(_applicationOptions).With<File>(fileRepository), instrumentation);
            // Both endpoints derive from serverUrl: the hub path /synchronizationHub and the
            // certificate sync path /api/certsync/ are appended to the same base.
            var synchronizationOptions = Options.Create(new SynchronizationOptions
            {
                RemoteSynchronizationURL = serverUrl + "/synchronizationHub",
                CertSyncURL = serverUrl + "/api/certsync/",
                HandshakeTimeoutInSeconds = 10,
                ServerTimeoutInMinutes = 1
            });

            // _documents is the local document store and _unitOfWork the branch and change
            // storage, so everything a test asserts on is shared with the service.
            return new ClientSynchronizationDomainService(_documents, _applicationOptions, synchronizationOptions, memoryCache, _unitOfWork,
                fileDomainService, fileRepository, currentUser, new EmptySynchronizationRepository(), instrumentation,
                new HttpRepository(Options.Create(new HttpRepositoryOptions { TimeoutInMinutes = 1 })));
        }

        private async Task<ClientBranch> SeedBranch(string tenantId)
        {
            // The client branch is derived from a freshly created server branch for the tenant; a
            // null tenant gives the global branch that the push and pull tests use.
            ClientBranch branch = ServerBranch.CreateNew(tenantId).CreateClientBranch();
            // The stored branch is returned, and some tests assert on its fields after
            // synchronizing.
            return await _branches.Add(tenantId, branch);
        }

        /// <summary>
        /// Wraps the given revisions in one new change for the tenant.
        /// </summary>
        private static Change ChangeOf(string tenantId, params DocumentVersion[] revisions) => Change.CreateNew(tenantId, revisions.ToList());

        /// <summary>
        /// Passed as a revision's extra data; the tests expect a revision carrying "remove": true
        /// to be pushed without a version and, on pull, to delete the local document.
        /// </summary>
        private static Dictionary<string, object> Removed() => new Dictionary<string, object> { { "remove", true } };

        /// <summary>
        /// Builds a local document through JSON so it is a plain ExpandoObject; v is the number the
        /// push assertions expect at the end of a call, e.g. tag::a stored with v 2 is pushed as
        /// "|tag::a|2".
        /// </summary>
        private static ExpandoObject Document(string id, int v) => JObject.FromObject(new { id, v, isDeleted = false }).ToObject<ExpandoObject>();

        [Fact]
        public async Task Local_changes_form_a_chain_walked_from_tail_to_head_keeping_each_documents_latest_version()
        {
            ClientSynchronizationDomainService service = CreateService();
            ClientBranch branch = await SeedBranch("tenant::1");

            // Each AddChange appends to the tenant's chain; asset::a appears twice, at 1.0 and
            // then at 1.2.
            await service.AddChange("tenant::1", ChangeOf("tenant::1", DocumentVersion.CreateNew("asset::a", 1, 0)));
            await service.AddChange("tenant::1", ChangeOf("tenant::1", DocumentVersion.CreateNew("asset::b", 1, 0)));
            await service.AddChange("tenant::1", ChangeOf("tenant::1", DocumentVersion.CreateNew("asset::a", 1, 2)));

            // ClientDiff walks from the branch tail to its head, so the first change added comes
            // first and the last added is the head.
            Change[] chain = await service.ClientDiff("tenant::1");
            Assert.Equal(3, chain.Length);
            Assert.Equal(branch.TailChangeId, chain[0].Id);
            Assert.Equal(branch.HeadChangeId, chain[2].Id);
            Assert.Equal(new[] { "asset::a", "asset::b", "asset::a" }, chain.Select(x => x.DocumentRevisions.Single().DocumentId));

            // The revision diff keeps one entry per document, the highest: asset::a at 1.0 and 1.2
            // collapse to 1.2, leaving just asset::a and asset::b.
            DocumentVersion[] latest = await service.ClientDocumentRevisionDiff("tenant::1");
            Assert.Equal(2, latest.Single(x => x.DocumentId == "asset::a").MinorVersion);
            Assert.Equal(2, latest.Length);
        }

        [Fact]
        public async Task Push_sends_every_removal_and_the_latest_revision_then_pushes_and_drops_other_tenant_branches()
        {
            await using SyncTestServer server = await SyncTestServer.StartAsync();
            ClientSynchronizationDomainService service = CreateService(server.BaseUrl);
            // Two branches exist: the global one (null tenant) and tenant::2's; tenant::1, the
            // caller's tenant, has none yet.
            await SeedBranch(null);
            await SeedBranch("tenant::2");
            _documents.Documents["tag::a"] = Document("tag::a", 2);
            _documents.Documents["tag::c"] = Document("tag::c", 1);
            _documents.Documents["asset::x"] = Document("asset::x", 1);

            // Global chain: tag::a 1.0 with a removal of tag::b, then tag::a 1.1 with tag::c 1.0.
            await service.AddChange(null, ChangeOf(null, DocumentVersion.CreateNew("tag::a", 1, 0), DocumentVersion.CreateNew("tag::b", 1, 0, Removed())));
            await service.AddChange(null, ChangeOf(null, DocumentVersion.CreateNew("tag::a", 1, 1), DocumentVersion.CreateNew("tag::c", 1, 0)));
            await service.AddChange("tenant::2", ChangeOf("tenant::2", DocumentVersion.CreateNew("asset::x", 1, 0)));

            // Push runs as tenant::1 with no branch named in the options; the assertions show it
            // covers the global branch and then tenant::2's.
            await service.Synchronize("tenant::1", null, null, null, new SynchronizationBranchOptions(null, SynchronizationOperation.Push));

            // Calls read tenant|document|v, with an empty tenant for the global branch: the tag::b
            // removal goes first with no version, tag::a is sent once with its stored v though two
            // changes touch it, then tag::c, then tenant::2's asset.
            Assert.Equal(new[] { "|tag::b|", "|tag::a|2", "|tag::c|1", "tenant::2|asset::x|1" }, server.State.Calls.ToArray());
            JObject globalChange = server.State.PublishedChanges.Single(x => x.TenantId == null).Change;
            // The published global change lists only the latest revision of each surviving
            // document, tag::a at 1.1 and tag::c at 1.0; the older tag::a revision and the tag::b
            // removal are left out.
            Assert.Equal(new[] { "tag::a:1.1", "tag::c:1.0" }, globalChange["documentRevisions"].Select(x => $"{x["documentId"]}:{x["majorVersion"]}.{x["minorVersion"]}"));
            // After the push, the other tenant's branch and its changes are dropped locally.
            Assert.DoesNotContain(_branches.Items.Values, x => x.TenantId == "tenant::2");
            Assert.DoesNotContain(_changes.Items.Values, x => x.TenantId == "tenant::2");
        }

        [Fact]
        public async Task Pull_fast_forwards_the_branch_deleting_removed_documents_and_storing_the_rest()
        {
            await using SyncTestServer server = await SyncTestServer.StartAsync();
            ClientSynchronizationDomainService service = CreateService(server.BaseUrl);
            ClientBranch global = await SeedBranch(null);
            // A local change is added before pulling; the asserts below expect the pull to clear
            // the chain rather than keep it.
            await service.AddChange(null, ChangeOf(null, DocumentVersion.CreateNew("tag::local", 1, 0)));
            // tag::old exists locally so the pulled removal has something to delete.
            _documents.Documents["tag::old"] = Document("tag::old", 1);
            server.State.Documents["tag::y"] = JObject.FromObject(new { id = "tag::y", v = 3, isDeleted = false });
            server.State.Documents["tag::z"] = JObject.FromObject(new { id = "tag::z", v = 4, isDeleted = false });
            // The server answers with two changes: the first removes tag::old and brings tag::y,
            // the last brings tag::z; their contents come from State.Documents.
            Change first = ChangeOf(null, DocumentVersion.CreateNew("tag::old", 2, 0, Removed()), DocumentVersion.CreateNew("tag::y", 1, 0));
            Change last = ChangeOf(null, DocumentVersion.CreateNew("tag::z", 1, 0));
            server.State.PullAnswer = JsonConvert.SerializeObject(new[] { first, last });
            // Selective options for tenant::1 with metadata documents included.
            SelectiveSynchronizationOptions selection = new ApplicationSpecificSelectiveSynchronizationOptions
            {
                IncludeMetadataDocuments = true,
                OwnerIds = new ObservableCollection<string> { "tenant::1" }
            }.Build();

            bool result = await service.Synchronize("tenant::1", null, selection, null, new SynchronizationBranchOptions(null, SynchronizationOperation.Pull));

            Assert.True(result);
            // The global branch is pulled under the name global.
            Assert.Contains("pull|global", server.State.Calls);
            Assert.False(_documents.Documents.ContainsKey("tag::old"));
            // Sorted because the dictionary's key order is not defined; tag::local was only a
            // change, never a stored document, so it is absent.
            Assert.Equal(new[] { "tag::y", "tag::z" }, _documents.Documents.Keys.OrderBy(x => x));
            // The branch fast-forwards to the server's last change, its head is cleared to an
            // empty string and its sync time is set.
            Assert.Equal(last.Id, global.ServerChangeId);
            Assert.Equal(string.Empty, global.HeadChangeId);
            Assert.NotNull(global.SynchronizedAt);
            // Pulling as tenant::1 leaves a branch for that tenant, though none was seeded for it.
            Assert.Contains(_branches.Items.Values, x => x.TenantId == "tenant::1");
        }

        [Fact]
        public async Task Pull_without_selective_options_fast_forwards_the_branch()
        {
            await using SyncTestServer server = await SyncTestServer.StartAsync();
            ClientSynchronizationDomainService service = CreateService(server.BaseUrl);
            ClientBranch global = await SeedBranch(null);
            server.State.Documents["tag::y"] = JObject.FromObject(new { id = "tag::y", v = 1, isDeleted = false });
            Change change = ChangeOf(null, DocumentVersion.CreateNew("tag::y", 1, 0));
            server.State.PullAnswer = JsonConvert.SerializeObject(new[] { change });

            // With no selective options the pull still fast-forwards the branch and stores the
            // pulled document.
            Assert.True(await service.Synchronize("tenant::1", null, null, null, new SynchronizationBranchOptions(null, SynchronizationOperation.Pull)));
            Assert.Equal(change.Id, global.ServerChangeId);
            Assert.True(_documents.Documents.ContainsKey("tag::y"));
        }

        [Fact]
        public async Task A_branch_made_for_a_change_of_another_tenant_pushes_it_instead_of_a_first_sync()
        {
            await using SyncTestServer server = await SyncTestServer.StartAsync();
            ClientSynchronizationDomainService service = CreateService(server.BaseUrl);
            // No branch is seeded in this test.
            _documents.Documents["asset::x"] = Document("asset::x", 1);

            await service.AddChange("tenant::2", ChangeOf("tenant::2", DocumentVersion.CreateNew("asset::x", 1, 0)));
            // The options name tenant::2, so that branch is pushed even though the caller is
            // tenant::1.
            await service.Synchronize("tenant::1", null, null, null, new SynchronizationBranchOptions("tenant::2", SynchronizationOperation.Push));

            Assert.Contains("tenant::2|asset::x|1", server.State.Calls);
            // No call starts with "pull|", so no pull is made for the branch.
            Assert.DoesNotContain(server.State.Calls, x => x.StartsWith("pull|"));
        }
    }
}
