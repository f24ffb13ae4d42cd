namespace PribeVio.TESSALink.Domain
{
    using PribeVio.Ignite;
    using PribeVio.TESSALink.Model.WorkOrders;
    using System.Threading.Tasks;

    /// <summary>
    /// WorkOrder domain service contract
    /// </summary>
    public interface IWorkOrderDomainService : IDomainService
    {
        /// <summary>
        /// Creates the new.
        /// </summary>
        /// <param name="tenantId">The tenant id.</param>
        /// <param name="workOrder">The work order.</param>
        /// <returns></returns>
        Task<IWorkOrder> CreateNew(string tenantId, IWorkOrder workOrder);

        /// <summary>
        /// Gets all.
        /// </summary>
        /// <param name="tenantId">The tenant id.</param>
        /// <returns></returns>
        Task<IWorkOrder[]> GetAll(string tenantId);

        /// <summary>
        /// Gets the by id.
        /// </summary>
        /// <param name="tenantId">The tenant id.</param>
        /// <param name="id">The id.</param>
        /// <returns></returns>
        Task<IWorkOrder> GetById(string tenantId, string id);

        /// <summary>
        /// Gets the by number.
        /// </summary>
        /// <param name="tenantId">The tenant id.</param>
        /// <param name="number">The number.</param>
        /// <returns></returns>
        Task<IWorkOrder> GetByNumber(string tenantId, string number);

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
        Task<IWorkOrder[]> Search(string tenantId, Ignite.Search.ISearchCriteria<WorkOrder> searchCriteria);

        /// <summary>
        /// Updates the specified tenant id.
        /// </summary>
        /// <param name="tenantId">The tenant id.</param>
        /// <param name="id">The id.</param>
        /// <param name="workOrder">The work order.</param>
        /// <returns></returns>
        Task<IWorkOrder> Update(string tenantId, string id, IWorkOrder workOrder);
    }
}
