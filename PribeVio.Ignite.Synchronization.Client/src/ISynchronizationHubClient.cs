/*
 * Declares the remote hub operations the client uses: initializing and closing, downloading one or
 * several documents, first sync, reading the server branch, streaming full or projected diffs from
 * a server change id, and publishing documents, changes and metrics. SynchronizationHubClient
 * implements it over SignalR.
 */
using PribeVio.Ignite.Domain;
using PribeVio.Ignite.Domain.Metrics;
using PribeVio.Ignite.Domain.Synchronization;
using System.Dynamic;
using System.Threading.Tasks;

namespace PribeVio.Ignite.Synchronization.Client
{
    public interface ISynchronizationHubClient
    {
        Task CloseConnection();

        Task<object> Download(string tenantId, string id);

        Task<IdContentsEntry[]> Download(string tenantId, params string[] ids);

        Task<FirstSyncMetadata?> FirstSync(string tenantId);

        Task<ServerBranch> GetServerBranch(string tenantId);

        Task Initialize(string tenantId);

        Task<ChangeProjection[]> ProjectedServerDiff(string tenantId, string serverChangeId);

        Task<bool> Publish(string tenantId, string id, object document, bool setRemove = false);

        Task<bool> PublishChange(string tenantId, Change change);

        Task<bool> PublishMetricsDocument(string tenantId, string id, IMetric metricsDocument);

        Task<Change[]> ServerDiff(string tenantId, string serverChangeId, SelectiveSynchronizationOptions? selectiveSynchronizationOptions = null);
    }
}
