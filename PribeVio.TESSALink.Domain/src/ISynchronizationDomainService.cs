namespace PribeVio.TESSALink.Domain
{
    using PribeVio.Ignite;
    using PribeVio.Ignite.Domain.Synchronization;
    using System.Dynamic;
    using System.Threading.Tasks;

    /// <summary>
    /// SynchronizationDomainService contract
    /// </summary>
    public interface ISynchronizationDomainService
    {
        /// <summary>
        /// Get document version for custom documents
        /// </summary>
        /// <param name="tenantId">The tenant id.</param>
        /// <param name="documents">The documents.</param>
        /// <returns></returns>
        Task<DocumentVersion[]> GetCustomDocumentVersion(string tenantId, params ExpandoObject[] documents);

        /// <summary>
        /// Get document versions for SystemDoucment type.
        /// </summary>
        /// <param name="tenantId">The tenant id.</param>
        /// <param name="documents">Multiple SystemDocuments flat array</param>
        /// <returns>DcoumentVerions flat array</returns>
        Task<DocumentVersion[]> GetCustomDocumentVersion(string tenantId, params IgniteDocument[] documents);

        /// <summary>
        /// Initializes the specified tenant id.
        /// </summary>
        /// <param name="tenantId">The tenant id.</param>
        /// <param name="documents">The documents.</param>
        /// <returns></returns>
        Task<bool> Initialize(string tenantId, IgniteDocument[] documents);

        /// <summary>
        /// Saves to changes.
        /// </summary>
        /// <param name="tenantId">The tentant id.</param>
        /// <param name="entityBeforeChange">The object "before" changes.</param>
        /// <param name="entityId">The entity id.</param>
        /// <returns></returns>
        Task ReportChangeOnMetadata(string tenantId, string entityId, object entityBeforeChange);

        /// <summary>
        /// Synchronizes the specified tentant id.
        /// </summary>
        /// <param name="tenantId">The tentant id.</param>
        /// <param name="entityId">The entity id.</param>
        /// <param name="entity">The source.</param>
        /// <returns></returns>
        Task Synchronize(string tenantId, string entityId, object entity);
    }
}
