/*
 * Declares the client-side synchronization service, built on the generic domain service for
 * ClientBranch. Its async operations take a tenant id and cover diffing, exporting, first sync,
 * publishing, downloading and full synchronization. Three events report progress: data ready, the
 * current operation with optional text, and a status with two integers.
 */
using PribeVio.Ignite.Domain.Synchronization;
using System;
using System.Threading.Tasks;

namespace PribeVio.Ignite.Synchronization.Client
{
    public interface IClientSynchronizationDomainService : ISynchronizationDomainService<ClientBranch>
    {
        event System.Action DataSynchronizationReady;

        event System.Action<SynchronizationCurrentOperation, string?> SynchronizationCurrentOperationReported;

        event System.Action<SynchronizationStatus, int, int> SynchronizationStatusReported;

        Task<DocumentVersion[]> ClientDocumentRevisionDiff(string tenantId);

        Task<ClientBranch> CreateClientBranch(string tenantId);

        Task<object> DownloadDocument(string tenantId, string id);

        Task<string> ExportChanges(string tenantId, string targetFolderFullName, string tempFolderFullName, params string[] tenantIds);

        Task<bool> FirstSync(string tenantId);

        Task<Change?> GetFirstChange(string tenantId);

        Task<Change?> GetLastChange(string tenantId);

        Task<bool> PublishDocument(string tenantId, string id, object document);

        /// <summary>
        /// synchronizationBranchOptions is a params array, so callers may pass none, one or several
        /// branch options after the optional arguments.
        /// </summary>
        Task<bool> Synchronize(string tenantId, string? resumeChangeId, SelectiveSynchronizationOptions? selectiveSynchronizationOptions = null, DateTime? lastSynchronizationDate = null, params SynchronizationBranchOptions[] synchronizationBranchOptions);
    }
}
