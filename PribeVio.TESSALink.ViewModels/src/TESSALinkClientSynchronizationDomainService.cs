/*
 * Client-side synchronization service that reuses the ClientSynchronizationDomainService base and
 * implements the ClientBranch interface. Branch creation goes to the base class, and metadata
 * change reports go to the injected TESSALink domain synchronization service. The custom document
 * hooks do no work: initial changes report success, and version queries return null.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Domain.Files;
using PribeVio.Ignite.Domain.Synchronization;
using PribeVio.Ignite.Synchronization.Client;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Options;
using System;
using System.Dynamic;
using System.Threading.Tasks;
using DataReplication = PribeVio.Ignite.DataReplication;

namespace PribeVio.TESSALink.ViewModels
{
    public class TESSALinkClientSynchronizationDomainService : ClientSynchronizationDomainService, ISynchronizationDomainService<ClientBranch>
    {
        private readonly PribeVio.TESSALink.Domain.ISynchronizationDomainService _synchronizationDomainService;

        public TESSALinkClientSynchronizationDomainService(
            ISynchronizationRepository synchronizationRepository,
            IOptions<ApplicationOptions> applicationOptions,
            IOptions<SynchronizationOptions> synchronizationOptions,
            IMemoryCache memoryCache,
            IUnitOfWork unitOfWork,
            IFileDomainService fileDomainService,
            DataReplication.IFileReplicationRepository<File> fileReplicationRepository,
            ICurrentUser currentUser,
            ILocalDatabaseSynchronizationRepository localDatabaseSynchronizationRepository,
            IInstrumentation instrumentation,
            PribeVio.TESSALink.Domain.ISynchronizationDomainService synchronizationDomainService,
            IHttpRepository httpRepository
            )
            : base(
                  synchronizationRepository,
                  applicationOptions,
                  synchronizationOptions,
                  memoryCache,
                  unitOfWork,
                  fileDomainService,
                  fileReplicationRepository,
                  currentUser,
                  localDatabaseSynchronizationRepository,
                  instrumentation,
                  httpRepository)
        {
            // A missing domain service fails construction with a plain Exception carrying the
            // parameter name, so ReportChangeOnMetadata never calls through a null reference.
            _synchronizationDomainService = synchronizationDomainService ?? throw new Exception("synchronizationDomainService");
        }

        public async Task<bool> AddCustomInitialChange(string tenantId, IgniteDocument[] documents)
        {
            // Returns true for any tenant and documents without inspecting them; with no await,
            // the task completes synchronously.
            return true;
        }

        /// <summary>
        /// Completes at once without using the tenant, the document id, the document or the remove
        /// flag.
        /// </summary>
        public async Task AddCustomPublishedDocument(string tenantId, string documentId, ExpandoObject document, bool remove)
        {
        }

        public async Task<DocumentVersion[]> GetCustomDocumentVersion(string tenantId, params ExpandoObject[] document)
        {
            // Callers receive null rather than an empty array, so they need a null check before
            // iterating.
            return null;
        }

        public async Task<DocumentVersion[]> GetCustomDocumentVersion(string tenantId, params IgniteDocument[] document)
        {
            // Same null result as the ExpandoObject overload, whatever documents are passed.
            return null;
        }

        public async Task<ClientBranch> GetOrCreateBranch(string tenantId, bool pullAllDataIfNew)
        {
            // Forwards both arguments unchanged to the base implementation and returns its branch.
            return await base.GetOrCreateBranch(tenantId, pullAllDataIfNew);
        }

        public async Task ReportChangeOnMetadata(string tenantId, string entityId, object domainEntityBeforeChange)
        {
            // Awaiting the forwarded call makes any exception from the domain service fault this
            // task for the caller.
            await _synchronizationDomainService.ReportChangeOnMetadata(tenantId, entityId, domainEntityBeforeChange);
        }
    }
}
