// Part of the stand-in for the app's backend: the app-specific half of server-side synchronization.
using System.Dynamic;
using System.Threading.Tasks;
using PribeVio.Ignite;
using PribeVio.Ignite.Domain.Synchronization;

namespace TESSALink.Server.Sync
{
    /// <summary>
    /// What the TESSALink domain's own synchronization logic (PribeVio.TESSALink.Domain SynchronizationDomainService) adds
    /// to the server's change chains: the fan-out of a changed entity to every tenant that sees it,
    /// the initial push of a tenant's data, and the version metadata of documents.
    /// </summary>
    public interface IServerCustomSynchronization
    {
        Task Synchronize(string tenantId, string entityId, object entity);

        Task<bool> Initialize(string tenantId, IgniteDocument[] documents);

        Task<DocumentVersion[]> GetCustomDocumentVersion(string tenantId, params IgniteDocument[] documents);

        Task ReportChangeOnMetadata(string tenantId, string entityId, object entityBeforeChange);
    }
}
