namespace PribeVio.TESSALink.Domain
{
    using PribeVio.Ignite;
    using PribeVio.TESSALink.Model.ScheduledExports;
    using System.Threading.Tasks;

    /// <summary>
    /// Scheduled Export Domain service contract
    /// </summary>
    public interface IScheduledExportDomainService : IDomainService
    {
        /// <summary>
        /// Creates the new.
        /// </summary>
        /// <param name="tenantId">The tenant tenantId.</param>
        /// <param name="scheduledExport">The scheduledExport.</param>
        /// <returns>The created resource</returns>
        Task<IScheduledExport> CreateNew(string tenantId, IScheduledExport scheduledExport);

        /// <summary>
        /// Get all resources
        /// </summary>
        /// <param name="tenantId">The tenant id.</param>
        /// <returns>All resources</returns>
        Task<IScheduledExport[]> GetAll(string tenantId);

        /// <summary>
        /// Get resource by tenantId
        /// </summary>
        /// <param name="tenantId">The tenant id.</param>
        /// <param name="id">The unique tenantId.</param>
        /// <returns>The resource by tenantId</returns>
        Task<IScheduledExport> GetById(string tenantId, string id);

        /// <summary>
        /// Gets the email template.
        /// </summary>
        /// <returns></returns>
        Task<string> GetEmailTemplate();

        /// <summary>
        /// Remove by tenantId
        /// </summary>
        /// <param name="tenantId">The tenant id.</param>
        /// <param name="id">The unique tenantId.</param>
        /// <returns></returns>
        Task RemoveById(string tenantId, string id);

        /// <summary>
        /// Search by criteria
        /// </summary>
        /// <param name="tenantId">The tenant id.</param>
        /// <param name="searchCriteria">The search criteria.</param>
        /// <returns></returns>
        Task<IScheduledExport[]> Search(string tenantId, Ignite.Search.ISearchCriteria<ScheduledExport> searchCriteria);

        /// <summary>
        /// Update a resource
        /// </summary>
        /// <param name="tenantId">The tenant id.</param>
        /// <param name="id">The unique tenantId.</param>
        /// <param name="scheduledExport">The scheduledExport.</param>
        /// <returns></returns>
        Task<IScheduledExport> Update(string tenantId, string id, IScheduledExport scheduledExport);
    }
}
