// Part of the stand-in for the app's backend: hands the server's synchronization the TESSALink
// domain's own fan-out rules (PribeVio.TESSALink.Domain SynchronizationDomainService).
using System.Threading.Tasks;
using PribeVio.Ignite;
using PribeVio.Ignite.Domain.Synchronization;
using TESSALink.Server.Sync;

namespace TESSALink.Server
{
    public class DomainSynchronization : IServerCustomSynchronization
    {
        private readonly PribeVio.TESSALink.Domain.ISynchronizationDomainService _domain;

        public DomainSynchronization(PribeVio.TESSALink.Domain.ISynchronizationDomainService domain)
        {
            _domain = domain;
        }

        public Task Synchronize(string tenantId, string entityId, object entity) => _domain.Synchronize(tenantId, entityId, entity);

        public Task<bool> Initialize(string tenantId, IgniteDocument[] documents) => _domain.Initialize(tenantId, documents);

        public Task<DocumentVersion[]> GetCustomDocumentVersion(string tenantId, params IgniteDocument[] documents) => _domain.GetCustomDocumentVersion(tenantId, documents);

        public Task ReportChangeOnMetadata(string tenantId, string entityId, object entityBeforeChange) => _domain.ReportChangeOnMetadata(tenantId, entityId, entityBeforeChange);
    }
}
