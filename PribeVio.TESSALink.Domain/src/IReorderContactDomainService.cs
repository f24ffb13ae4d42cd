namespace PribeVio.TESSALink.Domain
{
    using PribeVio.Ignite;
    using PribeVio.Ignite.Search;
    using PribeVio.TESSALink.Model.ReorderContacts;
    using System.Threading.Tasks;

    /// <summary>
    /// ReorderContact domain service contract
    /// </summary>
    public interface IReorderContactDomainService : IDomainService
    {
        /// <summary>
        /// Assigns the specified tenant id.
        /// </summary>
        /// <param name="tenantId">The tenant id.</param>
        /// <param name="ids">The ids.</param>
        /// <param name="customerIds">The customer ids.</param>
        /// <returns></returns>
        Task Assign(string tenantId, string[] ids, string[] customerIds);
        
        /// <summary>
        /// Creates the new.
        /// </summary>
        /// <param name="tenantId">The tenant id.</param>
        /// <param name="reorderContact">The reorderContact.</param>
        /// <returns></returns>
        Task<IReorderContact> CreateNew(string tenantId, IReorderContact reorderContact);

        /// <summary>
        /// Distributes the specified tenant id.
        /// </summary>
        /// <param name="tenantId">The tenant id.</param>
        /// <param name="branchIds">The branch ids.</param>
        /// <param name="reorderContactIds">The reorder contact ids.</param>
        /// <returns></returns>
        Task Distribute(string tenantId, string[] branchIds, string[] reorderContactIds);

        /// <summary>
        /// Gets all.
        /// </summary>
        /// <param name="tenantId">The tenant id.</param>
        /// <returns></returns>
        Task<IReorderContact[]> GetAll(string tenantId);

        /// <summary>
        /// Gets the by id.
        /// </summary>
        /// <param name="tenantId">The tenant id.</param>
        /// <param name="id">The id.</param>
        /// <returns></returns>
        Task<IReorderContact> GetById(string tenantId, string id);

        /// <summary>
        /// Gets the by ids.
        /// </summary>
        /// <param name="tenantId">The tenant id.</param>
        /// <param name="ids">The ids.</param>
        /// <returns></returns>
        Task<IReorderContact[]> GetByIds(string tenantId, string[] ids);

        /// <summary>
        /// Removes the by id.
        /// </summary>
        /// <param name="tenantId">The tenant id.</param>
        /// <param name="id">The id.</param>
        /// <returns></returns>
        Task RemoveById(string tenantId, string id);

        /// <summary>
        /// Search.
        /// </summary>
        /// <param name="tenantId">The tenant id.</param>
        /// <param name="searchCriteria">The search criteria.</param>
        /// <param name="recursive">if set to <c>true</c> [recursive].</param>
        /// <returns></returns>
        Task<IReorderContact[]> Search(string tenantId, ISearchCriteria<ReorderContact> searchCriteria, bool recursive = false);

        /// <summary>
        /// Unassigns the specified customer id.
        /// </summary>
        /// <param name="tenantId">The tenant id.</param>
        /// <param name="id">The id.</param>
        /// <param name="customerId">The customer id.</param>
        /// <returns></returns>
        Task Unassign(string tenantId, string id, string customerId);

        /// <summary>
        /// Updates the specified id.
        /// </summary>
        /// <param name="tenantId">The tenant id.</param>
        /// <param name="id">The id.</param>
        /// <param name="reorderContact">The reorderContact.</param>
        /// <returns></returns>
        Task<IReorderContact> Update(string tenantId, string id, IReorderContact reorderContact);
    }
}
