namespace PribeVio.TESSALink.Domain
{
    using PribeVio.Ignite;
    using PribeVio.Ignite.Search;
    using PribeVio.TESSALink.Model.Pallets;
    using System.Threading.Tasks;

    /// <summary>
    /// Pallet domain service contract
    /// </summary>
    public interface IPalletDomainService : IDomainService
    {
        /// <summary>
        /// Creates the new.
        /// </summary>
        /// <param name="tenantId">The tenant id.</param>
        /// <param name="pallet">The pallet.</param>
        /// <returns></returns>
        Task<IPallet> CreateNew(string tenantId, IPallet pallet);
        
        /// <summary>
        /// Gets all.
        /// </summary>
        /// <param name="tenantId">The tenant id.</param>
        /// <returns></returns>
        Task<IPallet[]> GetAll(string tenantId);

        /// <summary>
        /// Gets the by id.
        /// </summary>
        /// <param name="tenantId">The tenant id.</param>
        /// <param name="id">The id.</param>
        /// <returns></returns>
        Task<IPallet> GetById(string tenantId, string id);

        /// <summary>
        /// Gets the by user.
        /// </summary>
        /// <param name="tenantId">The tenant id.</param>
        /// <param name="email">The email.</param>
        /// <returns></returns>
        Task<IPallet[]> GetByUser(string tenantId, string email);

        /// <summary>
        /// Gets the by work order.
        /// </summary>
        /// <param name="tenantId">The tenant id.</param>
        /// <param name="workOrderId">The work order id.</param>
        /// <returns></returns>
        Task<IPallet[]> GetByWorkOrder(string tenantId, string workOrderId);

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
        /// <returns></returns>
        Task<IPallet[]> Search(string tenantId, ISearchCriteria<Pallet> searchCriteria);

        /// <summary>
        /// Updates the specified tenant id.
        /// </summary>
        /// <param name="tenantId">The tenant id.</param>
        /// <param name="id">The id.</param>
        /// <param name="pallet">The pallet.</param>
        /// <returns></returns>
        Task<IPallet> Update(string tenantId, string id, IPallet pallet);
    }
}
