namespace PribeVio.TESSALink.Domain
{
    using PribeVio.Ignite;
    using PribeVio.TESSALink.Model.Reorders;
    using System.Threading.Tasks;

    /// <summary>
    /// ReorderDomainService contract
    /// </summary>
    public interface IReorderDomainService : IDomainService
    {
        /// <summary>
        /// Creates a new resource
        /// </summary>
        /// <param name="tenantId">The tenant id.</param>
        /// <param name="reorder">The resource.</param>
        /// <returns>The created resource</returns>
        Task<IReorder> CreateNew(string tenantId, IReorder reorder);

        /// <summary>
        /// Creates new reorders
        /// </summary>
        /// <param name="tenantId">The tenant id.</param>
        /// <param name="assetIds">The asset ids.</param>
        /// <param name="reorder">The resource.</param>
        /// <returns></returns>
        Task CreateNew(string tenantId, string[] assetIds, IReorder reorder);

        /// <summary>
        /// Get all resources
        /// </summary>
        /// <param name="tenantId">The tenant id.</param>
        /// <returns>All resources</returns>
        Task<IReorder[]> GetAll(string tenantId);

        /// <summary>
        /// Get resource by id
        /// </summary>
        /// <param name="tenantId">The tenant id.</param>
        /// <param name="id">The unique identifier.</param>
        /// <returns>The resource by identifier</returns>
        Task<IReorder> GetById(string tenantId, string id);

        /// <summary>
        /// Remove by identifier
        /// </summary>
        /// <param name="tenantId">The tenant id.</param>
        /// <param name="id">The unique identifier.</param>
        /// <returns></returns>
        Task RemoveById(string tenantId, string id);

        /// <summary>
        /// Search by criteria
        /// </summary>
        /// <param name="tenantId">The tenant id.</param>
        /// <param name="searchCriteria">The search criteria.</param>
        /// <returns></returns>
        Task<IReorder[]> Search(string tenantId, Ignite.Search.ISearchCriteria<Reorder> searchCriteria);

        /// <summary>
        /// Sends the reorder email.
        /// </summary>
        /// <param name="tenantId">The tenant id.</param>
        /// <param name="assetIds">The asset ids.</param>
        /// <param name="reorder">The reorder.</param>
        /// <returns></returns>
        Task SendReorderEmail(string tenantId, string[] assetIds, IReorder reorder);

        /// <summary>
        /// Update a resource
        /// </summary>
        /// <param name="tenantId">The tenant id.</param>
        /// <param name="id">The unique identifier.</param>
        /// <param name="reorder">The resource.</param>
        /// <returns></returns>
        Task<IReorder> Update(string tenantId, string id, IReorder reorder);
    }
}
